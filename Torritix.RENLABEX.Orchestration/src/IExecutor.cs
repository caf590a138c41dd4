using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Provides common functionality for Orchestration Engine Executors
    /// </summary>
    internal interface IExecutor
    {
        /// <summary>
        /// Provides enumerated status results for the various synchronous and asynchronous methods
        /// </summary>
        public enum ExecutorStatus
        {
            /// <summary>
            /// This indicates neither an error condition nor explicit result is available to indicate the current condition of the method or property
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Indicates that the method or property operation succeeded
            /// </summary>
            Available,

            /// <summary>
            /// Indicates that the method or property operation failed
            /// </summary>
            Unavailable,
        }

        /// <summary>
        /// Initialize the Orchestration client library upon startup.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>A task for handling async continuations.</returns>
        public Task InitializeAsync(CancellationToken ct);

        /// <summary>
        /// Initialize the Orchestration client library upon startup with timeout.
        /// </summary>
        /// <param name="timeout">Timeout value for InitializeAsync.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>A task for handling async continuations.</returns>
        public Task InitializeAsync(TimeSpan timeout, CancellationToken ct);

        /// <summary>
        /// Uninitialize the Orchestration client library upon shutdown.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean for uninitialize result.</returns>
        public Task<bool> UninitializeAsync(CancellationToken ct);

        /// <summary>
        /// Uninitialize the Orchestration client library upon shutdown.
        /// </summary>
        /// <param name="timeout">Timeout value for UninitializeAsync.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean for uninitialize result.</returns>
        public Task<bool> UninitializeAsync(TimeSpan timeout, CancellationToken ct);

        /// <summary>
        /// Return boolean value based on ExecutorStatus.
        /// </summary>
        /// <returns>A task of boolean for GetStatus result.</returns>
        public Task<bool> IsAvailableAsync();

        /// <summary>
        /// Gets the status of the executor.
        /// </summary>
        /// <returns>Status for the executor.</returns>
        public Task<ExecutorStatus> GetStatusAsync();
    }
}

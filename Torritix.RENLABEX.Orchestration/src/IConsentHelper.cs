using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Provides Consent wrapper operations for all calls around consent.
    /// </summary>
    internal interface IConsentHelper : IDisposable
    {
        /// <summary>
        /// Retrieves the current consent status.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Returns True for the consent and False for non-consent.</returns>
        public Task<bool> GetCurrentConsentAsync(CancellationToken ct);

        /// <summary>
        /// Waits for consent availability.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>A task that completes when consent is available.</returns>
        public Task WaitForAvailabilityAsync(CancellationToken ct);

        /// <summary>
        /// This occurs when consent broker sends a boolean value for either consent or non-consent to the Subsystem.
        /// </summary>
        public event EventHandler<bool> TelemetryConsentChanged;
    }
}

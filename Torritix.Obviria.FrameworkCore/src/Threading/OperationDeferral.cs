using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Boolean object deferral, olny manner in which it can be triggered is through filling a task completion source.
    /// </summary>
    public struct OperationDeferral : IOperationDeferral, IDisposable
    {
        private OperationDeferral(IDisposable objProxy)
        {
            _Proxy = objProxy;
        }

        /// <summary>
        /// Finalizes the operation by setting the task state to true.
        /// </summary>
        public void Dispose() => _Proxy.Dispose();

        /// <summary>
        /// Disposing the returned deferral completes the source with true; repeated disposal is
        /// harmless because TrySetResult ignores later calls.
        /// </summary>
        public static OperationDeferral Create(TaskCompletionSource<bool> objCompletion) => new OperationDeferral(new TaskCompletionSourceProxy(objCompletion));

        private readonly IDisposable _Proxy;

        private struct TaskCompletionSourceProxy : IOperationDeferral, IDisposable
        {
            public TaskCompletionSourceProxy(TaskCompletionSource<bool> objCompletion)
            {
                _Completion = objCompletion;
            }

            /// <summary>
            /// TrySetResult leaves a source already completed by someone else unchanged rather than
            /// throwing.
            /// </summary>
            public void Dispose() => _Completion.TrySetResult(true);

            private readonly TaskCompletionSource<bool> _Completion;
        }
    }
}

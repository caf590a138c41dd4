using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    public struct OperationDeferral : IOperationDeferral
    {
        //-------------------------------------------------------------------------
        
        private readonly IDisposable _Proxy;
        
        //-------------------------------------------------------------------------

        private OperationDeferral(IDisposable objProxy)
        {
            this._Proxy = objProxy;
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing a default-constructed deferral throws because the proxy is null.
            this._Proxy.Dispose();
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Returns an operation deferral that completes the given task completion source when the deferral is disposed
        /// </summary>
        /// <param name="objCompletion">The completion source to complete.</param>
        /// <returns>OperationDeferral.</returns>
        public static OperationDeferral Create(TaskCompletionSource<bool> objCompletion)
        {
            // Wraps the source so disposing the deferral completes it with true; repeated disposes
            // are ignored by TrySetResult.
            return new OperationDeferral(new TaskCompletionSourceProxy(objCompletion));
        }

        //-------------------------------------------------------------------------

        private struct TaskCompletionSourceProxy : IOperationDeferral
        {
            //-------------------------------------------------------------------------
            
            private readonly TaskCompletionSource<bool> _Completion;
            
            //-------------------------------------------------------------------------

            public TaskCompletionSourceProxy(TaskCompletionSource<bool> objCompletion)
            {
                this._Completion = objCompletion;
            }

            //-------------------------------------------------------------------------

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // TrySetResult keeps a second dispose, or a source already completed elsewhere,
                // from throwing.
                this._Completion.TrySetResult(true);
            }
        }
    }
}

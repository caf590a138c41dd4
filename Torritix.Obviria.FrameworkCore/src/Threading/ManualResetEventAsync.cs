using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// An async-compatible manual-reset event. Note this class is only async-compatible on its "set" state; it is not possible to asynchronously wait for the event to become unset.
    /// </summary>
    public class ManualResetEventAsync 
    {
        /// <summary>
        /// Creates an async-compatible manual-reset event.
        /// </summary>
        public ManualResetEventAsync() { }

        /// <summary>
        /// Creates an async-compatible manual-reset event. 
        /// </summary>
        /// <param name="bSignaled">If set to false (default), the event is initially in the unset state.</param>
        public ManualResetEventAsync(bool bSignaled)
        {
            if (bSignaled)
                Set();
        }

        /// <summary>
        /// Sets the event, setting any task returned from EventAsync to the completed state.
        /// </summary>
        public void Set()
        {
            var objCompletion = _Completion;
            // Sources run continuations asynchronously so continuations of waiters never run inline
            // inside the caller of Set.
            objCompletion.TrySetResult(true);
        }

        /// <summary>
        /// Unsets the event, setting the task return from EventAsync to the not-completed state.
        /// </summary>
        public void Reset()
        {
            while (true)
            {
                var objCompletion = _Completion;
                // Only a completed source is swapped; an unset event keeps its source so existing
                // waiters stay attached. CompareExchange retries if another thread swapped first.
                if (!objCompletion.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref _Completion, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously), objCompletion) == objCompletion)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Birefly enters the event, alowing it to continue if the event is already is set.
        /// </summary>
        public Task<bool> EventAsync() 
        {
            return _Completion.Task;
        }

        /// <summary>
        /// Waits for the event indefinately or withan a timeout.
        /// </summary>
        /// <param name="sCancellationToken">The token after which the default value will be awaited instead.</param>
        /// <returns>True if the event was set, else false.</returns>
        public async Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            var objCancelCompletion = new TaskCompletionSource<bool>();
            using (sCancellationToken.Register(() => objCancelCompletion.TrySetResult(true)))
            {
                // The event may still be set after cancellation; whichever task finishes first
                // decides, so a late Set after cancellation still yields false.
                return !(await Task.WhenAny(_Completion.Task, objCancelCompletion.Task).ConfigureAwait(false) == objCancelCompletion.Task);
            }
        }

        /// <summary>
        /// Volatile so Set, Reset and EventAsync on different threads see the latest source without
        /// a lock.
        /// </summary>
        private volatile TaskCompletionSource<bool> _Completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}

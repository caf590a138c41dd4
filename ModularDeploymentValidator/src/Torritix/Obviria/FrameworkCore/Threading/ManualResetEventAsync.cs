using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    public class ManualResetEventAsync
    {
        //-------------------------------------------------------------------------
        
        private volatile TaskCompletionSource<bool> _Completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        
        //-------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualResetEventAsync"/> class.
        /// </summary>
        public ManualResetEventAsync()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualResetEventAsync"/> class.
        /// </summary>
        /// <param name="bSignaled">if set to <c>true</c> the event starts signaled.</param>
        public ManualResetEventAsync(bool bSignaled)
        {
            if (bSignaled == true)
            {
                // Set completes the current source at once, so a freshly constructed signaled
                // event reports signaled.
                this.Set();
            }
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Sets the state of the event to signaled, allowing one or more waiting threads to proceed.
        /// </summary>
        public void Set()
        {
            // The source is captured once so a concurrent Reset that swaps it cannot
            // redirect this Set to the new source.
            var objCompletion = this._Completion;
            // Sources run continuations asynchronously so awaiting continuations do not execute
            // inline on the caller of Set.
            objCompletion.TrySetResult(true);
        }


        /// <summary>
        /// Sets the state of the event to non-signaled, causing threads to block.
        /// </summary>
        public void Reset()
        {
            // Retries the swap when another thread replaced the source between the read and the
            // compare-exchange.
            while (true)
            {
                var Completion = this._Completion;
                
                if (Completion.Task.IsCompleted == true)
                {
                    if (Interlocked.CompareExchange(ref this._Completion, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously), Completion) == Completion)
                    {
                        break;
                    }
                }
                else
                {
                    // An uncompleted source is already unsignaled and is kept, so existing waiters
                    // stay attached to it.
                    break;
                }
            }
        }

        /// <summary>
        /// Waits asynchronously until the event is set
        /// </summary>
        /// <returns>The task associated with the operation</returns>
        public Task<bool> EventAsync()
        {
            // Waiters get the current source's task; a later Reset does not affect tasks already
            // handed out.
            return this._Completion.Task;
        }

        /// <summary>
        /// Waits asynchronously either until the event is set or until a cancellation token is triggered
        /// </summary>
        /// <param name="sCancellationToken">The cancellation token</param>
        /// <returns>Task representing the asynchronous operation</returns>
        public async Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            var objCancelCompletion = new TaskCompletionSource<bool>();

            using (sCancellationToken.Register(() => { objCancelCompletion.TrySetResult(true); }))
            {
                var objCompletion = this._Completion;

                // True when the event task won, false when cancellation won; a token already
                // cancelled on entry completes at once and returns false unless the event was
                // already set.
                var Result = (await Task.WhenAny(new Task<bool>[] { objCompletion.Task, objCancelCompletion.Task }).ConfigureAwait(false) == objCancelCompletion.Task) == false;

                return Result;
            }
        }

        //-------------------------------------------------------------------------
    }
}

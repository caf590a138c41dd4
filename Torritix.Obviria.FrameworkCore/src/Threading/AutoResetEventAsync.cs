/*
 * Provides an auto-reset event that callers await instead of blocking on. A Set releases the
 * oldest queued waiter or, when none is waiting, leaves the event signaled so the next wait
 * returns at once and clears it. Waiters are TaskCompletionSource objects kept in first-in,
 * first-out order in _CompletionQueue, which also serves as the lock for all state. The
 * cancellable wait releases the lock while it awaits, and when cancellation wins it retakes the
 * lock to remove itself from the queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public class AutoResetEventAsync
    {

        #region Fields -----------------------------------------------------------

        /// <summary>
        /// Holds at most one pending Set; several Sets made while no one waits leave a single
        /// signal.
        /// </summary>
        private bool _Signaled;
        private readonly LinkedList<TaskCompletionSource<bool>> _CompletionQueue = new();

        #endregion

        #region Constructors -----------------------------------------------------

        public AutoResetEventAsync()
        {
        }

        public AutoResetEventAsync(bool bSignaled)
        {
            _Signaled = bSignaled;
        }

        #endregion

        #region Signal Logic -----------------------------------------------------

        public void Set()
        {
            lock (_CompletionQueue)
            {
                if (_CompletionQueue.Count > 0)
                {
                    TaskCompletionSource<bool> objCompletion = _CompletionQueue.First!.Value;

                    _CompletionQueue.RemoveFirst();

                    // The waiter is completed from a thread-pool task, so its continuation does
                    // not run inline while this lock is held.
                    _ = Task.Factory.StartNew(() => objCompletion.TrySetResult(true));
                }
                else if (!_Signaled)
                {
                    _Signaled = true;
                }
            }
        }

        public Task<bool> EventAsync()
        {
            lock (_CompletionQueue)
            {
                if (_Signaled)
                {
                    // Consuming the signal resets the event, so each Set lets only one waiter
                    // through.
                    _Signaled = false;

                    return Task.FromResult(true);
                }
                else
                {
                    TaskCompletionSource<bool> objCompletion = new();

                    _CompletionQueue.AddLast(objCompletion);

                    return objCompletion.Task;
                }
            }
        }

        //--------------------------------------------------------------------------------

        public async Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            Monitor.Enter(_CompletionQueue);
            try
            {
                if (_Signaled)
                {
                    _Signaled = false;

                    return true;
                }
                else
                {
                    TaskCompletionSource<bool> objCancelCompletion = new();

                    // The registration completes a second task when cancellation is requested, and
                    // disposing it at the end of the using block unregisters the callback once the
                    // wait is over.
                    using (sCancellationToken.Register(() => objCancelCompletion.TrySetResult(true)))
                    {
                        TaskCompletionSource<bool> objCompletion = new();

                        _ = _CompletionQueue.AddLast(objCompletion);
                        // The lock is released before awaiting because Set needs it to release
                        // this waiter, and a Monitor cannot be held across an await that may
                        // resume on another thread.
                        Monitor.Exit(_CompletionQueue);
                        // The wait counts as signaled only when the completion task is the one
                        // WhenAny reports as finished.
                        bool bSuccessfullyAlerted = (await Task.WhenAny(objCompletion.Task, objCancelCompletion.Task).ConfigureAwait(false)) == objCompletion.Task;
                        Monitor.Enter(_CompletionQueue);

                        if (!bSuccessfullyAlerted)
                        {
                            if (!_CompletionQueue.Remove(objCompletion))
                            {
                                // Set already dequeued this waiter, so its signal is passed on.
                                Set();
                            }
                        }

                        return bSuccessfullyAlerted;
                    }
                }
            }
            finally
            {
                // IsEntered checks the current thread, so this exits only a lock the thread holds,
                // covering both the early return and the path after the await.
                if (Monitor.IsEntered(_CompletionQueue))
                {
                    Monitor.Exit(_CompletionQueue);
                }
            }
        }

        #endregion

    }
}

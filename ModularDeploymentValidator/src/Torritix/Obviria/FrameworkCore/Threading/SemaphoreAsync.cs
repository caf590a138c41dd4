/*
 * Counts permits for asynchronous callers. A caller takes one at once when the count is positive;
 * otherwise it queues a task completion source and waits for Release to complete it in FIFO order.
 * The count and the queue are guarded by a monitor on the queue. When waiters are queued, a
 * release hands the permit straight to the first waiter instead of raising the count, so that
 * permit never passes through _CurrentCount.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    public class SemaphoreAsync
    {
        //-------------------------------------------------------------------------
        
        private int _CurrentCount;
        
        /// <summary>
        /// Ceiling on _CurrentCount, enforced by Release.
        /// </summary>
        private readonly int _MaxCount;
        
        private readonly LinkedList<TaskCompletionSource<bool>> _WaiterQueue = new LinkedList<TaskCompletionSource<bool>>();
        
        //-------------------------------------------------------------------------

        public SemaphoreAsync(int iInitialCount) : this(iInitialCount, int.MaxValue)
        {
        }

        public SemaphoreAsync(int iInitialCount, int iMaxCount)
        {
            if (iInitialCount < 0 || iInitialCount > iMaxCount)
                throw new ArgumentOutOfRangeException(nameof(iInitialCount), $"Initial count must be in the range 0 to {iMaxCount}");

            if (iMaxCount < 1)
                throw new ArgumentOutOfRangeException(nameof(iMaxCount), "Max count must not be less than 1");

            this._CurrentCount  = iInitialCount;
            this._MaxCount      = iMaxCount;
        }

        //-------------------------------------------------------------------------

        public int Release()
        {
            return this.Release(1);
        }

        public int Release(int iReleaseCount)
        {
            if (iReleaseCount < 1)
                throw new ArgumentOutOfRangeException(nameof(iReleaseCount), "Count must not be less than 1");

            lock (this._WaiterQueue)
            {
                // Release returns the count as it was before this release.
                var Result = this._CurrentCount;

                // The check uses the count before any waiter is served. For example, with max 1
                // and count 1, releasing 1 throws SemaphoreFullException; with waiters queued the
                // count is 0, so up to the max can be released.
                if (this._MaxCount - this._CurrentCount < iReleaseCount)
                    throw new SemaphoreFullException();

                while (iReleaseCount-- > 0)
                {
                    if (this._WaiterQueue.Count > 0)
                    {
                        var objWaiter = this._WaiterQueue.First.Value;

                        this._WaiterQueue.RemoveFirst();

                        // Waiters are completed on pool tasks so their continuations do not run
                        // inside this lock.
                        Task.Factory.StartNew(() => objWaiter.TrySetResult(true));
                    }
                    else
                    {
                        this._CurrentCount++;
                    }
                }

                return Result;
            }
        }


        public Task<bool> EventAsync()
        {
            lock (this._WaiterQueue)
            {
                if (this._CurrentCount > 0)
                {
                    this._CurrentCount--;
                    return Task.FromResult(true);
                }

                var Waiter = new TaskCompletionSource<bool>();
                this._WaiterQueue.AddLast(Waiter);

                return Waiter.Task;
            }
        }

        public async Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            // The monitor is entered and exited explicitly, not with lock, because it has to be
            // dropped before the await and retaken afterwards.
            Monitor.Enter(this._WaiterQueue);
            try
            {
                // A free permit is taken even if the token is already cancelled.
                if (this._CurrentCount > 0)
                {
                    this._CurrentCount--;
                    return true;
                }
                else
                {
                    var objCancelCompletion = new TaskCompletionSource<bool>();

                    // If the token is already cancelled, registering runs the callback at once, so
                    // the wait below finishes immediately.
                    using (sCancellationToken.Register(() => { objCancelCompletion.TrySetResult(true); }))
                    {
                        var objWaiter = new TaskCompletionSource<bool>();
                        this._WaiterQueue.AddLast(objWaiter);

                        Monitor.Exit(this._WaiterQueue);

                        var sCompleteTask = await Task.WhenAny(new Task<bool>[] { objWaiter.Task, objCancelCompletion.Task }).ConfigureAwait(false);

                        Monitor.Enter(this._WaiterQueue);

                        // Cancellation withdraws the waiter only if it is still queued. If Release
                        // has already removed it, the permit was granted and the method returns
                        // true.
                        if (sCompleteTask == objCancelCompletion.Task)
                        {
                            if (this._WaiterQueue.Remove(objWaiter))
                                return false;
                        }
                    }

                    return true;
                }
            }
            finally
            {
                // After the await this runs on whichever thread resumed the method, which holds
                // the monitor only on the paths that re-entered it.
                if (Monitor.IsEntered(this._WaiterQueue)) Monitor.Exit(this._WaiterQueue);
            }
        }
   }

}

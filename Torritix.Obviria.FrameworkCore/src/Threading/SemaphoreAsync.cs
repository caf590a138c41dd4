using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// An async-compatible semaphore.
    /// </summary>
    public class SemaphoreAsync
    {
        /// <summary>
        /// Creates an async-compatible counting semaphore.
        /// </summary>
        /// <param name="iInitialCount">The initial count. Must not be less than zero.</param>
        public SemaphoreAsync(int iInitialCount) : this(iInitialCount, int.MaxValue) { }
        /// <summary>
        /// Creates an async-compatible counting semaphore with the specified maximum count.
        /// </summary>
        /// <param name="iInitialCount">The initial count. Must be in the range 0 to <paramref name="iMaxCount"/>.</param>
        /// <param name="iMaxCount">The maximum count. Must not be less than 1.</param>
        public SemaphoreAsync(int iInitialCount, int iMaxCount)
        {
            // The initial count is checked against the maximum before the maximum itself is
            // validated.
            if (iInitialCount < 0 || iInitialCount > iMaxCount)
                throw new ArgumentOutOfRangeException(nameof(iInitialCount), $"Initial count must be in the range 0 to {iMaxCount}");

            if (iMaxCount < 1)
                throw new ArgumentOutOfRangeException(nameof(iMaxCount), "Max count must not be less than 1");

            _CurrentCount = iInitialCount;
            _MaxCount = iMaxCount;
        }

        /// <summary>
        /// Release the semaphore.
        /// </summary>
        /// <returns>The previous count</returns>
        public int Release() => Release(1);

        /// <summary>
        /// Release the semaphore multiple times
        /// </summary>
        /// <param name="iReleaseCount">The number of times to release the lock.</param>
        /// <returns>The previous count</returns>
        public int Release(int iReleaseCount)
        {
            if (iReleaseCount < 1)
                throw new ArgumentOutOfRangeException(nameof(iReleaseCount), "Count must not be less than 1");

            int previousCount;
            lock (_WaiterQueue)
            {
                previousCount = _CurrentCount;
                // Checking the remaining headroom rather than summing avoids integer overflow when
                // the maximum is int.MaxValue.
                if (_MaxCount - _CurrentCount < iReleaseCount)
                    throw new SemaphoreFullException();

                // Each release unit goes to the oldest waiter if there is one and only otherwise
                // raises the count, so a handed-over slot is never counted as free.
                while (iReleaseCount-- > 0)
                {
                    if (_WaiterQueue.Count > 0)
                    {
                        var objWaiter = _WaiterQueue.First!.Value;
                        _WaiterQueue.RemoveFirst();
                        // Waiters are completed on the thread pool so their continuations never
                        // run under this lock.
                        _ = Task.Factory.StartNew(() => objWaiter.TrySetResult(true));
                    }
                    else
                    {
                        _CurrentCount++;
                    }
                }
            }

            // The returned count is the value before this release, which stays unchanged when
            // every unit went to a waiter.
            return previousCount;
        }

        /// <summary>
        /// Asynchronously waits to acquire the semaphore.
        /// </summary>
        /// <returns>A task that will be completed when the release event is triggered.</returns>
        public Task<bool> EventAsync()
        {
            lock (_WaiterQueue)
            {
                if (_CurrentCount > 0)
                {
                    --_CurrentCount;
                    return Task.FromResult(true);
                }

                var objWaiter = new TaskCompletionSource<bool>();
                _WaiterQueue.AddLast(objWaiter);
                return objWaiter.Task;
            }
        }

        /// <summary>
        /// Asynchronously waits to acquire the semaphore until the token is cancelled.
        /// </summary>
        /// <returns>A task that will be completed when the release event is triggered.</returns>
        public async Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            // Monitor is used directly because the lock must be released across the await, which a
            // lock statement cannot span.
            Monitor.Enter(_WaiterQueue);
            try
            {
                if (_CurrentCount > 0)
                {
                    --_CurrentCount;
                    return true;
                }

                var objCancelCompletion = new TaskCompletionSource<bool>();
                using (sCancellationToken.Register(() => objCancelCompletion.TrySetResult(true)))
                {
                    var objWaiter = new TaskCompletionSource<bool>();
                    _WaiterQueue.AddLast(objWaiter);
                    // The monitor is exited before awaiting; holding it across an await could
                    // resume on another thread that does not own it.
                    Monitor.Exit(_WaiterQueue);

                    var objWhenAny = await Task.WhenAny(objWaiter.Task, objCancelCompletion.Task).ConfigureAwait(false);

                    // The lock is retaken so that removal from the queue cannot interleave with
                    // Release handing this waiter a slot.
                    Monitor.Enter(_WaiterQueue);

                    if (objWhenAny == objCancelCompletion.Task)
                    {
                        // If Release already dequeued this waiter and completed it, Remove finds
                        // nothing and the granted slot is kept, so the wait succeeds.
                        if (_WaiterQueue.Remove(objWaiter))
                            return false;
                    }
                    return true;
                }
            }
            finally
            {
                // After the await the method may run on a different thread, so exit is attempted
                // only if this thread holds the monitor.
                if (Monitor.IsEntered(_WaiterQueue))
                    Monitor.Exit(_WaiterQueue);
            }
        }

        private readonly LinkedList<TaskCompletionSource<bool>> _WaiterQueue = new LinkedList<TaskCompletionSource<bool>>();
        private int _CurrentCount;
        private readonly int _MaxCount;
    }
}

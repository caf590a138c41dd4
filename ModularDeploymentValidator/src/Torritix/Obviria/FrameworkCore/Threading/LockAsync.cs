using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    /// <summary>
    /// Asynchronous mutual exclusion lock
    /// </summary>
    public class LockAsync
    {
        //-------------------------------------------------------------------------
        
        private readonly SemaphoreAsync         _Semaphore;
        /// <summary>
        /// Completed task reused for every uncontended entry, so the fast path allocates nothing.
        /// </summary>
        private readonly Task<IDisposable>      _Releaser;

        //-------------------------------------------------------------------------

        public LockAsync()
        {
            // A count of 1 gives mutual exclusion; Release on dispose returns the single slot.
            this._Semaphore = new SemaphoreAsync(1);
            this._Releaser  = Task.FromResult((IDisposable)new Releaser(this));
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Locks this object and waits indefinitely to acquire lock
        /// </summary>
        /// <returns>Task representing the asynchronous operation</returns>
        public Task<IDisposable> EnterAsync()
        {
            // A completed task here means the slot was taken synchronously and the lock is already
            // held.
            var Awaiter = this._Semaphore.EventAsync();
            
            if (Awaiter.IsCompleted == false)
            {
                // Runs inline when the waiter is completed by Release; the releaser is built only
                // once the slot is granted.
                return Awaiter.ContinueWith((Task<bool> task, object state) => { return (IDisposable)new Releaser((LockAsync)state); }, this, TaskContinuationOptions.ExecuteSynchronously);
            }

            return this._Releaser;
        }


        /// <summary>
        /// Attempts to lock this object
        /// </summary>
        /// <returns>Task representing the asynchronous operation with a disposable result for service if lock is acquired</returns>
        public Task<IDisposable> TryEnterAsync()
        {
            using (var Cancellation = new CancellationTokenSource())
            {
                // A waiter that was queued is withdrawn by cancelling it at once; if the lock was
                // granted first, the result carries the releaser.
                // A null result means the lock was not acquired; callers must check before
                // disposing.
                var Result = this.TryEnterAsync(Cancellation.Token);
                Cancellation.Cancel();
                return Result;
            }
        }

        /// <summary>
        /// Attempts to lock this object and blocks waiting for lock to become available until cancellation token is signaled
        /// </summary>
        /// <param name="eCancellationToken">The cancellation token.</param>
        /// <returns>Task representing the asynchronous operation with a disposable result for service if lock is acquired</returns>
        public Task<IDisposable> TryEnterAsync(CancellationToken eCancellationToken)
        {
            var Awaiter = this._Semaphore.EventAsync(eCancellationToken);

            if (Awaiter.IsCompleted == false)
            {
                return Awaiter.ContinueWith((Task<bool> task, object state) => 
                {
                    // False means the token fired first and the semaphore removed the waiter, so
                    // no slot is held and no releaser is returned.
                    if (task.Result == false)
                    {
                        return null;
                    }

                    var Result = (IDisposable)new Releaser((LockAsync)state);
                    return Result;
                }, this, TaskContinuationOptions.ExecuteSynchronously);
            }

            return this._Releaser;
        }

        //-------------------------------------------------------------------------

        private struct Releaser : IDisposable
        {
            //-------------------------------------------------------------------------

            private readonly LockAsync _Lock;

            //-------------------------------------------------------------------------

            public Releaser(LockAsync objLock)
            {
                this._Lock = objLock;
            }

            //-------------------------------------------------------------------------

            public void Dispose()
            {
                // Each dispose releases one slot; disposing the same releaser twice releases twice
                // and makes the semaphore throw SemaphoreFullException once its count would pass
                // the max.
                this._Lock._Semaphore.Release();
            }

            //-------------------------------------------------------------------------
        }
    }
}

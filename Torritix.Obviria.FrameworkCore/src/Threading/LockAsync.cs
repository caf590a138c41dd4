using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A mutual exclusion lock that is compatible with async.
    /// </summary>
    public class LockAsync
    {
        /// <summary>
        /// Creates an async-compatible mutual exclusion lock.
        /// </summary>
        public LockAsync()
        {
            // A count of one makes the semaphore a mutex; each successful entry consumes that
            // single slot until a Releaser is disposed.
            _Semaphore = new(1);
            // One completed task is cached and returned on every uncontended entry, so the fast
            // path allocates nothing; all Releasers are interchangeable because they only release
            // the semaphore.
            _Releaser = Task.FromResult((IDisposable)new Releaser(this));
        }

        /// <summary>
        /// Asynchronously acquires the lock. Returns a disposable that releases the lock when disposed.
        /// </summary>
        public Task<IDisposable> EnterAsync()
        {
            var wait = _Semaphore.EventAsync();

            if (!wait.IsCompleted)
            {
                // ExecuteSynchronously lets the waiter receive its Releaser on the thread that
                // completes the semaphore task, without an extra hop.
                return wait.ContinueWith(
                    (Func<Task<bool>, object, IDisposable>)((Task<bool> task, object state) =>
                    {
                        return (IDisposable)new Releaser((LockAsync)state);
                    }),
                    this, TaskContinuationOptions.ExecuteSynchronously);
            }
            return _Releaser;
        }

        /// <summary>
        /// Attempts (synchronously) to enter the lock. Returns a disposable that releases the lock when disposed.
        /// </summary>
        public Task<IDisposable> TryEnterAsync()
        {
            using (var objCancellation = new System.Threading.CancellationTokenSource())
            {
                // A waiter that was queued is withdrawn by cancelling it at once; if the lock was
                // granted first, the result carries the releaser, else null.
                var wait = TryEnterAsync(objCancellation.Token);
                objCancellation.Cancel();
                return wait;
            }
        }

        /// <summary>
        /// Attempts (asynchronously) to acquire the lock with the specified timeout. Returns a disposable that releases the lock when disposed.
        /// </summary>
        /// <param name="eCancellationToken">The cancellation token representing the timeout period.</param>
        public Task<IDisposable> TryEnterAsync(System.Threading.CancellationToken eCancellationToken)
        {
            var wait = _Semaphore.EventAsync(eCancellationToken);

            if (!wait.IsCompleted)
            {
                return wait.ContinueWith(
                    (Func<Task<bool>, object, IDisposable>)((Task<bool> task, object state) =>
                    {
                        // False means the token fired before the slot was granted; the caller gets
                        // null and must not dispose anything.
                        if (!task.Result)
                            return null;

                        IDisposable releaseReader = new Releaser((LockAsync)state);
                        return releaseReader;
                    }),
                    this, TaskContinuationOptions.ExecuteSynchronously);
            }
            return _Releaser;
        }

        private readonly SemaphoreAsync _Semaphore;
        private readonly Task<IDisposable> _Releaser;

        /// <summary>
        /// Disposing releases one slot; disposing the same Releaser twice releases twice and can
        /// let two holders in.
        /// </summary>
        private struct Releaser : IDisposable
        {
            public Releaser(LockAsync objLock)
            {
                _Lock = objLock;
            }

            public void Dispose() 
            {
                _Lock._Semaphore.Release();
            }

            private readonly LockAsync _Lock;
        }
    }
}

/*
 * Wraps a named OS mutex so code in any process using the same name shares one exclusive lock, and
 * hands out a disposable releaser for each acquisition. TryAcquire and Acquire treat an abandoned
 * mutex as acquired and any other failure as not acquired, and log both cases. When the lock was
 * not taken, the releaser has no owner, so disposing it does nothing. Disposing a releaser that
 * has an owner releases the mutex once.
 */
using Torritix.Obviria.Logger;
using System;
using System.Threading;

namespace Torritix.Obviria.Scheduler
{
    internal sealed class MutexLock: IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MutexLock));

        private readonly Mutex _Mutex;

        public MutexLock(string name)
        {
            // false means the mutex is not owned at creation; if a mutex with that name already
            // exists, it is opened instead of a new one being made.
            _Mutex = new Mutex(false, name);
        }

        public void Dispose()
        {
            // Closes this handle only and does not release an acquisition that is still held.
            _Mutex?.Dispose();
        }

        /// <summary>
        /// timeout is in milliseconds: 0 only tests the mutex and returns at once, and -1 waits
        /// forever.
        /// </summary>
        public bool TryAcquire(int timeout, out IDisposable releaser)
        {
            bool lockTaken;
            try
            {
                // An abandoned mutex raises AbandonedMutexException, which is logged; the mutex
                // is still acquired by this thread.
                lockTaken = _Mutex.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException e)
            {
                lockTaken = true;
                _Logger.Error(e);
            }
            catch (Exception e)
            {
                lockTaken = false;
                _Logger.Error(e);
            }
            releaser = new Releaser(lockTaken ? this : null);
            return lockTaken;
        }

        public IDisposable Acquire()
        {
            bool lockTaken;
            try
            {
                lockTaken = _Mutex.WaitOne();
            }
            catch (AbandonedMutexException e)
            {
                lockTaken = true;
                _Logger.Error(e);
            }
            catch (Exception e)
            {
                lockTaken = false;
                _Logger.Error(e);
            }
            return new Releaser(lockTaken ? this : null);
        }

        private sealed class Releaser: IDisposable
        {
            private readonly MutexLock _Owner;

            public Releaser(MutexLock owner)
            {
                _Owner = owner;
            }

            public void Dispose()
            {
                try
                {
                    // ReleaseMutex throws if the calling thread does not own the mutex; the error
                    // is logged, not propagated, so Dispose never throws.
                    _Owner?._Mutex?.ReleaseMutex();
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                }
            }
        }
    }
}

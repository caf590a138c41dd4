/*
 * Grants asynchronous shared (reader) or exclusive (writer) access, tracked in _Status: a positive
 * value counts the readers holding the lock, 0 means free and -1 means a writer holds it. Every
 * state change happens under a monitor on _WaitingWriterQueue. Callers get a disposable, and
 * disposing it is what releases the lock and passes it on. A writer's release goes to the first
 * queued writer, or else to every waiting reader at once. Readers queue behind any queued writer,
 * so a steady stream of readers cannot hold off a writer forever.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A writer-exclusive reader/write lock optimized for async.
    /// </summary>
    public class ReaderWriterLockAsync
    {
        /// <summary>
        /// Creates a new ReaderWriterLock.
        /// </summary>
        public ReaderWriterLockAsync()
        {
            // Completed tasks created once and returned on the fast paths, so an uncontended enter
            // allocates nothing; each releaser holds only the lock reference, so one instance
            // serves every caller.
            _ReaderReleaser = Task.FromResult((IDisposable)new ReaderReleaser(this));
            _WriterReleaser = Task.FromResult((IDisposable)new WriterReleaser(this));
        }

        /// <summary>
        /// Asynchronously enters a reader lock. Returns a disposable that releases the lock when disposed.
        /// </summary>
        /// <returns>The disposable to release the lock when disposed.</returns>
        public Task<IDisposable> EnterReadLockAsync()
        {
            lock (_WaitingWriterQueue)
            {
                // A reader enters at once only when no writer holds the lock and none is queued;
                // e.g. with two readers in (_Status 2) and one writer queued, a third reader
                // waits.
                if (_Status >= 0 && _WaitingWriterQueue.Count == 0)
                {
                    _Status += 1;
                    return _ReaderReleaser;
                }

                // All waiting readers share one completion source and are released together; the
                // count tells the releasing writer what _Status to set.
                ++_WaitingReaderCount;
                return _WaitingReader.Task.ContinueWith(task => task.Result);
            }
        }

        /// <summary>
        /// Asynchronously enters a writer lock. Returns a disposable that releases the lock when disposed.
        /// </summary>
        /// <returns>The disposable to release the lock when disposed.</returns>
        public Task<IDisposable> EnterWriteLockAsync()
        {
            lock (_WaitingWriterQueue)
            {
                if (_Status == 0)
                {
                    _Status = -1;
                    return _WriterReleaser;
                }

                // Writers wait one by one in arrival order, each with its own completion source.
                var wait = new TaskCompletionSource<IDisposable>();
                _WaitingWriterQueue.AddLast(wait);
                return wait.Task;
            }
        }

        private struct ReaderReleaser : IDisposable
        {
            public ReaderReleaser(ReaderWriterLockAsync objLock)
            {
                _Lock = objLock;
            }

            public void Dispose()
            {
                lock (_Lock._WaitingWriterQueue)
                {
                    _Lock._Status -= 1;
                    if (_Lock._Status == 0 && _Lock._WaitingWriterQueue.Count > 0)
                    {
                        // The last reader out hands the lock straight to the first queued writer,
                        // so _Status goes from 0 to -1 without the lock ever showing as free and
                        // no newcomer can slip in between.
                        _Lock._Status = -1;
                        var objToWake = _Lock._WaitingWriterQueue.First!.Value;
                        _Lock._WaitingWriterQueue.RemoveFirst();
                        IDisposable objWriterReleaser = new WriterReleaser(_Lock);
                        // The waiter is completed on a pool task so its continuation does not run
                        // while this monitor is held.
                        Task.Factory.StartNew(() => objToWake.TrySetResult(objWriterReleaser));
                    }
                }
            }

            private readonly ReaderWriterLockAsync _Lock;
        }

        private struct WriterReleaser : IDisposable
        {
            public WriterReleaser(ReaderWriterLockAsync objLock)
            {
                _Lock = objLock;
            }

            public void Dispose() 
            {
                lock (_Lock._WaitingWriterQueue)
                {
                    if (_Lock._WaitingWriterQueue.Count > 0)
                    {
                        var objToWake = _Lock._WaitingWriterQueue.First!.Value;
                        _Lock._WaitingWriterQueue.RemoveFirst();
                        IDisposable objWriterReleaser = new WriterReleaser(_Lock);
                        Task.Factory.StartNew(() => objToWake.TrySetResult(objWriterReleaser));
                    }
                    else if (_Lock._WaitingReaderCount > 0)
                    {
                        var objToWake = _Lock._WaitingReader;
                        // Every waiting reader is counted into _Status now, since completing the
                        // shared source admits all of them; a fresh source is installed for
                        // readers arriving later.
                        _Lock._Status = _Lock._WaitingReaderCount;
                        _Lock._WaitingReaderCount = 0;
                        _Lock._WaitingReader = new TaskCompletionSource<IDisposable>();
                        objToWake.TrySetResult(new ReaderReleaser(_Lock));
                    }
                    else
                    {
                        _Lock._Status = 0;
                    }
                }
            }

            private readonly ReaderWriterLockAsync _Lock;
        }

        private readonly Task<IDisposable> _ReaderReleaser;
        private readonly Task<IDisposable> _WriterReleaser;

        private readonly LinkedList<TaskCompletionSource<IDisposable>> _WaitingWriterQueue = new LinkedList<TaskCompletionSource<IDisposable>>();
        private int _WaitingReaderCount;
        private TaskCompletionSource<IDisposable> _WaitingReader = new TaskCompletionSource<IDisposable>();
        private int _Status;
    }
}

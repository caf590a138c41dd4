/*
 * Gives shared (reader) or exclusive (writer) access with the same _Status scheme as the async
 * lock (positive reader count, 0 free, -1 writer) and the same writer-first queueing, but the
 * caller's thread blocks on a ManualResetEvent. The enter methods only decide and register under
 * the monitor. The actual wait happens in the releaser constructor, after the monitor is left,
 * because the releasing side must take that same monitor to set the event. Disposing the returned
 * releaser releases the lock, wakes the next owner and disposes the event it waited on.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A writer-exclusive reader/write lock.
    /// </summary>
    public class ReaderWriterLooseLock
    {
        /// <summary>
        /// Creates a new ReaderWriterLock.
        /// </summary>
        public ReaderWriterLooseLock()
        {
            // Releasers with a null event do not block; they are returned on the uncontended
            // paths.
            _ReaderReleaser = new(this, null);
            _WriterReleaser = new(this, null);
        }

        /// <summary>
        /// Enters a reader lock, blocking until it is available. Returns a disposable that releases the lock when disposed.
        /// </summary>
        /// <returns>The disposable to release the lock when disposed.</returns>
        public IDisposable EnterReadLockAsync()
        {
            ManualResetEvent @event;

            lock (_WaitingWriterQueue)
            {
                if (_Status >= 0 && _WaitingWriterQueue.Count == 0)
                {
                    _Status += 1;
                    return _ReaderReleaser;
                }

                // Readers that wait during the same writer turn share one event; a new one is
                // created only after the previous group was released and the field cleared.
                if (_WaitingReader is null)
                {
                    @event = _WaitingReader = new ManualResetEvent(false);
                }
                else
                {
                    @event = _WaitingReader;
                }

                ++_WaitingReaderCount;
                // The dictionary records how many releasers will use this event, so the last one
                // can dispose it; e.g. the third reader to wait in a group stores 3.
                _ReaderEventUsers[@event] = _WaitingReaderCount;
            }

            // Constructing the releaser blocks in WaitOne until a writer's release sets the shared
            // event.
            return new ReaderReleaser(this, @event);
        }

        /// <summary>
        /// Enters a writer lock, blocking until it is available. Returns a disposable that releases the lock when disposed.
        /// </summary>
        /// <returns>The disposable to release the lock when disposed.</returns>
        public IDisposable EnterWriteLockAsync()
        {
            ManualResetEvent wait;

            lock (_WaitingWriterQueue)
            {
                if (_Status == 0)
                {
                    _Status = -1;
                    return _WriterReleaser;
                }

                // Each waiting writer has its own event so a release wakes exactly one writer, in
                // arrival order.
                wait = new ManualResetEvent(false);
                _WaitingWriterQueue.AddLast(wait);
            }

            return new WriterReleaser(this, wait);
        }

        private struct ReaderReleaser : IDisposable
        {
            public ReaderReleaser(ReaderWriterLooseLock objLock, ManualResetEvent objManualResetEvent)
            {
                _Lock = objLock;
                _ManualResetEvent = objManualResetEvent;
                if (objManualResetEvent is not null)
                    objManualResetEvent.WaitOne();
            }

            public void Dispose()
            {
                lock (_Lock._WaitingWriterQueue)
                {
                    _Lock._Status -= 1;
                    // When the last reader leaves with a writer queued, ownership moves straight
                    // to that writer by setting _Status to -1 before signalling it.
                    if (_Lock._Status == 0 && _Lock._WaitingWriterQueue.Count > 0)
                    {
                        _Lock._Status = -1;
                        var objEvent = _Lock._WaitingWriterQueue.First!.Value;
                        _Lock._WaitingWriterQueue.RemoveFirst();
                        objEvent.Set();
                    }
                }

                // The event is shared by all readers that waited on it, so only the last of them
                // to release disposes it.
                if (_ManualResetEvent is not null)
                {
                    lock (_Lock._WaitingWriterQueue)
                    {
                        // The countdown runs under the monitor because readers of one group can
                        // release at the same time.
                        if (--_Lock._ReaderEventUsers[_ManualResetEvent] != 0)
                            return;
                        _Lock._ReaderEventUsers.Remove(_ManualResetEvent);
                    }
                    _ManualResetEvent.Dispose();
                }
            }

            private readonly ReaderWriterLooseLock _Lock;
            private readonly ManualResetEvent _ManualResetEvent;
        }

        private struct WriterReleaser : IDisposable
        {
            public WriterReleaser(ReaderWriterLooseLock objLock, ManualResetEvent objManualResetEvent)
            {
                _Lock = objLock;
                _ManualResetEvent = objManualResetEvent;
                if (objManualResetEvent is not null)
                    objManualResetEvent.WaitOne();
            }

            public void Dispose()
            {
                lock (_Lock._WaitingWriterQueue)
                {
                    if (_Lock._WaitingWriterQueue.Count > 0)
                    {
                        var objEvent = _Lock._WaitingWriterQueue.First!.Value;
                        _Lock._WaitingWriterQueue.RemoveFirst();
                        objEvent.Set();
                    }
                    else if (_Lock._WaitingReaderCount > 0)
                    {
                        var objEvent = _Lock._WaitingReader!;
                        // Every waiting reader is admitted at once by setting _Status to their
                        // count; clearing _WaitingReader makes later readers wait on a new event,
                        // while the old one stays set for its remaining users.
                        _Lock._Status = _Lock._WaitingReaderCount;
                        _Lock._WaitingReaderCount = 0;
                        _Lock._WaitingReader = null;
                        objEvent.Set();
                    }
                    else
                    {
                        _Lock._Status = 0;
                    }
                }

                // A writer that had to wait owns its event alone, so it disposes it once the lock
                // has been passed on.
                _ManualResetEvent?.Dispose();
            }

            private readonly ReaderWriterLooseLock _Lock;
            private readonly ManualResetEvent _ManualResetEvent;
        }

        private readonly ReaderReleaser _ReaderReleaser;
        private readonly WriterReleaser _WriterReleaser;

        private readonly LinkedList<ManualResetEvent> _WaitingWriterQueue = new LinkedList<ManualResetEvent>();
        private ManualResetEvent _WaitingReader;
        private readonly Dictionary<ManualResetEvent, int> _ReaderEventUsers = new Dictionary<ManualResetEvent, int>();
        private int _WaitingReaderCount;
        private int _Status;
    }
}

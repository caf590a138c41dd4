/*
 * Applies the same reader/writer protocol as a blocking lock: the enter methods block the calling
 * thread on a ManualResetEvent until access is granted, then return an IDisposable that leaves the
 * lock. _Status, guarded by a monitor on the writer queue, is 0 when free, the active reader count
 * when read-held, and -1 when write-held. Each waiting writer gets its own event in a FIFO queue,
 * while readers that wait together share one event, which a releasing writer signals to admit them
 * as a batch. The blocking happens in the releaser constructors, outside the monitor, and the
 * releasers dispose the events once their holders leave.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    public class ReaderWriterLooseLock
    {
        //-------------------------------------------------------------------------
        
        private readonly LinkedList<ManualResetEvent>   _WaitingWriterQueue = new LinkedList<ManualResetEvent>();
        /// <summary>
        /// Cached releasers with no event, returned when access is granted at once. Constructing
        /// them does not wait.
        /// </summary>
        private readonly ReaderReleaser                 _ReaderReleaser;
        private readonly WriterReleaser                 _WriterReleaser;
        /// <summary>
        /// Null while no reader is waiting. The first reader that has to wait creates it, and it is
        /// cleared when its batch is admitted.
        /// </summary>
        private ManualResetEvent                        _WaitingReader;
        /// <summary>
        /// Number of woken readers of each released batch that have not yet left the lock.
        /// </summary>
        private readonly Dictionary<ManualResetEvent, int> _WokenReaderCounts = new Dictionary<ManualResetEvent, int>();
        /// <summary>
        /// Readers attached to _WaitingReader; this becomes both _Status and the batch's entry in
        /// _WokenReaderCounts when a writer admits them.
        /// </summary>
        private int                                     _WaitingReaderCount;
        private int                                     _Status;
        
        //-------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="ReaderWriterLooseLock"/> class.
        /// </summary>
        public ReaderWriterLooseLock()
        {
            this._ReaderReleaser = new ReaderReleaser(this, null);
            this._WriterReleaser = new WriterReleaser(this, null);
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Enters reader lock, blocking until it is available; the result is disposable to leave lock
        /// </summary>
        /// <returns>IDisposable.</returns>
        public IDisposable EnterReadLockAsync()
        {
            ManualResetEvent Other;

            lock (this._WaitingWriterQueue)
            {
                // A queued writer blocks new readers even while readers are active, so writers are
                // not starved.
                if (this._Status >= 0 && this._WaitingWriterQueue.Count == 0)
                {
                    this._Status++;
                    return this._ReaderReleaser;
                }

                // Only the first waiting reader of a batch creates the event. Later ones reuse it,
                // so one Set admits them all.
                if (this._WaitingReader == null)
                    this._WaitingReader = Other = new ManualResetEvent(false);
                else
                    Other = this._WaitingReader;

                this._WaitingReaderCount++;
            }

            // The constructor blocks on the event. This happens after the monitor is released, so
            // the releasing writer can take it.
            return new ReaderReleaser(this, Other);
        }

        /// <summary>
        /// Enters writer lock, blocking until it is available; the result is disposable to leave lock
        /// </summary>
        /// <returns>IDisposable.</returns>
        public IDisposable EnterWriteLockAsync()
        {
            ManualResetEvent Event;

            lock (this._WaitingWriterQueue)
            {
                // A writer takes the lock directly only when it is fully free; otherwise it queues
                // in arrival order.
                if (this._Status == 0)
                {
                    this._Status = -1;
                    return this._WriterReleaser;
                }

                Event = new ManualResetEvent(false);
                
                this._WaitingWriterQueue.AddLast(Event);
            }

            // Blocks until a releasing holder removes this event from the queue and sets it,
            // having already set _Status to -1 on this writer's behalf.
            return new WriterReleaser(this, Event);
        }

        //-------------------------------------------------------------------------

        private struct ReaderReleaser : IDisposable
        {
            //-------------------------------------------------------------------------
            
            private readonly ReaderWriterLooseLock  _Lock;
            private readonly ManualResetEvent       _ManualResetEvent;
            
            //-------------------------------------------------------------------------

            public ReaderReleaser(ReaderWriterLooseLock objLock, ManualResetEvent objManualResetEvent)
            {
                this._Lock              = objLock;
                this._ManualResetEvent  = objManualResetEvent;

                // The event is null for the cached releaser, so there is nothing to wait for.
                objManualResetEvent?.WaitOne();
            }

            //-------------------------------------------------------------------------

            public void Dispose()
            {
                bool LastOfBatch = false;

                lock (this._Lock._WaitingWriterQueue)
                {
                    // Readers that entered directly carry no event and skip the batch accounting.
                    // Batch readers decrement their batch's entry; for example, a batch of 3
                    // reaches 0 on its third Dispose.
                    if (this._ManualResetEvent != null
                        && --this._Lock._WokenReaderCounts[this._ManualResetEvent] == 0)
                    {
                        this._Lock._WokenReaderCounts.Remove(this._ManualResetEvent);
                        LastOfBatch = true;
                    }

                    this._Lock._Status--;

                    // When the last active reader leaves and a writer waits, ownership moves to
                    // that writer under the monitor by setting -1 before the writer's event is
                    // set.
                    if (this._Lock._Status == 0 && this._Lock._WaitingWriterQueue.Count > 0)
                    {
                        this._Lock._Status = -1;

                        var Event = this._Lock._WaitingWriterQueue.First.Value;
                        this._Lock._WaitingWriterQueue.RemoveFirst();

                        Event.Set();
                    }
                }

                // Every reader woken together holds the same shared event, so the last of them
                // disposes it.
                if (LastOfBatch)
                    this._ManualResetEvent.Dispose();
            }

            //-------------------------------------------------------------------------
        }

        private struct WriterReleaser : IDisposable
        {
            //-------------------------------------------------------------------------
            
            private readonly ReaderWriterLooseLock _Lock;
            private readonly ManualResetEvent      _ManualResetEvent;
            
            //-------------------------------------------------------------------------

            public WriterReleaser(ReaderWriterLooseLock objLock, ManualResetEvent objManualResetEvent)
            {
                this._Lock              = objLock;
                this._ManualResetEvent  = objManualResetEvent;

                objManualResetEvent?.WaitOne();
            }

            //-------------------------------------------------------------------------

            public void Dispose()
            {
                lock (this._Lock._WaitingWriterQueue)
                {
                    // If there is a writer waiting for the writer lock, yield to him
                    if (this._Lock._WaitingWriterQueue.Count > 0)
                    {
                        // The write lock passes straight to the oldest queued writer and _Status
                        // stays -1.
                        var Event = this._Lock._WaitingWriterQueue.First.Value;
                        this._Lock._WaitingWriterQueue.RemoveFirst();

                        Event.Set();
                    }

                    // If there are readers waiting, wake all of them.
                    else if (this._Lock._WaitingReaderCount > 0)
                    {
                        var Event = this._Lock._WaitingReader;

                        this._Lock._Status              = this._Lock._WaitingReaderCount;
                        // Records the batch size so the batch's readers can tell which of them is
                        // last and must dispose the shared event.
                        this._Lock._WokenReaderCounts[Event] = this._Lock._WaitingReaderCount;
                        this._Lock._WaitingReaderCount  = 0;
                        // Cleared so readers arriving later create a new event instead of joining
                        // one that is already signaled.
                        this._Lock._WaitingReader       = null;

                        Event.Set();
                    }

                    // Otherwise, no one was waiting; free the lock
                    else
                    {
                        this._Lock._Status = 0;
                    }
                }

                // A writer that had to wait owns its event alone and disposes it on leaving. The
                // cached releaser has no event.
                this._ManualResetEvent?.Dispose();
            }

            //-------------------------------------------------------------------------
        }
   }

}

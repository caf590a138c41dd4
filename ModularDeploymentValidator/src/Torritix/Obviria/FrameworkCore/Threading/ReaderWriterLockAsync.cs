/*
 * Grants asynchronous shared read access or exclusive write access, handing each grant back as a
 * task whose IDisposable result leaves the lock. The state is one field, _Status, guarded by a
 * monitor on the writer queue: 0 means free, a positive value counts active readers, and -1 marks
 * a writer. Readers are turned away while a writer holds the lock or any writer is queued, so a
 * steady stream of readers cannot starve writers. Releasing a write lock passes ownership straight
 * to the next queued writer; failing that, it admits every waiting reader at once; failing that,
 * it frees the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    /// <summary>
    /// Asynchronous multi-reader/single-writer (MRSW/RWL) asynchronous lock
    /// </summary>
    public class ReaderWriterLockAsync
    {
        //-------------------------------------------------------------------------

        private readonly LinkedList<TaskCompletionSource<IDisposable>>  _WaitingWriterQueue     = new LinkedList<TaskCompletionSource<IDisposable>>();
        /// <summary>
        /// These completed tasks are built once and returned on the uncontended paths, so an
        /// immediate grant allocates no new task.
        /// </summary>
        private readonly Task<IDisposable>                              _ReaderReleaser;
        private readonly Task<IDisposable>                              _WriterReleaser;
        /// <summary>
        /// Shared by all readers queued since the last batch was admitted. Completing it admits the
        /// whole batch together, after which a fresh source replaces it.
        /// </summary>
        private TaskCompletionSource<IDisposable>                       _WaitingReader          = new TaskCompletionSource<IDisposable>();
        /// <summary>
        /// Number of readers attached to _WaitingReader. It becomes _Status when the batch is
        /// admitted.
        /// </summary>
        private int                                                     _WaitingReaderCount;
        private int                                                     _Status;

        //-------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="ReaderWriterLockAsync"/> class.
        /// </summary>
        public ReaderWriterLockAsync()
        {
            this._ReaderReleaser = Task.FromResult((IDisposable)new ReaderReleaser(this));
            this._WriterReleaser = Task.FromResult((IDisposable)new WriterReleaser(this));
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Asynchronously enter reader lock; task result is disposable to leave lock
        /// </summary>
        /// <returns>Task&lt;IDisposable&gt;.</returns>
        public Task<IDisposable> EnterReadLockAsync()
        {
            lock (this._WaitingWriterQueue)
            {
                // A reader joins while the lock is free or read-held, but not once a writer is
                // waiting, even if readers are still active. For example, with _Status 2 and one
                // queued writer, a third reader is sent to wait.
                if (this._Status >= 0 && this._WaitingWriterQueue.Count == 0)
                {
                    this._Status++;
                    return this._ReaderReleaser;
                }

                this._WaitingReaderCount++;

                // The continuation gives each queued reader its own task over the shared batch
                // source.
                return this._WaitingReader.Task.ContinueWith(task => task.Result);
            }
        }

        /// <summary>
        /// Asynchronously enter writer lock; task result is disposable to leave lock
        /// </summary>
        /// <returns>Task&lt;IDisposable&gt;.</returns>
        public Task<IDisposable> EnterWriteLockAsync()
        {
            lock (this._WaitingWriterQueue)
            {
                // A writer takes the lock directly only when it is fully free. Any active reader
                // or writer makes it queue in arrival order.
                if (this._Status == 0)
                {
                    this._Status = -1;
                    return this._WriterReleaser;
                }

                var Waiter = new TaskCompletionSource<IDisposable>();
                this._WaitingWriterQueue.AddLast(Waiter);

                return Waiter.Task;
            }
        }

        //-------------------------------------------------------------------------

        private struct ReaderReleaser : IDisposable
        {
            //-------------------------------------------------------------------------
            
            private readonly ReaderWriterLockAsync _Lock;
            
            //-------------------------------------------------------------------------

            public ReaderReleaser(ReaderWriterLockAsync objLock)
            {
                this._Lock = objLock;
            }

            //-------------------------------------------------------------------------

            public void Dispose()
            {
                lock (this._Lock._WaitingWriterQueue)
                {
                    // Drops this reader. When the last active reader leaves and a writer is
                    // queued, _Status is set to -1 before the writer is woken, so no new reader
                    // can slip in between.
                    this._Lock._Status--;

                    if (this._Lock._Status == 0 && this._Lock._WaitingWriterQueue.Count > 0)
                    {
                        this._Lock._Status = -1;

                        var objToWake = this._Lock._WaitingWriterQueue.First.Value;
                        this._Lock._WaitingWriterQueue.RemoveFirst();

                        var objWriterReleaser = new WriterReleaser(this._Lock);
                        // The completion runs on a pool task so the woken writer's continuations
                        // do not execute while this monitor is held.
                        Task.Factory.StartNew(() => objToWake.TrySetResult((IDisposable)objWriterReleaser));
                    }
                }
            }

            //-------------------------------------------------------------------------
        }

        private struct WriterReleaser : IDisposable
        {
            //-------------------------------------------------------------------------
            
            private readonly ReaderWriterLockAsync _Lock;
            
            //-------------------------------------------------------------------------

            public WriterReleaser(ReaderWriterLockAsync objLock)
            {
                this._Lock = objLock;
            }

            //-------------------------------------------------------------------------

            public void Dispose()
            {
                lock (this._Lock._WaitingWriterQueue)
                {
                    // If there is a writer waiting for the writer lock, yield to him
                    if (this._Lock._WaitingWriterQueue.Count > 0)
                    {
                        // The write lock passes directly from writer to writer and _Status stays
                        // -1, so arriving readers keep queueing behind.
                        var objToWake = this._Lock._WaitingWriterQueue.First.Value;
                        this._Lock._WaitingWriterQueue.RemoveFirst();

                        var objWriterReleaser = new WriterReleaser(this._Lock);
                        Task.Factory.StartNew(() => objToWake.TrySetResult((IDisposable)objWriterReleaser));
                    }

                    // If there are readers waiting, wake all of them.
                    else if (this._Lock._WaitingReaderCount > 0)
                    {
                        var objToWake = this._Lock._WaitingReader;

                        // Each admitted reader is counted in _Status as if it had entered
                        // directly, so the batch's own ReaderReleasers bring it back to 0. For
                        // example, three waiting readers give _Status 3.
                        this._Lock._Status              = this._Lock._WaitingReaderCount;
                        this._Lock._WaitingReaderCount  = 0;
                        // The replacement source is installed before the old one is completed, so
                        // readers arriving afterwards wait for the next batch rather than joining
                        // the one being released.
                        this._Lock._WaitingReader       = new TaskCompletionSource<IDisposable>();

                        // Every reader in the batch receives this same ReaderReleaser value as its
                        // result.
                        objToWake.TrySetResult(new ReaderReleaser(this._Lock));
                    }

                    // Otherwise, no one was waiting; free the lock
                    else
                    {
                        // No writer or reader is waiting, so the lock returns to free.
                        this._Lock._Status = 0;
                    }
                }
            }
        }
   }
}

/*
 * Implements IAsyncResult for an operation that ends with either a T or an exception. The producer
 * calls one Complete overload, which stores the outcome, marks the result completed, signals the
 * wait handle if one exists and then invokes the callback; a second Complete call throws. The
 * consumer calls End once, which waits on the wait handle if the result is not yet completed,
 * disposes that handle, and then rethrows the stored exception or returns the result. The wait
 * handle is created only when first read, and _SyncRoot orders its creation against asynchronous
 * completion so a waiter cannot miss the signal.
 */
using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public sealed class AsyncResult<T> : IAsyncResult
    {

        #region Fields  ----------------------------------------------------------

        /// <summary>
        /// Guards handle creation together with the asynchronous setting of IsCompleted, so a
        /// handle made during completion starts in the matching state.
        /// </summary>
        private readonly object _SyncRoot = new();
        private readonly AsyncCallback? _Callback;
        private bool _IsEnded;
        private ManualResetEvent? _AsyncWaitHandle;

        #endregion

        #region IAsyncResult Members  --------------------------------------------

        public bool IsCompleted { get; private set; }

        public bool CompletedSynchronously { get; private set; }

        public object? AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (_AsyncWaitHandle == null)
                {
                    lock (_SyncRoot)
                    {
                        // The handle starts signaled if completion already happened, so a late
                        // waiter returns at once. The null test is repeated under the lock because
                        // another thread may have created the handle meanwhile.
                        _AsyncWaitHandle ??= new ManualResetEvent(IsCompleted);
                    }
                }

                return _AsyncWaitHandle;
            }
        }

        #endregion

        #region Members ----------------------------------------------------------

        public T? Result { get; private set; }

        public Exception? Exception { get; private set; }

        #endregion

        #region Constructor ------------------------------------------------------

        public AsyncResult(AsyncCallback? fnCallback, object? objAsyncState)
        {
            _Callback = fnCallback;
            AsyncState = objAsyncState;
        }

        #endregion

        #region Completion Logic -------------------------------------------------

        public void Complete(T? objResult, bool bCompletedSynchronously = false)
        {
            Complete(objResult, null, bCompletedSynchronously);
        }

        public void Complete(Exception? objException, bool bCompletedSynchronously = false)
        {
            Complete(default, objException, bCompletedSynchronously);
        }

        private void Complete(T? objResult, Exception? objException, bool bCompletedSynchronously)
        {
            if (IsCompleted)
            {
                throw new InvalidOperationException("Complete was already called");
            }

            Result = objResult;
            Exception = objException;
            CompletedSynchronously = bCompletedSynchronously;

            // Synchronous completion requires that no wait handle was ever requested, since this
            // branch sets IsCompleted without signaling any handle.
            if (bCompletedSynchronously)
            {
                if (_AsyncWaitHandle != null)
                {
                    throw new InvalidOperationException("No AsyncWaitHandle should be created for a synchronous AsyncResult");
                }

                IsCompleted = true;
            }
            else
            {
                // IsCompleted is set and the handle signaled under the getter's lock, so a handle
                // is either created signaled or set here and never stays unsignaled.
                lock (_SyncRoot)
                {
                    IsCompleted = true;
                    _AsyncWaitHandle?.Set();
                }
            }

            // The callback runs on the completing thread after the outcome is stored, so calling
            // End from inside it returns without blocking.
            _Callback?.Invoke(this);
        }

        #endregion

        #region Public Methods ---------------------------------------------------

        public static T? End(IAsyncResult? objResult)
        {
            if (objResult == null)
            {
                throw new ArgumentNullException(nameof(objResult));
            }

            // Any other IAsyncResult implementation makes this cast throw InvalidCastException.
            AsyncResult<T> asyncResult = (AsyncResult<T>)objResult;

            if (asyncResult._IsEnded)
            {
                throw new InvalidOperationException("End was already called");
            }

            // The result is marked ended before waiting, so a second End call throws even while
            // the first is still blocked.
            asyncResult._IsEnded = true;

            if (!asyncResult.IsCompleted)
            {
                _ = asyncResult.AsyncWaitHandle.WaitOne();
            }

            // The handle exists only if AsyncWaitHandle was read or End had to wait; it is
            // disposed once the wait is over.
            asyncResult._AsyncWaitHandle?.Dispose();

            if (asyncResult.Exception != null)
            {
                // The stored exception is raised on the thread that calls End, not on the one that
                // completed the operation.
                throw asyncResult.Exception;
            }

            return asyncResult.Result;
        }

        #endregion

    }
}

/*
 * Provides an awaitable countdown whose waiters complete once the count drops to zero. The count
 * is kept in _Count, and the signaled state is kept in a ManualResetEventAsync, which Signal sets
 * on reaching zero and Reset sets or resets depending on the new count. The EventAsync overloads
 * forward to that event, and _InitialCount holds the value that Reset() without an argument
 * returns to.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public class CountdownEventAsync
    {

        #region Fields -----------------------------------------------------------

        private readonly ManualResetEventAsync _ManualResetEvent;
        private int _InitialCount;
        private int _Count;

        #endregion

        #region Constructor ------------------------------------------------------

        public CountdownEventAsync(int iInitialCount)
        {
            if (iInitialCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(iInitialCount), "Initial count must not be less than 0");
            }

            _Count = _InitialCount = iInitialCount;

            // A zero initial count starts the event set, so waits complete at once.
            _ManualResetEvent = new ManualResetEventAsync(iInitialCount == 0);
        }

        #endregion

        #region Signal Logic -----------------------------------------------------

        public bool Signal()
        {
            return Signal(1);
        }

        public bool Signal(int iCount)
        {
            if (iCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(iCount), "Count must not be less than 1");
            }

            // A count that is already at zero is refused before any subtraction is made.
            if (_Count < 1)
            {
                throw new InvalidOperationException();
            }

            // Example: from a count of 3, Signal(2) leaves 1 and returns false, and a following
            // Signal(1) leaves 0, sets the event and returns true. Signal(2) from a count of 1
            // yields -1 and throws.
            int iRemaining = Interlocked.Add(ref _Count, -iCount);

            if (iRemaining > 0)
            {
                return false;
            }
            else if (iRemaining < 0)
            {
                throw new InvalidOperationException();
            }

            _ManualResetEvent.Set();

            return true;
        }

        //--------

        public void Reset()
        {
            Reset(_InitialCount);
        }

        public void Reset(int iCount)
        {
            if (iCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(iCount), "Count must not be less than 0");
            }

            // Reset also replaces the initial count, so a later Reset() returns to this value.
            _Count = _InitialCount = iCount;

            if (iCount == 0)
            {
                _ManualResetEvent.Set();
            }
            else
            {
                _ManualResetEvent.Reset();
            }
        }

        //--------

        public Task<bool> EventAsync()
        {
            return _ManualResetEvent.EventAsync();
        }

        public Task<bool> EventAsync(CancellationToken sCancellationToken)
        {
            return _ManualResetEvent.EventAsync(sCancellationToken);
        }

        #endregion

    }
}

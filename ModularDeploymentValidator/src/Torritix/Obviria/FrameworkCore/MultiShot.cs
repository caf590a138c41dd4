using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Restartable multipart timeout indicator.
    /// </summary>
    public class MultiPartTimeout
    {
        /// <summary>
        /// The remaining budget shrinks by the time elapsed between successive Next calls.
        /// </summary>
        TimeSpan _Timeout;
        DateTime _LastTimestamp;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeoutMilliseconds">Initial timeout in milliseconds</param>
        public MultiPartTimeout(int timeoutMilliseconds) : this(TimeSpan.FromMilliseconds(timeoutMilliseconds))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeout">Initial timeout,
        /// use <see cref="TimeSpan.MaxValue"/> to disable</param>
        public MultiPartTimeout(TimeSpan timeout)
        {
            _Timeout = timeout;
        }

        /// <summary>
        /// Current value.
        /// </summary>
        /// <returns>Current portion of timeout value</returns>
        public TimeSpan Next()
        {
            // TimeSpan.MaxValue disables the timeout: it is returned unchanged and the clock is
            // never read.
            if (_Timeout != TimeSpan.MaxValue)
            {
                DateTime now = DateTime.UtcNow;
                // Elapsed time is counted from the first Next call, not from construction. For
                // 1000 ms, the first call returns 1000 ms and a call 300 ms later returns 700 ms.
                TimeSpan spanLast = _LastTimestamp > DateTime.MinValue
                    ? now - _LastTimestamp
                    : TimeSpan.Zero;

                _LastTimestamp = now;

                _Timeout -= spanLast;

                // Once the budget is used up it is reported as zero, never negative.
                return (_Timeout > TimeSpan.Zero)
                    ? _Timeout
                    : TimeSpan.Zero;
            }

            return TimeSpan.MaxValue;
        }
    }

    /// <summary>
    /// Multi-try shot executer.
    /// </summary>
    public class MultiTry
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initialDelay">Initial delay.
        /// Double the delay on each retry.</param>
        /// <param name="tryCount">Number of tries</param>
        public MultiTry(TimeSpan initialDelay, int tryCount)
        {
            InitialDelay = initialDelay;
            TryCount = tryCount;
        }

        /// <summary>
        /// Initial retry delay.
        /// </summary>
        public TimeSpan InitialDelay { get; }

        /// <summary>
        /// Retry count.
        /// </summary>
        public int TryCount { get; }

        /// <summary>
        /// Execute function and return value.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="func">Function</param>
        /// <returns>Value returned from <paramref name="func"/> call</returns>
        public T Execute<T>(Func<T> func)
        {
            T varValue = default;

            // The closure stores the result of the successful attempt; earlier failed attempts
            // leave the value untouched.
            Execute(() => varValue = func());

            return varValue;
        }

        /// <summary>
        /// Execute action.
        /// </summary>
        /// <param name="action">Action</param>
        public void Execute(Action action)
        {
            TimeSpan spanDelay = InitialDelay;
            int iThrottleCount = 0;

            while (true)
            {
                try
                {
                    action();
                    break;
                }
                catch
                {
                    // TryCount counts every attempt, including the first, and any exception type
                    // triggers a retry. With TryCount 3 there are three attempts and two waits;
                    // with TryCount 1 or less the first exception is rethrown. The wait blocks the
                    // calling thread.
                    if (++iThrottleCount < TryCount)
                        Task.Delay(spanDelay).Wait();
                    else
                        throw;
                }

                // Reached only after a failed attempt, since success breaks out first. For an
                // initial delay of 100 ms, the waits are 100, 200, 400 ms and so on.
                spanDelay = TimeSpan.FromMilliseconds(spanDelay.TotalMilliseconds * 2.0d);
            }
        }

        /// <summary>
        /// Execute function and return value.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="func">Function</param>
        /// <returns>Value returned from <paramref name="func"/> call</returns>
        public async Task<T> ExecuteAsync<T>(Func<Task<T>> func)
        {
            T varValue = default;

            await ExecuteAsync(async () => varValue = await func().ConfigureAwait(false)).ConfigureAwait(false);

            return varValue;
        }

        /// <summary>
        /// Execute action.
        /// </summary>
        /// <param name="action">Action</param>
        public async Task ExecuteAsync(Func<Task> action)
        {
            TimeSpan spanDelay = InitialDelay;
            int iThrottleCount = 0;

            while (true)
            {
                try
                {
                    await action().ConfigureAwait(false);
                    break;
                }
                catch
                {
                    // Same attempt counting as Execute, but the wait is awaited instead of
                    // blocking.
                    if (++iThrottleCount < TryCount)
                        await Task.Delay(spanDelay).ConfigureAwait(false);
                    else
                        throw;
                }

                spanDelay = TimeSpan.FromMilliseconds(spanDelay.TotalMilliseconds * 2.0d);
            }
        }
    }
}

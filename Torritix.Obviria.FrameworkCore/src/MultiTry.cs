using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents a class that allows to try to execute action with specified number of retries.
    /// </summary>
    public class MultiTry
    {
        /// <summary>
        /// Gets initial delay times.
        /// </summary>
        public TimeSpan InitialDelay { get; }

        /// <summary>
        /// Gets count of tries.
        /// </summary>
        public int TryCount { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTry"/> class.
        /// </summary>
        /// <param name="initialDelay">Initial delay time between execution.</param>
        /// <param name="tryCount">Count of tries to execute action.</param>
        public MultiTry(TimeSpan initialDelay, int tryCount)
        {
            InitialDelay = initialDelay;
            TryCount = tryCount;
        }

        /// <summary>
        /// try to execute specified action with multi try. 
        /// </summary>
        /// <typeparam name="T">Result type of action.</typeparam>
        /// <param name="func">Action to execute.</param>
        /// <returns>Result of executed action.</returns>
        public T Execute<T>(Func<T> func)
        {
            var objResult = default(T);
            // The result comes from the attempt that succeeded.
            Execute(() => { objResult = func(); });
            return objResult;
        }

        /// <summary>
        /// Try to execute specified action with multi try. 
        /// </summary>
        /// <param name="action">Action to execute.</param>
        public void Execute(Action action)
        {
            // TryCount counts attempts, not retries. At least one attempt is always made, even
            // when TryCount is zero or negative.
            var currDelay = InitialDelay;
            int iCount = 0;
            while (true)
            {
                // Any exception counts as a failed attempt.
                try
                {
                    action();
                    break;
                }
                catch
                {
                    // After the last allowed attempt the exception is rethrown with its stack
                    // trace, and earlier failures are lost. With TryCount 3 and 100 ms: attempt,
                    // wait 100 ms, attempt, wait 200 ms, attempt, rethrow.
                    if (++iCount < TryCount)
                    {
                        // Blocks the calling thread for the delay.
                        Task.Delay(currDelay).Wait();
                    }
                    else
                    {
                        throw;
                    }
                }

                // Doubled only after a failure, because success leaves the loop before this line.
                currDelay = TimeSpan.FromMilliseconds(currDelay.TotalMilliseconds * 2);
            }
        }

        /// <summary>
        /// Try to asynchronously execute async action with multi try. 
        /// </summary>
        /// <typeparam name="T">Result type of action.</typeparam>
        /// <param name="func">Action to execute.</param>
        /// <returns>Task representing result of executed action.</returns>
        public async Task<T> ExecuteAsync<T>(Func<Task<T>> func)
        {
            var objResult = default(T);
            await ExecuteAsync(async () => { objResult = await func().ConfigureAwait(false); }).ConfigureAwait(false);
            return objResult;
        }

        /// <summary>
        /// Try to asynchronously execute async action with multi try. 
        /// </summary>
        /// <param name="action">Action to execute.</param>
        /// <returns>Task that can be awaited.</returns>
        public async Task ExecuteAsync(Func<Task> action)
        {
            var currentDelay = InitialDelay;
            int iI = 0;
            while (true)
            {
                try
                {
                    await action().ConfigureAwait(false);
                    break;
                }
                catch
                {
                    if (++iI < TryCount)
                    {
                        // Unlike Execute, this wait does not block a thread.
                        await Task.Delay(currentDelay).ConfigureAwait(false);
                    }
                    else
                    {
                        throw;
                    }
                }

                currentDelay = TimeSpan.FromMilliseconds(currentDelay.TotalMilliseconds * 2);
            }
        }
    }
}

using System.Threading;
using System;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Provides methods on ThreadPool that enable awaiting.
    /// </summary>
    public static class ThreadPoolEx
    {
        /// <summary>
        /// Awaiting the result always moves the rest of the method onto a thread-pool work item,
        /// queued behind work already scheduled.
        /// </summary>
        public static YieldThreadPoolAwaitable Yield()
        {
            return default;
        }
    }

    /// <summary>
    /// Represents an operation that will yield execution, continuing on the thread pool and causing the remainder of the async method to execute after other scheduled work items on the thread pool.
    /// </summary>
    public struct YieldThreadPoolAwaitable
    {
        /// <summary>
        /// Gets the awaiter for this awaitable object.
        /// </summary>
        public YieldThreadPoolAwaiter GetAwaiter() => default;
    }

    /// <summary>
    /// Provides an awaiter for switching into a context scheduled for the thread pool.
    /// </summary>
    public struct YieldThreadPoolAwaiter : INotifyCompletion
    {
        public void OnCompleted(Action continuation)
        {
            if (continuation is null)
                throw new ArgumentNullException(nameof(continuation));

            // The continuation is passed as state to a static callback so no closure is allocated
            // per await.
            ThreadPool.QueueUserWorkItem(RunAction, continuation);
        }

        public void GetResult() { }

        private static void RunAction(object state)
        {
            ((Action)state).Invoke();
        }

        /// <summary>
        /// Always false so the awaiting method never continues inline and OnCompleted is always
        /// called.
        /// </summary>
        public bool IsCompleted => false;
    }
}

/*
 * Supplies an awaitable that always moves the rest of an async method onto a thread pool thread.
 * Awaiting ThreadPoolEx.Yield() produces an awaiter that never reports completion, so the
 * continuation always goes to OnCompleted, which queues it as a pool work item.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    //--------------------------------------------------------------------

    public static class ThreadPoolEx
    {
        //-------------------------------------------------------------------------

        public static YieldThreadPoolAwaitable Yield()
        {
            return new YieldThreadPoolAwaitable();
        }

        //-------------------------------------------------------------------------
    }

    //------------------------------------------------------------------------

    public struct YieldThreadPoolAwaitable
    {
        //-------------------------------------------------------------------------
        
        public YieldThreadPoolAwaiter GetAwaiter()
        {
            return new YieldThreadPoolAwaiter();
        }
        
        //-------------------------------------------------------------------------
    }
    
    //-------------------------------------------------------------------------
    
    public struct YieldThreadPoolAwaiter :INotifyCompletion
    {
        //-------------------------------------------------------------------------
        
        public bool IsCompleted => false;

        /// <summary>
        /// The awaiter does nothing to resume on the awaiting synchronization context; the
        /// continuation simply runs as a pool work item.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (continuation == null)
            {
                throw new ArgumentNullException(nameof(continuation));
            }

            ThreadPool.QueueUserWorkItem(RunAction, continuation);
        }

        /// <summary>
        /// Nothing is produced and nothing can fail here; resuming on the pool is the whole effect.
        /// </summary>
        public void GetResult() { }
        
        //-------------------------------------------------------------------------

        private static void RunAction(object state)
        {
            ((Action)state).Invoke();
        }
        
        //-------------------------------------------------------------------------
    }
}

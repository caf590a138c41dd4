/*
 * Blocks the calling thread until a debugger attaches, checking every 250 ms, either with no limit
 * or until a timeout passes.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public static class DebuggerEx
    {
        public static void WaitUntilAttached()
        {
            // The event is never set, so WaitOne only serves as a 250 ms pause between checks.
            using (var m_objWaitHandle = new ManualResetEvent(false))
                while (!Debugger.IsAttached)
                    m_objWaitHandle.WaitOne(250);
        }

        public static void WaitUntilAttached(Int32 timeout)
        {
            WaitUntilAttached(TimeSpan.FromMilliseconds(timeout));
        }

        public static void WaitUntilAttached(TimeSpan timeout)
        {
            using (var m_objWaitHandle = new ManualResetEvent(false))
            {
                var aTime = DateTime.UtcNow + timeout;
                // The deadline is checked before each 250 ms wait, so the call can return up to
                // about 250 ms late; a zero or negative timeout returns at once.
                while (!Debugger.IsAttached && DateTime.UtcNow < aTime)
                    m_objWaitHandle.WaitOne(250);
            }
        }
    }
}

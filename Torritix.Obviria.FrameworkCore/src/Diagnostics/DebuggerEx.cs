/*
 * Blocks the calling thread until a debugger attaches, checking every 250 ms, either with no limit
 * or until a timeout passes; the event is never signalled and only serves as the wait between
 * checks.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public static class DebuggerEx
    {
	    public static void WaitUntilAttached()
	    {
		    using (ManualResetEvent evt = new ManualResetEvent(false))
		    {
			    while (!Debugger.IsAttached)
			    {
				    evt.WaitOne(250);
			    }
		    }
	    }

	    public static void WaitUntilAttached(int timeout)
	    {
		    // The int overload takes milliseconds.
		    WaitUntilAttached(TimeSpan.FromMilliseconds(timeout));
	    }

	    public static void WaitUntilAttached(TimeSpan timeout)
	    {
		    using (ManualResetEvent evt = new ManualResetEvent(false))
		    {
			    // The deadline is fixed once in UTC; a zero or negative timeout skips the loop and
			    // returns at once.
			    DateTime utimeout = DateTime.UtcNow + timeout;

			    while (!Debugger.IsAttached && DateTime.UtcNow < utimeout)
			    {
				    evt.WaitOne(250);
			    }
		    }
	    }
    }
}

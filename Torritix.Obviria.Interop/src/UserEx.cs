using System.Collections.Generic;
using System.Diagnostics;

namespace Torritix.Obviria.Interop;
public static class UserEx {
    /// <summary>
    /// Returns the top-level windows owned by this process. EnumWindows calls back synchronously,
    /// so the list is complete on return.
    /// </summary>
    public static IEnumerable<nint> FindTopWindows() {
        var processID = 0u;
        var windows = new List<nint>();
        var nProcessID = Process.GetCurrentProcess().Id;

        User.EnumWindows(delegate (nint wnd, nint param) {
            User.GetWindowThreadProcessId(wnd, out processID);
            if (processID == nProcessID)
                windows.Add(wnd);
            // Returning true keeps the enumeration going over every top-level window.
            return true;
        }, nint.Zero);
        return windows;
    }
}

using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop;

public static class WinInet {
    /// <summary>
    /// Description receives bit flags for the connection kind. The reserved value must be zero.
    /// </summary>
    [DllImport("wininet.dll")]
    public extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop;

public static class AdvAPIEx {
    private const uint TOKEN_DUPLICATE = 0x0002;
    private const uint TOKEN_QUERY = 0x0008;

    /// <summary>
    /// Opens the primary token of a process for query and duplication. The caller closes the returned handle.
    /// </summary>
    public static IntPtr GetProcessPrimaryToken(IntPtr processHandle) {
        if (!AdvAPI.OpenProcessToken(processHandle, TOKEN_QUERY | TOKEN_DUPLICATE, out var token))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        return token;
    }
}

using System;
using System.Runtime.InteropServices;

using sb = System.Text.StringBuilder;
using ss = System.String;
using b = System.Boolean;
using guid = System.Guid;
using h = System.IntPtr;
using dw = System.UInt32;
using w = System.UInt16;
using i = System.Int32;
using lp = System.IntPtr;
using wp = System.IntPtr;
using lr = System.IntPtr;

namespace Torritix.Obviria.Interop;

public static class User {
	/// <summary>
	/// The delegate passed to native code must stay reachable until the call returns, or the
	/// garbage collector may reclaim it.
	/// </summary>
	public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

	/// <summary>
	/// Returns zero on failure. A nonzero handle must later be passed to
	/// UnregisterPowerSettingNotification.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	public static extern nint RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	public static extern bool UnregisterPowerSettingNotification(IntPtr handle);

	[DllImport("user32.dll", SetLastError = true)]
	public static extern h SetParent(h hWndChild, h hWndNewParent);

    [DllImport("user32.dll", SetLastError = true)]
	public static extern dw GetWindowThreadProcessId(h hWnd, out dw lpdwProcessId);

    /// <summary>
    /// Enumeration stops early when the callback returns false.
    /// </summary>
    [DllImport("user32.dll")]
	public static extern bool EnumWindows(EnumWindowsProc enumProc, h lParam);
}

using System;
using System.Runtime.InteropServices;

using static Torritix.Obviria.Interop.Global;

namespace Torritix.Obviria.Interop;

/// <summary>
/// These calls return NTSTATUS rather than setting the last Win32 error. Negative values are
/// errors.
/// </summary>
public static class Ntdll {
    [DllImport("ntdll.dll")]
    public static extern NTSTATUS NtQueryObject(IntPtr objectHandle, OBJECT_INFORMATION_CLASS informationClass, IntPtr informationPtr, uint informationLength, ref uint returnLength);
    /// <summary>
    /// A buffer that is too small makes this fail and report the needed size in ReturnLength, so
    /// callers grow the buffer and retry.
    /// </summary>
    [DllImport("ntdll.dll")]
    public static extern NTSTATUS NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS SystemInformationClass, IntPtr SystemInformation, uint SystemInformationLength, ref uint ReturnLength);
    [DllImport("ntdll.dll")]
    public static extern NTSTATUS NtDuplicateObject(IntPtr SourceProcessHandle, IntPtr SourceHandle, IntPtr TargetProcessHandle, ref IntPtr TargetHandle, ACCESS_MASK DesiredAccess, uint HandleAttributes, uint Options);
}

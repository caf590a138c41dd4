using System;
using System.Runtime.InteropServices;

using sb = System.Text.StringBuilder;
using ss = System.String;
using b = System.Boolean;
using h = System.IntPtr;
using dw = System.UInt32;
using w = System.UInt16;
using i = System.Int32;
using sdw = System.Int32;
using void_ptr = System.IntPtr;

namespace Torritix.Obviria.Interop;

/// <summary>
/// Token, logon, service control and privilege functions from advapi32. Token and service handles
/// returned here must be released with Kernel.CloseHandle.
/// </summary>
public static class AdvAPI {
    [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool OpenProcessToken(
           IntPtr hProcess, dw dwDesiredAccess, out IntPtr hToken);

    /// <summary>
    /// The impersonation level is marshalled as a 4-byte integer, matching the native enum size.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool DuplicateToken(
       IntPtr hToken,
       [MarshalAs(UnmanagedType.I4)] Global.SECURITY_IMPERSONATION_LEVEL impersonationLevel,
       out IntPtr hNewToken);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool LogonUser(
			 ss lpszUserName,
			 ss lpszDomain,
			 ss lpszPassword,
			 dw dwLogonType,
			 dw dwLogonProvider,
			 out IntPtr phToken);

    /// <summary>
    /// The token type decides the result: a primary token can start a process, while an
    /// impersonation token can only be assigned to a thread.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool DuplicateTokenEx(
	   IntPtr hExistingToken, dw dwDesiredAccess, ref Global.SECURITY_ATTRIBUTES lpTokenAttributes,
	   [MarshalAs(UnmanagedType.I4)] Global.SECURITY_IMPERSONATION_LEVEL ImpersonationLevel, Global.TOKEN_TYPE TokenType,
	   out IntPtr phNewToken);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool CreateProcessAsUser(
			 IntPtr hToken, ss lpApplicationName, ss lpCommandLine, 
			 ref Global.SECURITY_ATTRIBUTES lpProcessAttributes,
			 ref Global.SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle,
			 int dwCreationFlags, IntPtr lpEnvironment, ss lpCurrentDirectory,
			 ref Global.STARTUPINFO lpStartupInfo, out Global.PROCESS_INFORMATION lpProcessInformation);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool OpenSCManager(ss lpMachineName, ss lpDatabaseName, dw dwDesiredAccess);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool OpenService(IntPtr hSCManager, ss lpServiceName, dw dwDesiredAccess);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool QueryServiceConfig(IntPtr hService, out Global.QUERY_SERVICE_CONFIG lpServiceConfig,
		 dw cbBufSize, out dw pcbBytesNeeded);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool QueryServiceConfig2(IntPtr hService, dw dwInfoLevel,
		 h lpBuffer, dw cbBufSize, out dw pcbBytesNeeded);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool QueryServiceStatus(IntPtr hService, out Global.SERVICE_STATUS lpServiceStatus);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetServiceStatus(IntPtr hServiceStatus, ref Global.SERVICE_STATUS lpServiceStatus);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool ChangeServiceConfig2(IntPtr hService, dw dwInfoLevel, h lpInfo);

    /// <summary>
    /// A null system name looks the privilege up on the local machine.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool LookupPrivilegeValue(ss lpSystemName, ss lpName, ref Global.LUID lpLuid);

    /// <summary>
    /// BufferLength is the byte size of PreviousState. The previous state is only written when that
    /// buffer is large enough.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref Global.TOKEN_PRIVILEGES NewState, int BufferLength, ref Global.TOKEN_PRIVILEGES PreviousState, IntPtr ReturnLength);
}

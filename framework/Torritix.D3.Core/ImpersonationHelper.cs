using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using Torritix.Client.Framework.Common;

namespace Torritix.D3.Core.Helpers
{
    public static class ImpersonationHelper
    {
        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(uint sessionId, out SafeAccessTokenHandle token);

        /// <summary>Runs <paramref name="action"/> as the console session's user; false when there is no such user to impersonate.</summary>
        public static bool RunImpersonated(Action action, string what, ILog log)
        {
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var token))
                    return false;
                using (token)
                    WindowsIdentity.RunImpersonated(token, action);
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is PlatformNotSupportedException)
            {
                log?.Debug($"ImpersonationHelper - {what} - not impersonated: {ex.Message}");
                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public int cb; public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2; public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_INFORMATION { public IntPtr hProcess, hThread; public int dwProcessId, dwThreadId; }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessAsUser(SafeAccessTokenHandle token, string application, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>Starts <paramref name="appPath"/> in the console user's session on the default desktop; waits for it when asked.</summary>
        public static bool LaunchAppOnActiveDesktop(string appPath, string args, string workingDirectory, bool waitForExit, ILog log)
        {
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var token))
                    return false;
                using (token)
                {
                    var startup = new STARTUPINFO { cb = Marshal.SizeOf<STARTUPINFO>(), lpDesktop = @"winsta0\default" };
                    if (!CreateProcessAsUser(token, appPath, $"\"{appPath}\" {args}", IntPtr.Zero, IntPtr.Zero, false, 0x00000400 /* CREATE_UNICODE_ENVIRONMENT */,
                        IntPtr.Zero, workingDirectory, ref startup, out var process))
                        return false;
                    if (waitForExit)
                        Process.GetProcessById(process.dwProcessId).WaitForExit();
                    CloseHandle(process.hThread);
                    CloseHandle(process.hProcess);
                    return true;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is PlatformNotSupportedException)
            {
                log?.Debug($"ImpersonationHelper - LaunchAppOnActiveDesktop - {appPath} not launched: {ex.Message}");
                return false;
            }
        }
    }

    public interface ILaunchProcessAsUserHelper
    {
        bool LaunchProcessAsCurrentUser(string processPath, ILog log);
    }

    /// <summary>Opens a file, url or program as the signed-in user.</summary>
    public class LaunchProcessAsUserHelper : ILaunchProcessAsUserHelper
    {
        public bool LaunchProcessAsCurrentUser(string processPath, ILog log) =>
            ImpersonationHelper.LaunchAppOnActiveDesktop(Environment.SystemDirectory + @"\cmd.exe", $"/c start \"\" \"{processPath}\"", null, false, log);
    }
}

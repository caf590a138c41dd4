using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Windows sessions and user tokens: the active console session, a user's process in a session, and the
    /// SID of a process's token.
    /// </summary>
    public class Platform
    {
        private const uint ProcessQueryLimitedInformation = 0x1000;
        private const uint TokenQuery = 0x0008;

        public static Platform Instance { get; } = new Platform();

        public uint GetActiveUserSessionId() => WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Whether this process runs elevated (an administrator's token on Windows, root elsewhere).
        /// </summary>
        public bool IsRunningPrivileged() => Environment.IsPrivilegedProcess;

        /// <summary>
        /// The id of the process <paramref name="processName"/> (e.g. explorer.exe) running in the session.
        /// </summary>
        public int GetUserProcessIDForSessionId(uint sessionId, string processName)
        {
            Process process = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(processName))
                                     .FirstOrDefault(p => p.SessionId == sessionId);
            return process?.Id ?? throw new InvalidOperationException($"{processName} not running in session {sessionId}");
        }

        /// <summary>
        /// The SID of the user logged on to the session: the owner of its shell.
        /// </summary>
        public string GetSidFromSessionId(uint sessionId) => GetTokenSIDForProcess(GetUserProcessIDForSessionId(sessionId, "explorer.exe"));

        public string GetTokenSIDForProcess(int processId)
        {
            IntPtr process = OpenProcess(ProcessQueryLimitedInformation, false, (uint)processId);
            if (process == IntPtr.Zero)
            {
                throw new InvalidOperationException($"OpenProcess {processId} failed: {Marshal.GetLastWin32Error()}");
            }

            try
            {
                if (!OpenProcessToken(process, TokenQuery, out IntPtr token))
                {
                    throw new InvalidOperationException($"OpenProcessToken {processId} failed: {Marshal.GetLastWin32Error()}");
                }

                using WindowsIdentity identity = new WindowsIdentity(token);
                CloseHandle(token);
                return identity.User?.Value;
            }
            finally
            {
                CloseHandle(process);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>
    /// The user of a session: the SID of the session's shell (explorer.exe).
    /// </summary>
    public static class LogonUtil
    {
        public static string GetSidForSessionId(uint sessionId)
            => Platform.Instance.GetTokenSIDForProcess(Platform.Instance.GetUserProcessIDForSessionId(sessionId, "explorer.exe"));
    }

    /// <summary>
    /// A file system; the plugins that take one get it injected.
    /// </summary>
    public interface IFilesystem
    {
        bool DirectoryExists(string path);

        void DirectoryCreate(string path);

        bool FileExists(string path);

        void FileDelete(string path);

        System.IO.Stream FileStreamCreate(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share);
    }
}

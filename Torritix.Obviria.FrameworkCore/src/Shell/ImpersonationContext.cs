using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// The user of a session (the active console session by default): Impersonate makes the calling thread act as
    /// that user until the returned scope is disposed.
    /// </summary>
    public sealed class ImpersonationContext
    {
        private readonly uint _SessionId;

        private ImpersonationContext(uint sessionId)
        {
            _SessionId = sessionId;
        }

        /// <summary>
        /// The context of the session <paramref name="sessionId"/> names; empty means the active console session.
        /// </summary>
        public static ImpersonationContext FromCurrentSession(string sessionId)
            => new ImpersonationContext(string.IsNullOrEmpty(sessionId) ? WTSGetActiveConsoleSessionId() : uint.Parse(sessionId));

        public IDisposable Impersonate()
        {
            if (!WTSQueryUserToken(_SessionId, out IntPtr token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                if (!ImpersonateLoggedOnUser(token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                CloseHandle(token);
            }

            return new Scope();
        }

        private sealed class Scope : IDisposable
        {
            public void Dispose() => RevertToSelf();
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}

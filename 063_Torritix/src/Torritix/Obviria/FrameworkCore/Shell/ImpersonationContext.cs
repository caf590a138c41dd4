using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// The token of the user logged on to the active console session, which a service thread impersonates
    /// while it reads that user's settings.
    /// </summary>
    public sealed class ImpersonationContext
    {
        private readonly IntPtr _Token;

        private ImpersonationContext(IntPtr token)
        {
            _Token = token;
        }

        public static ImpersonationContext FromCurrentSession(string userName)
        {
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out IntPtr token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new ImpersonationContext(token);
        }

        /// <summary>
        /// Impersonates the session's user on this thread until the result is disposed.
        /// </summary>
        public IDisposable Impersonate()
        {
            if (!ImpersonateLoggedOnUser(_Token))
            {
                int error = Marshal.GetLastWin32Error();
                CloseHandle(_Token);
                throw new Win32Exception(error);
            }

            return new Reverter(_Token);
        }

        private sealed class Reverter : IDisposable
        {
            private IntPtr _Token;

            public Reverter(IntPtr token)
            {
                _Token = token;
            }

            public void Dispose()
            {
                if (_Token != IntPtr.Zero)
                {
                    RevertToSelf();
                    CloseHandle(_Token);
                    _Token = IntPtr.Zero;
                }
            }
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

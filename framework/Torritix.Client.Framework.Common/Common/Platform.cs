using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The Windows sessions the agent serves (WTS API).
    /// </summary>
    public sealed class Platform
    {
        public static Platform Instance { get; } = new Platform();

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public uint GetActiveUserSessionId() => WTSGetActiveConsoleSessionId();

        /// <summary>
        /// The SID of the user logged on to the session, or null when none is.
        /// </summary>
        public string GetSidFromSessionId(uint sessionId)
        {
            if (!WTSQueryUserToken(sessionId, out IntPtr token))
            {
                return null;
            }

            try
            {
                using var identity = new WindowsIdentity(token);
                return identity.User?.Value;
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}

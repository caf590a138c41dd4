using System;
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
    }
}

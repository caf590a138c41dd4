using System;
using System.Runtime.InteropServices;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// The token information classes of advapi32's GetTokenInformation.
    /// </summary>
    public enum TOKEN_INFORMATION_CLASS
    {
        TokenUser = 1,
        TokenGroups,
        TokenPrivileges,
        TokenOwner,
        TokenPrimaryGroup,
        TokenDefaultDacl,
        TokenSource,
        TokenType,
        TokenImpersonationLevel,
        TokenStatistics,
        TokenRestrictedSids,
        TokenSessionId,
        TokenGroupsAndPrivileges,
        TokenSessionReference,
        TokenSandBoxInert,
        TokenAuditPolicy,
        TokenOrigin,
        TokenElevationType,
        TokenLinkedToken,
        TokenElevation,
    }

    /// <summary>
    /// Instance wrappers over the Windows token calls (advapi32/kernel32).
    /// </summary>
    public class NativeInteropWrapper
    {
        public bool OpenProcessTokenWrapper(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle) =>
            OpenProcessToken(processHandle, desiredAccess, out tokenHandle);

        public bool GetTokenInformationWrapper(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation,
            uint tokenInformationLength, out uint returnLength) =>
            GetTokenInformation(tokenHandle, tokenInformationClass, tokenInformation, tokenInformationLength, out returnLength);

        public bool CloseHandleWrapper(IntPtr handle) => CloseHandle(handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation,
            uint tokenInformationLength, out uint returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}

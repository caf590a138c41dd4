using System;
using System.Runtime.InteropServices;

namespace LorveVan
{
    public enum SystemEventType
    {
        SleepEvent,
        SleepResume = SleepEvent,
    }

    public enum SleepStatus
    {
        InPowerSavingMode,
        OutOfPowerSavingMode,
        Active = OutOfPowerSavingMode,
        Resume = OutOfPowerSavingMode,
    }

    public enum HibernateStatus
    {
        Suspend,
        Resume,
        Hibernating = Suspend,
        Active = Resume,
    }

    public enum LogonEventType
    {
        Logon,
        Logoff,
        SessionDisconnect,
        SessionReconnect,
        PostShell,
        Unlock,
        UserRegistered,
        LocalLogin,
        Startup,
    }

    public static class PowerManager
    {
        /// <summary>
        /// EFFECTIVE_POWER_MODE of powersetting.h, as PowerRegisterForEffectivePowerModeNotifications reports it.
        /// </summary>
        public enum EffectivePowerMode
        {
            BatterySaver,
            BetterBattery,
            Balanced,
            HighPerformance,
            MaxPerformance,
            GameMode,
            MixedReality,
        }
    }

    public interface IPathValidator
    {
        bool ValidateExistedFilePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true);

        bool ValidateExistedFilePath(string filePath, out string canonicalFilePath, bool checkDirectory = true);

        bool ValidatePath(string filePath, out string canonicalFilePath, bool checkDirectory = true);
    }

    /// <summary>
    /// The Windows calls LorveVan makes to run actions and processes as the logged-on user.
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint SE_PRIVILEGE_ENABLED = 0x00000002;

        internal enum TOKEN_INFORMATION_CLASS
        {
            TokenElevationType = 18,
            TokenLinkedToken = 19,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public LUID Luid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct TOKEN_LINKED_TOKEN
        {
            public IntPtr LinkedToken;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out LUID lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation, uint tokenInformationLength, out uint returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetExitCodeProcess(IntPtr process, out int exitCode);

        [StructLayout(LayoutKind.Sequential)]
        internal struct OsVersionInfo
        {
            public uint Size;
            public uint Major;
            public uint Minor;
            public uint Build;
            public uint PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;
        }

        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion")]
        private static extern int NtRtlGetVersion(ref OsVersionInfo versionInfo);

        internal static int RtlGetVersion(out OsVersionInfo versionInfo)
        {
            versionInfo = new OsVersionInfo { Size = (uint)Marshal.SizeOf<OsVersionInfo>() };
            return NtRtlGetVersion(ref versionInfo);
        }
    }

    internal static class WtsAPI
    {
        [DllImport("wtsapi32.dll", SetLastError = true)]
        internal static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
    }
}

// Stands in for the BIOS interface layer (BiosIntfAgent over the native SMI/WMI BIOS calls), which cannot be had here:
// every call answers that the BIOS interface is not supported on this machine.
namespace Torritix.Enterprise.Client.Framework.BiosIntf
{
    public enum BiosIntfStatus
    {
        Success = 0,
        Failure_Generic,
        Failure_UnSupportedCall,
        Failure_InvalidPayload,
        Failure_UnableRetrieveAdmPwd,
        Failure_SmiTransportFailure,
        Failure_BufferOverflow,
        Failure_ParsingError,
        Failure_PasswordNotSet,
        Failure_NullArgument,
        Failure_InvalidClass,
        Failure_InvalidSelect,
        Failure_InvalidPassword,
        // The names other versions of the interface give the same values.
        BIOSINTF_SUCCESS = Success,
        BIOS_STATUS_OK = Success,
        BIOS_STATUS_FAILED = Failure_Generic,
    }

    public enum BiosDataType
    {
        TOKEN_DATA,
        BATTERY_CONFIGURATION_DATA,
        PEAK_SHIFT_CONFIGURATION_DATA,
        Token = TOKEN_DATA,
        AdvanceBatteryConfig = BATTERY_CONFIGURATION_DATA
    }

    public enum PwdType
    {
        NONE,
        UEFI
    }

    public struct TokenData
    {
        public uint cbArg1;
        public uint cbArg2;
        public uint cbArg3;
        public uint cbArg4;
        public int cbRes1;
        public uint cbRes2;
        public uint cbRes3;
        public uint cbRes4;
    }

    /// <summary>
    /// Advanced battery configuration buffer (class 8, select 0x12): command, battery, charge mode and limits,
    /// version and the packed work hours of each day.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct AdvanceBatteryConfig
    {
        public byte m_nBatteryCommand;
        public byte m_nBatteryNumber;
        public byte m_nChargingMode;
        public byte m_nStartChrgLimit;
        public byte m_nStopChrgLimit;
        public uint Version;
        public uint SunWorkingHours;
        public uint MonWorkingHours;
        public uint TueWorkingHours;
        public uint WedWorkingHours;
        public uint ThuWorkingHours;
        public uint FriWorkingHours;
        public uint SatWorkingHours;
    }

    /// <summary>
    /// Peak shift configuration buffer: command, battery, enable flag, thresholds, version and the packed hours of each day.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct PeakShiftConfig
    {
        public byte m_nBatteryCommand;
        public byte m_nBatteryNumber;
        public byte m_bIsPSEnabled;
        public byte m_nPSThreshold;
        public byte m_nMaxPSThreshold;
        public byte m_nMinPSThreshold;
        public uint Version;
        public uint SunPeakShiftHours;
        public uint MonPeakShiftHours;
        public uint TuePeakShiftHours;
        public uint WedPeakShiftHours;
        public uint ThuPeakShiftHours;
        public uint FriPeakShiftHours;
        public uint SatPeakShiftHours;
    }

    public struct MarshalBiosData
    {
        public BiosDataType biosDataType;
        public TokenData tokenData;
        public AdvanceBatteryConfig advanceBatteryConfig;
        public PeakShiftConfig peakShiftConfig;
        /// <summary>The status the BIOS writes back with the data (0: success).</summary>
        public int Status;
    }

    public struct PrivacyDevices
    {
        public byte Camera;
        public byte Microphone;
        public byte PrivacyScreen;
        public byte SetPrivacyScreen;
    }

    public struct MarshalDeviceState
    {
        public PrivacyDevices DevicesSupported;
        public PrivacyDevices CurrentState;
    }

    public static class BiosIntfAgent
    {
        public static BiosIntfStatus GetDeviceState(ref MarshalDeviceState deviceState) => BiosIntfStatus.Failure_UnSupportedCall;

        public static BiosIntfStatus SetPrivacyScreen(bool enabled) => BiosIntfStatus.Failure_UnSupportedCall;

        public static BiosIntfStatus ExecuteDACI(ushort cbClass, ushort cbSelector, ref MarshalBiosData biosData, string password, PwdType passwordType)
            => BiosIntfStatus.Failure_UnSupportedCall;

        public static BiosIntfStatus GetAttribute(string attributeName, out string attributeValue)
        {
            attributeValue = null;
            return BiosIntfStatus.Failure_UnSupportedCall;
        }
    }
}

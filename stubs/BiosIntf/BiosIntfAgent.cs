// Stands in for the BIOS interface layer (BiosIntfAgent over the native SMI/WMI BIOS calls), which cannot be had here:
// every call answers that the BIOS interface is not supported on this machine.
namespace Torritix.Enterprise.Client.Framework.BiosIntf
{
    public enum BiosIntfStatus
    {
        Success = 0,
        Failure_Generic,
        Failure_UnSupportedCall
    }

    public enum BiosDataType
    {
        TOKEN_DATA
    }

    public enum PwdType
    {
        NONE
    }

    public struct TokenData
    {
        public uint cbArg1;
        public uint cbArg2;
        public int cbRes1;
        public int cbRes2;
        public int cbRes3;
    }

    public struct MarshalBiosData
    {
        public BiosDataType biosDataType;
        public TokenData tokenData;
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

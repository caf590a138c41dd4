// Stands in for the BIOS interface's battery performance-discharge calls (firmware, a device this machine lacks):
// each call answers that the BIOS interface does not support it.
namespace Torritix.Enterprise.Client.Framework.BiosIntf
{
    public static class BiosIntfWrapper
    {
        public static BiosIntfStatus GetPerformanceDischargeCapabilityStatus(ref uint capabilities) => BiosIntfStatus.Failure_UnSupportedCall;

        public static BiosIntfStatus SetPerformanceDischargeMode(uint enable) => BiosIntfStatus.Failure_UnSupportedCall;

        public static BiosIntfStatus EnableDKLEvents(bool enable) => BiosIntfStatus.Failure_UnSupportedCall;
    }
}

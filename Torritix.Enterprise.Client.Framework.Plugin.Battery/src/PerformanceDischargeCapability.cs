/*
 * Splits a status word into three flags: platform support, battery support and whether the mode is
 * enabled.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
    class PerformanceDischargeCapability
    {
        const int BIT_PLATFORM_SUPPORT_PDC = 0x00000001;
        const int BIT_BATTERY_SUPPORT_PDC = 0x00000002;
        const int BIT_EC_PDC_MODE = 0x00000004;

        public bool IsPlatformSupported { set; get; }
        public bool IsBatterySupported { set; get; }
        public bool IsEnabled { set; get; }
        /// <summary>
        /// Each flag tests one bit. For example, status 0x5 gives IsPlatformSupported true,
        /// IsBatterySupported false and IsEnabled true.
        /// </summary>
        public PerformanceDischargeCapability (uint status)
        {
            IsPlatformSupported = (status & BIT_PLATFORM_SUPPORT_PDC) == BIT_PLATFORM_SUPPORT_PDC;
            IsBatterySupported = (status & BIT_BATTERY_SUPPORT_PDC) == BIT_BATTERY_SUPPORT_PDC;
            IsEnabled = (status & BIT_EC_PDC_MODE) == BIT_EC_PDC_MODE;
        }
    }
}

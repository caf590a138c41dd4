/*
 * Battery charging state read from the BIOS; ChargeModeTable's parse step fills only the mode and
 * the current start and stop limits.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios
{
    public class BatteryProperties
    {
        public ChargingModes ChargingMode;
        public byte CurrentStartChargeLimit;
        public byte CurrentStopChargeLimit;
        public BatteryCapability ChargingCapability;
        public byte AllowStartRangeLimit;
        public byte AllowStopRangeLimit;
        public byte DeadBandGranularity;
        public byte BatteryLocation;
    }
}

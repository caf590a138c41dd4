using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace RalveZa.Plugin.SystemPowerConfiguration
{
    public sealed partial class SystemPowerConfiguration
    {
        /// <summary>
        /// One with no connection is unknown; one locked by its 3-year warranty is of the 3-year type; others are standard.
        /// </summary>
        private static BatteryType DetermineBatteryType(BatteryInfo battery)
        {
            if (battery.Health == BatteryHealthState.NoConnection && battery.Manufacturer == null)
            {
                return BatteryType.UnknownTypeBattery;
            }

            return battery.CurrentChargeMode == BatteryChargeMode.WarrantyLocked ? BatteryType.Warranty3yrTypeBattery : BatteryType.StandardTypeBattery;
        }
    }
}

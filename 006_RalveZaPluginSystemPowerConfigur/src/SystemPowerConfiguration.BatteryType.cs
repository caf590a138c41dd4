using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace RalveZa.Plugin.SystemPowerConfiguration
{
    public sealed partial class SystemPowerConfiguration
    {
        /// <summary>
        /// A battery whose firmware reports it unsupported is not the maker's; one with no connection is unknown.
        /// </summary>
        private static BatteryType DetermineBatteryType(BatteryInfo battery)
        {
            if (battery.Health == BatteryHealthState.NoConnection && battery.Manufacturer == null)
            {
                return BatteryType.Unknown;
            }

            return battery.IsTorritix ? BatteryType.Torritix : BatteryType.NonTorritix;
        }
    }
}

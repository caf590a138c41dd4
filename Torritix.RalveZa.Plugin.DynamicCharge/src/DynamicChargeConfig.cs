/*
 * Exposes one integer setting, read through the base Config class with 7 as the fallback value,
 * and settable only from inside this class.
 */
using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.DynamicCharge
{
    internal sealed class DynamicChargeConfig : Config<DynamicChargeConfig>
    {
        public static ConfigValue<int> PeriodicScanDayInterval
        {
            get { return Get(7, nameof(PeriodicScanDayInterval)); }
            private set { Set<int>(value, nameof(PeriodicScanDayInterval)); }
        }
    }
}

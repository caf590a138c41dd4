using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.BatteryExtender
{
    /// <summary>
    /// Battery Extender Config class Stores the OEM Configuration in Key-Value Pair
    /// </summary>
    public sealed class BatteryExtenderConfig : Config<BatteryExtenderConfig>
    {
        /// <summary>
        /// This config setting contains the interval at which battery extender periodically checks for power settings
        /// </summary>
        public static ConfigValue<int> PeriodicScanDayInterval { get { return Get(7); } private set { Set(value); } }
    }
}

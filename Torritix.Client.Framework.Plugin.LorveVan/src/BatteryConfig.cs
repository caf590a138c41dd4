/*
 * Keeps the periodic scan interval, in days, as a stored config value that defaults to 7.
 */
using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.LorveVan
{
	internal sealed class BatteryConfig : Config<BatteryConfig>
	{
		public static ConfigValue<int> PeriodicScanDayInterval
		{
			get => Get(7);
			private set => Set(value);
		}
	}
}

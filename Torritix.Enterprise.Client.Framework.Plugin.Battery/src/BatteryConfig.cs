/*
 * Defines plugin configuration, currently just the day interval that limits how often the
 * controller re-reads BMU data and switches test-mode files.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Battery
{
  internal sealed class BatteryConfig : Torritix.Obviria.Configuration.Config<BatteryConfig>
  {
    public static ConfigValue<int> PeriodicScanDayInterval
    {
      // 7 is passed as the default. The private setter keeps other code from changing it.
      get => Torritix.Obviria.Configuration.Config<BatteryConfig>.Get<int>(7, nameof (PeriodicScanDayInterval));
      private set => Torritix.Obviria.Configuration.Config<BatteryConfig>.Set<int>(value, nameof (PeriodicScanDayInterval));
    }
  }
}

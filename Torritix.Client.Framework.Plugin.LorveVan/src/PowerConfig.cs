/*
 * Keeps the power config interval as a stored config value, which defaults to 30 when unset.
 */
using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.LorveVan
{
    internal sealed class PowerConfig : Config<PowerConfig>
    {
        public static ConfigValue<int> PowerConfigInterval
        {
            get => Get(30);
            private set => Set(value);
        }
    }
}

/*
 * Exposes one persisted boolean switch through the Config base, with metadata offering "True" and
 * "False" as its choices; the setter stores the value unwrapped from the given item.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.SystemPowerConfiguration
{
    [ExcludeFromCodeCoverage]
    public sealed class PersistentSettings : Config<PersistentSettings>
    {
        public static ConfigItem<bool> SyncThermalModeAndWindowsPowerSlider
        {
            get => Get(true, new SettingsMetadata("Sync ThermalMode And Windows Power Slider", new[] { "True", "False" }));
            set => Set(value.GetValue());
        }
    }
}

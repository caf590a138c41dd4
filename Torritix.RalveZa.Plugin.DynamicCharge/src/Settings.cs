/*
 * Declares one bool setting, State, defaulting to true, with display metadata offering "True" and
 * "False", keyed by property name "State".
 */
namespace RalveZa.Plugin.DynamicCharge
{
    public sealed class Settings : Torritix.Obviria.Configuration.Config<Settings>
    {
        public static Torritix.Obviria.Configuration.ConfigItem<bool> State => Get(defaultValue: true, defaultMetadata: new Torritix.Enterprise.Client.Framework.Settings.SettingsMetadata("State of DynamicCharge", new string[] { "True", "False" }), propertyName: "State");
    }
}

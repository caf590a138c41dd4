using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.Collaboration
{
    internal sealed class Settings : Config<Settings>
    {
        public static ConfigItem<bool> State
        {
            get
            {
                // Collaboration state defaults to enabled.
                return Get(true,
                    new SettingsMetadata(
                        "State of Collaboration", new[]
                        { bool.TrueString, bool.FalseString }, false, true, false));
            }
        }

        public static ConfigItem<bool> Touchpad
        {
            get
            {
                return Get(true,
                    new SettingsMetadata(
                        "State of Collaboration Touchpad", new[]
                        { bool.TrueString, bool.FalseString }, false, true, false));
            }
        }
    }
}

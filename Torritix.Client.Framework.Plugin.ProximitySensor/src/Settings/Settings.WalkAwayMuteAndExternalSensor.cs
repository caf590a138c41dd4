using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    sealed partial class Settings : Config<Settings>
    {
        /// <summary>
        /// This objects stores state information regarding walk away mute options.
        /// If the value is 'true' then the walk away mute options are presented as active.
        /// If the value is 'false' then the walk away mute options are grayed out and do not
        /// appear to actively work.
        /// </summary>
        public static ConfigItem<bool> WalkAwayMute => Get(false, new SettingsMetadata("Enable / Disable WalkAwayMute", new string[] { "True", "False" }, isHidden: !WalkAwayMuteHandler.IsSupported), new ConfigValidator<ConfigValue<bool>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateWalkAwayMuteChange(value)), propertyName: "WalkAwayMute");
         /// <summary>
        /// This objects stores the external sensor connected state
        /// If the state is true then external sensor is connected
        /// else false, not connected
        /// </summary>
        public static ConfigItem<bool> ExternalSensorConnected
        {
            // This flag has no validator and is always hidden, so it is never offered as a user
            // choice even though "True" and "False" are listed. It defaults to false until a value
            // is stored. Since the getter calls Get on every access, code that reacts to a sensor
            // being plugged in or removed should read it again rather than keep a copy.
            get { return Get(false, new SettingsMetadata("The connection status of external sensor", new string[] { "True", "False" }, isHidden: true), propertyName: "ExternalSensorConnected"); }
        }
    }
}

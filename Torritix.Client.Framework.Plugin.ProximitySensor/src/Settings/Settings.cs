using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    [ExcludeFromCodeCoverage]
    sealed partial class Settings : Config<Settings>
    {
        /// <summary>
        /// This objects stores state information regarding the Presence Detection options.
        /// If the value is 'true' then the Presence Detection options are presented as active.
        /// If the value is 'false' then the Presence Detection options are grayed out and do not
        /// appear to actively work.
        /// </summary>
        public static ConfigItem<bool> State { get { return Get(true, new SettingsMetadata("Enable / Disable all Presence Detection features", new string[] { "True", "False" }, isHidden: true), new ConfigValidator<ConfigValue<bool>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateStateValue(value)), propertyName: "State"); }
        }

        /// <summary>
        /// The snooze time (in seconds) that can be configured to snooze Walk Away Lock.
        /// </summary>
        public static ConfigItem<int> SnoozeTimer { get { return Get(0, new SettingsMetadata("Configurable timer for snoozing Walk Away Lock", new string[] { "0", "30", "60", "90", "120" }), new ConfigValidator<ConfigValue<int>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateSnoozeValue(value)), propertyName: "SnoozeTimer"); }
        }

        /// <summary>
        /// The snooze time (in seconds) that can be configured to snooze Onlooker Detection.
        /// </summary>
        public static ConfigItem<int> ODSnoozeTimer { get { return Get(30, new SettingsMetadata("Configurable timer for snoozing Onlooker Detection", new string[] { "30", "60", "90", "120" }, isHidden: !(bool)PersistentSettings.IsADLPlatformWithVisionSensor), new ConfigValidator<ConfigValue<int>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateODChildSettingChange(value)), propertyName: "ODSnoozeTimer"); }
        }
        /// <summary>
        /// This objects stores the screen effect details
        /// If the effect is Dim Screen then the screen dims when an onlooker is detected
        /// If the effect is Corrupt Screen then the screen will be partially corrupted when an onlooker is detected
        /// If the effecr is No Effect, no effect will be applied
        /// </summary>
        public static ConfigItem<ODScreenEffect> ODScreenEffect => Get(Contract.ProximitySensor.ODScreenEffect.Dim_Screen, new SettingsMetadata("Applies specified screen effect to protect content", new string[] { Contract.ProximitySensor.ODScreenEffect.Dim_Screen.ToString(), Contract.ProximitySensor.ODScreenEffect.Corrupt_Screen.ToString(), Contract.ProximitySensor.ODScreenEffect.No_Effect.ToString() }, isHidden: !(bool)PersistentSettings.IsADLPlatformWithVisionSensor), new ConfigValidator<ConfigValue<ODScreenEffect>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateODChildSettingChange(value)), propertyName: "ODScreenEffect");

         /// <summary>
        /// This objects stores the notification state
        /// If the notification state is true a msg will pop up when an onlooker is detected
        /// else a msg won't pop up when an onlooker is detected 
        /// </summary>
        public static ConfigItem<bool> ODNotification { get { return Get(true, new SettingsMetadata("Displays a message on the screen when an onlooker is detected", new string[] { "True", "False" }, isHidden: !(bool)PersistentSettings.IsADLPlatformWithVisionSensor), new ConfigValidator<ConfigValue<bool>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateODChildSettingChange(value)), propertyName: "ODNotification"); }
        }
        /// <summary>
        /// This objects stores the prompt  state
        /// If the prompt state is on then user will be asked before applying screen effect
        /// else automatically screeneffect will be applied without asking the user
        /// </summary>
        public static ConfigItem<bool> ODPrompt { get { return Get(false, new SettingsMetadata("Asks user before applying the specified screen effect", new string[] { "True", "False" }, isHidden: !(bool)PersistentSettings.IsADLPlatformWithVisionSensor), new ConfigValidator<ConfigValue<bool>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateODChildSettingChange(value)), propertyName: "ODPrompt"); }
        }
        /// <summary>
        /// This objects stores LAD Telemetry Timer In Days
        /// It defines how frequently the event will be posted
        /// </summary>
        public static ConfigItem<int> LADTelemetryTimerInDays
        {
            // No validator or list of allowed values is passed here, so any integer is stored as
            // given, including zero or a negative number. The default of 1 day applies until a
            // value is stored. Because the getter calls Get on every access, readers should fetch
            // the value each time rather than cache it if they need to see later changes.
            get { return Get(1, new SettingsMetadata("This seeting is used to change the frequency of telemetry event for LAD", isHidden: true), propertyName: "LADTelemetryTimerInDays"); }
        }
        /// <summary>
        /// This objects stores LAD Telemetry Screen Dimmed State
        /// If true this will post the event when screen dims
        /// </summary>
        public static ConfigItem<bool> LADTelemetryScreenDimmedState
        {
            // Unlike the user-facing onlooker options, this item has no validator, so a change is
            // accepted without going through SettingsHandler. It is always hidden, whatever the
            // platform reports, and the allowed values list only "True" and "False". Its default
            // of true means the event is posted when the screen dims until this is set otherwise.
            get { return Get(true, new SettingsMetadata("This seeting is used to toggle telemetry event for LAD", new string[] { "True", "False" }, isHidden: true), propertyName: "LADTelemetryScreenDimmedState"); }
        }

        /// <summary>
        /// This objects stores OD notification frequent details
        /// when onlookers detected frequently
        /// </summary>
        public static ConfigItem<bool> ODNotificationFrequent { get { return Get(true, new SettingsMetadata("Notify me when frequent onlookers are detected and allow me to snooze if I'm collaborating in person", new string[] { "True", "False" }, isHidden: !(bool)PersistentSettings.IsADLPlatformWithVisionSensor), new ConfigValidator<ConfigValue<bool>>(typeof(Contract.Settings.SuccessChangeResult), value => SettingsHandler.ValidateODChildSettingChange(value)), propertyName: "ODNotificationFrequent"); }
        }
    }
}

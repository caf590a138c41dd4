using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    /// <summary>
    /// Holds the plugin's saved state as static settings, one per property. Most take their
    /// starting value from the AppSetting default, so a setting that was never written reads as
    /// that default (for example 0 for counters, NA or NotSet for enums, true for the first-launch
    /// and first-toast flags).
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// Indicates if the current launch is the first launch
        /// </summary>
        [AppSetting(Default = true)]
        public static ConfigValue<bool> IsFirstLaunch { get; set; }

        /// <summary>
        /// To log that the external monitor is connected
        /// </summary>
        [AppSetting(Default = 0)]
        public static ConfigValue<int> ExtMonitorConnectedCounter { get; set; }

        /// <summary>
        /// Indicates whether the onboarding has been completed.
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> OnboardingCompletionStatus { get; set; }

        /// <summary>
        /// Indicates current platform type: Vision/Intel Mercury /Intel Jupiter.
        /// </summary>
        [AppSetting(Default = Contract.ProximitySensor.PlatformType.NA)]
        public static ConfigValue<PlatformType> PlatformType { get; set; }

        /// <summary>
        /// Indicates current active service type : Intel/Daisy.
        /// </summary>
        [AppSetting(Default = Contract.ProximitySensor.ServiceType.NA)]
        public static ConfigValue<ServiceType> ServiceType { get; set; }

        /// <summary>
        /// Indicates current active sensor type as internal: Vision/LumenField/VisionField/IMX319/TrueAlwaysOn/FullVisionOnPipe.
        /// </summary>
        [AppSetting(Default = SensorType.NA)]
        public static ConfigValue<SensorType> InternalSensorType { get; set; }

        /// <summary>
        /// Indicates current active sensor type as external: Vision/LumenField/VisionField/IMX319/TrueAlwaysOn/FullVisionOnPipe.
        /// </summary>
        [AppSetting(Default = SensorType.NA)]
        public static ConfigValue<SensorType> ExternalSensorType { get; set; }

        /// <summary>
        /// Indicates current active sensor category: NBCP/Vision/NF.
        /// </summary>
        [AppSetting(Default = SensorCategory.NA)]
        public static ConfigValue<SensorCategory> SensoryCategory { get; set; }

        /// <summary>
        /// Provides onlooker event type 0 - Not Set, 1 - Toast, 2 - Intruder Alert: Also being used for Onlooker notification type
        /// </summary>
        [AppSetting(Default = Contract.ProximitySensor.OnLookerEventType.NotSet)]
        public static ConfigValue<OnLookerEventType> OnLookerEventType { get; set; }

        /// <summary>
        /// Provides Onlooker timeStamp value
        /// </summary>
        public static ConfigValue<DateTime> OnLookerEventTimeStamp
        {
            // Unlike the other settings, this one has no AppSetting default. When nothing has been
            // stored, the read falls back to DateTime.Now, so two reads of an unset value can
            // return different times, and the result never shows that no event has happened yet.
            // The local clock is used, not UTC, so comparing it with UTC times or across a time
            // zone change gives shifted results.
            get { return Get<DateTime>(DateTime.Now, "OnLookerEventTimeStamp"); }
            // The key string must match the one used in the getter exactly, or values written here
            // will not be found on the next read. Renaming the property does not rename the stored
            // key.
            set { Set<DateTime>(value, "OnLookerEventTimeStamp"); }
        }

        /// <summary>
        /// Provides Onlooker previous sessions intruder event flag
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> OnLookerIntruderAlreadyAvailable { get; set; }

        /// <summary>
        /// To load the WOA Event count from registry path
        /// </summary>
        [AppSetting(Default = 0)]
        public static ConfigValue<int> WOAEventCount { get; set; }
        /// <summary>
        /// To load the WAL Event count from registry path
        /// </summary>
        [AppSetting(Default = 0)]
        public static ConfigValue<int> WALEventCount { get; set; }

        /// <summary>
        /// To load the first Toast value from registry path
        /// </summary>
        [AppSetting(Default = true)]
        public static ConfigValue<bool> IsFirstToast { get; set; }

        /// <summary>
        /// To check whether the privacy enable flag is updated from Installer or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsPrivacyEnabledUpdated { get; set; }

        /// <summary>
        /// To check whether the application is upgraded to version 3
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsAppliationUpgradedToVersion3 { get; set; }

        /// <summary>
        /// To check whether the application is upgraded to 4.1
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsApplicationUpgradedToVersion4_1 { get; set; }

        /// <summary>
        /// To count successfull connections of external sensor
        /// </summary>
        [AppSetting(Default = 0)]
        public static ConfigValue<int> ExternalSensorConnectionCount { get; set; }

        /// <summary>
        /// To indicate optic disturbance notification snooze
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsODSnoozeActive { get; set; }

        /// <summary>
        /// Store the userselection when dialog gets popup.
        /// </summary>
        [AppSetting(Default = SettingsValueType.NotSet)]
        public static ConfigValue<SettingsValueType> OnLookerUserselection { get; set; }

        /// <summary>
        /// Store the userselection when dialog gets popup.
        /// </summary>
        [AppSetting(Default = SettingsValueType.NotSet)]
        public static ConfigValue<SettingsValueType> AdaptiveDimmingUserselection { get; set; }

        /// <summary>
        /// Store the userselection when dialog gets popup.
        /// </summary>
        [AppSetting(Default = SettingsValueType.NotSet)]
        public static ConfigValue<SettingsValueType> PrivacyEnabledUserselection { get; set; }

        /// <summary>
        /// To check in case of a device with visual capabilities, the Onlooker feature remains disabled even if the device has an external monitor connected
        /// </summary>
        [AppSetting(Default = null)]
        public static ConfigValue<bool> PreviousStateValue { get; set; }

        /// <summary>
        /// Indicates for current platform whether external sensor is active or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsExternalSensorActive { get; set; }

        /// <summary>
        /// Indicates for ADL platform whether the eiter FHD/QHD panel with Vision sensor or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsADLPlatformWithVisionSensor { get; set; }

        /// <summary>
        /// Indicates for ADL platform whether the platform alteast has one Vision sensor or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsPlatformWithVisionSensor { get; set; }

        /// <summary>
        /// Indicates whether the safe screen was enabled previously and turned off by the user
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsSafeScreenEnabledPreviously { get; set; }

        /// <summary>
        /// To check whether the Onlooker notification should be through plugin or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsODNotificationThroughPlugin { get; set; }

        /// <summary>
        /// To check whether privacy is enabled or not.
        /// </summary>
        [AppSetting(Default = SettingsValueType.NotSet)]
        public static ConfigValue<SettingsValueType> PrivacyEnabled { get; set; }

        /// <summary>
        /// To check whether external monitor is enabled or not.
        /// </summary>
        [AppSetting(Default = true)]
        public static ConfigValue<bool> EnableWithExternalMonitorValue { get; set; }

        /// <summary>
        /// Duration in milliseconds for which the screen was dimmed by LAD.
        /// </summary>
        [AppSetting(Default = 0)]
        public static ConfigValue<int> LADScreenDimmedMilliSeconds { get; set; }

        /// <summary>
        /// To check whether the screen is dimmed started status.
        /// </summary>
        [AppSetting(Default = null)]
        public static ConfigValue<DateTime> LADScreenDimmedStartedTimeStamp { get; set; }

        /// <summary>
        /// To check whether the screen is dimmed ended status.
        /// </summary>
        [AppSetting(Default = null)]
        public static ConfigValue<DateTime> LADScreenDimmedLastTimeStamp { get; set; }

        /// <summary>
        /// Provides a value to check that OnLooker should be activated or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsOnlookerEnabledByUser { get; set; }

        /// <summary>
        /// Provides a value to check that AdaptiveDimming should be activated or not
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> IsAdaptiveDimmingEnabledByUser { get; set; }


        /// <summary>
        /// To have cache value for the privacy enabled value for legacy settings to check privarcy with NBCP
        /// </summary>
        [AppSetting(Default = false)]
        public static ConfigValue<bool> PrivacyEnabledCache { get; set; }

        /// <summary>
        /// To have cache value for the NBCP settings if onlooker is active
        /// </summary>
        [AppSetting(Default = "<settings></settings>")]
        public static ConfigValue<string> OnlookerNBCPActiveSettings { get; set; }
        /// <summary>
        /// To have cache value for the NBCP settings if AdaptiveDimming is active
        /// </summary>
        [AppSetting(Default = "<settings></settings>")]
        public static ConfigValue<string> AdaptiveDimmingNBCPActiveSettings { get; set; }


        // Zoom
        [AppSetting(Default = 0)]
        public static ConfigValue<int> ZoomWAMEventCount { get; set; }

        // Teams
        [AppSetting(Default = 0)]
        public static ConfigValue<int> TeamsWAMEventCount { get; set; }

    }
}

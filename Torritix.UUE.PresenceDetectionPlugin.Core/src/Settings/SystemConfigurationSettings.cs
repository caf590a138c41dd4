/*
 * Holds the string names used to address presence detection settings: repository keys with the
 * IProximitySensor prefix, setting names with the PresenceDetection prefix, short feature and
 * action labels, and the registry location of the version value. The class holds only data and is
 * excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Settings
{
    [ExcludeFromCodeCoverage]
    public class SystemConfigurationSettings
    {
        /// <summary>
        /// Repository keys read and written by the settings classes; some are const and some are
        /// static fields, and the static ones cannot be used as switch case labels or attribute
        /// arguments.
        /// </summary>
        public const string WakeOnApproach = "IProximitySensor.WakeOnApproach";
        public const string EnableWithExternalMonitor = "IProximitySensor.EnableWithExternalMonitor";
        public static string WalkAwayLock = "IProximitySensor.WalkAwayLock";
        public const string CameraBasedDetection = "IProximitySensor.CameraBasedDetection";
        public const string LookAwayDetect = "IProximitySensor.LookAwayDetect";
        public static string WalkAwayLockTimer = "IProximitySensor.WalkAwayLockTimer";
        public static string SnoozeTimer = "IProximitySensor.SnoozeTimer";
        
        public static string EnableWithCameraBasedDetection   = "IProximitySensor.EnableWithCameraBasedDetection";
        public static string ProximitySensorState = "IProximitySensor.State";

        public static string IsEnabled = "IProximitySensor.IsEnabled";
        public const string PluginName = "PresenceDetection";
        public const string ResultSuccessMessage = "results of change request, success";
        /// <summary>
        /// Setting names use the PresenceDetection prefix and differ from the repository keys: the
        /// onlooker switch is IProximitySensor.OnlookerDetection in the repository but
        /// PresenceDetection.OnlookerDetection here, so one cannot stand in for the other.
        /// </summary>
        public const string LADSettingName = "PresenceDetection.LookAwayDetect";
        public const string ODSettingName = "PresenceDetection.OnlookerDetection";
        public const string ODSnoozeTimerSettingName = "PresenceDetection.ODSnoozeTimer";
        public const string ODScreenEffectSettingName = "PresenceDetection.ODScreenEffect";
        public const string ODPromptSettingName = "PresenceDetection.ODPrompt";
        public const string ODNotificationSettingName = "PresenceDetection.ODNotification";
        public const string ODNotificationFrequentSettingName = "PresenceDetection.ODNotificationFrequent";
        public const string PresenceDetectionKeepAliveSettingName = "PresenceDetection.KeepAlive";
        public const string EnableWithExternalMonitorSettingName = "PresenceDetection.EnabledWithExternalMonitor";
        public const string WoASettingName = "PresenceDetection.WakeOnApproach";
        public const string WALSettingName = "PresenceDetection.WalkAwayLock";
        public const string WALSnoozerTimerSettingName = "PresenceDetection.SnoozerTimer";
        public const string WALTimerSettingName = "PresenceDetection.WalkAwayLockTimer";
        /// <summary>
        /// Short labels naming the walk-away lock and onlooker features and the snooze actions.
        /// </summary>
        public const string WALName = "WAL";
        public const string ODName = "OD";
        public const string SnoozeAction = "Snooze";
        public const string StopSnoozeAction = "StopSnooze";
        /// <summary>
        /// Registry key path and value name that DPeMVersion reads through the registry helper.
        /// </summary>
        public const string KeyPath = "Software\\Torritix\\Torritix Peripheral Manager";
        public const string ValueName = "Version";
    }
}

/*
 * Reports which privacy features the device supports (camera, microphone, safe screen), shows an
 * on-screen toast for each privacy status notification it receives, and keeps toast enablement in
 * step with three persisted on/off settings. OnStart puts the plugin into a hard dependency
 * failure when PrivacyManager reports no supported feature; otherwise it subscribes to scheduler
 * expiry and enables background notifications for BIOS alert events. Notifications whose event
 * type names a PrivacyStatusAlertType go through ShowPrivacyStatusOSD to ShowOSD, and telemetry is
 * sent only for toasts the toast service accepted. The settings change handler is attached on
 * activation and detached on deactivation, and all capability answers come from PrivacyManager's
 * static flags.
 */
namespace RalveZa.Plugin.Privacy
{
    using System;
    using System.Collections.Generic;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.Logger;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.Enterprise.Client.Framework;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Torritix.Enterprise.Client.Framework.Contract.Notification;
    using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
    using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
    using Torritix.Enterprise.Client.Framework.Notification;
    using Torritix.Enterprise.Client.Framework.Scheduler;
    using Torritix.Enterprise.Client.Framework.Settings;
    using Torritix.Enterprise.Client.Framework.Contract.Privacy;
    using System.Threading.Tasks;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;
    using System.Linq;
    using Torritix.Enterprise.Client.Framework.Contract.Common;
    using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
    using Torritix.Enterprise.Client.Framework.Contract;

    /// <summary>
    /// This is the wrapper class for the persistent settings of the plugin
    /// </summary>
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// Defaults to true and is user visible (invariant false) with True/False as possible
        /// values; PluginSettings_ValueChanged matches this property's name via nameof, so renaming
        /// it changes which setting toggles the camera toasts.
        /// </summary>
        public static ConfigItem<bool> CameraPrivacyNotifications => Config<PersistentSettings>.Get(
            true,
            new SettingsMetadata(
                friendlyName: "Enable/Disable Camera Privacy Notification",
                possibleValues: new[]
                {
                    bool.TrueString,
                    bool.FalseString,
                },
                invariant: false,
                refresh: false,
                readOnly: false));

        /// <summary>
        /// Hidden counter starting at 0 that ShowPrivacyStatusOSD increments each time it picks the
        /// press-again hint for a camera-locked toast; once it reaches MAX_UPD_HINT_COUNT the plain
        /// camera-locked text is used.
        /// </summary>
        internal static ConfigItem<int> CameraLockedPressAgainDisplayCount => Config<PersistentSettings>.Get(
            0,
            new SettingsMetadata(
                friendlyName: string.Empty,
                possibleValues: null,
                invariant: true,
                refresh: true,
                readOnly: false));

        /// <summary>
        /// Microphone counterpart of CameraPrivacyNotifications; its name is matched the same way
        /// to toggle the mic locked and unlocked toasts.
        /// </summary>
        public static ConfigItem<bool> MicPrivacyNotifications => Config<PersistentSettings>.Get(
            true,
            new SettingsMetadata(
                friendlyName: "Enable/Disable Microphone Privacy Notification",
                possibleValues: new[]
                {
                    bool.TrueString,
                    bool.FalseString,
                },
                invariant: false,
                refresh: false,
                readOnly: false));

        /// <summary>
        /// Hidden integer setting defaulting to 0, with an empty friendly name and no listed
        /// values, like the other internal counters.
        /// </summary>
        internal static ConfigItem<int> MicCameraDiscoverabilityDisplayCount => Config<PersistentSettings>.Get(
            0,
            new SettingsMetadata(
                friendlyName: string.Empty,
                possibleValues: null,
                invariant: true,
                refresh: true,
                readOnly: false));

        /// <summary>
        /// Hidden boolean defaulting to false, with the same hidden metadata shape as the counters.
        /// </summary>
        internal static ConfigItem<bool> HadMicCameraPrivacyFeatureTriggered => Config<PersistentSettings>.Get(
            false,
            new SettingsMetadata(
                friendlyName: string.Empty,
                possibleValues: null,
                invariant: true,
                refresh: true,
                readOnly: false));

        /// <summary>
        /// Safe screen counterpart of CameraPrivacyNotifications; toggles the safe screen on and
        /// off toasts through PluginSettings_ValueChanged.
        /// </summary>
        public static ConfigItem<bool> SafeScreenPrivacyNotifications => Config<PersistentSettings>.Get(
            true,
            new SettingsMetadata(
                friendlyName: "Enable/Disable Safe Screen Privacy Notification",
                possibleValues: new[]
                {
                    bool.TrueString,
                    bool.FalseString,
                },
                invariant: false,
                refresh: false,
                readOnly: false));

        internal static ConfigItem<int> SafeScreenDiscoverabilityDisplayCount => Config<PersistentSettings>.Get(
            0,
            new SettingsMetadata(
                friendlyName: string.Empty,
                possibleValues: null,
                invariant: true,
                refresh: true,
                readOnly: false));

        internal static ConfigItem<bool> HadSafeScreenPrivacyFeatureTriggered => Config<PersistentSettings>.Get(
            false,
            new SettingsMetadata(
                friendlyName: string.Empty,
                possibleValues: null,
                invariant: true,
                refresh: true,
                readOnly: false));
    }

    [PluginInfo(guid: "E38C30D4-9E99-4958-B53F-88E0E35C6169", name: "PrivacyPlugin", Version = "1.0", Description = "Privacy plugin that integrates with Torritix Optimizer.")]
    public sealed class Privacy : Plugin<Privacy>, IPrivacy
    {
        private static readonly TimeSpan KeyPressedFirstSpan = TimeSpan.FromMinutes(15);
        private static readonly TimeSpan NoActionFirstSpan = TimeSpan.FromDays(7);
        private static readonly TimeSpan KeyPressedAgainSpan = TimeSpan.FromDays(1);
        private static readonly TimeSpan NoActionAgainSpan = TimeSpan.FromDays(7);
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Privacy));

        internal const int MaxDiscoverabilityDisplayCount = 2;
        /// <summary>
        /// Limit for the camera-locked hint: the hint is chosen while the counter is 0, 1 or 2, so
        /// it appears at most three times, and from a count of 3 the plain text is shown.
        /// </summary>
        internal const int MAX_UPD_HINT_COUNT = 3;
        private Task _DiscoverabilityEventTask;
        /// <summary>
        /// True when any one of the three features is present; OnStart uses it as its gate.
        /// CanSetSafeScreen is not listed because PrivacyManager only sets it when safe screen
        /// support is already true.
        /// </summary>
        private bool IsPrivacyFeatureSupported => PrivacyManager.IsCameraPrivacySupported || PrivacyManager.IsMicrophonePrivacySupported || PrivacyManager.IsSafeScreenSupported;

        /// <summary>
        /// Reads the proximity sensor state setting through the settings service and casts its
        /// invariant value to bool. Any exception, such as a missing item or a value that is not a
        /// bool, is logged and treated as false, so the camera hint is then not offered.
        /// </summary>
        private bool IsUpdEnabled
        {
            get
            {
                try
                {
                    DisplayableValue<object> value = CommandRouter.Get<ISettings>().GetItem("IProximitySensor.State").Value;
                    return (bool)value.Invariant;
                }
                catch (Exception e)
                {
                    _Logger.Warn("{IProximitySensor.State failed", e);
                }

                return false;
            }
        }

        /// <summary>
        /// True only when the proximity sensor reports a Vision or Camera type; any other type, or
        /// an exception from the sensor service, yields false.
        /// </summary>
        private bool IsVisionOrCameraSensor
        {
            get
            {
                try
                {
                    var sensorType = CommandRouter.Get<IProximitySensor>().GetSensorType();
                    return (sensorType == SensorType.Vision || sensorType == SensorType.Camera);
                }
                catch (Exception e)
                {
                    _Logger.Warn("IProximitySensor.GetSensorType failed", e);
                }

                return false;
            }
        }

        public Privacy(IAgent agent) : base(agent)
        {
        }

        /// <summary>
        /// The static handler serves PersistentSettings, and the proxy handler serves the items
        /// ProxySettings built once in its static constructor from the hardware flags.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<PersistentSettings>(true),
                new ProxySettingsHandler(ProxySettings.ProxySettingsItems)
            };
        }

        protected override
        void OnStart()
        {
            // With no supported privacy hardware, the plugin records a missing-device dependency
            // failure and returns before subscribing to anything.
            if (!IsPrivacyFeatureSupported)
            {
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.DeviceMissing);
                _Logger.Warn("OnStart " + PluginStateInfo.Reason);
                return;
            }

            Scheduler.EventExpired += Scheduler_EventExpiredAsync;
            // Registers for background notifications that include BIOS alert events; they arrive
            // later in OnNotification.
            EnableNotifying(NotifyingActivationMode.BackgroundWithTriggers, new Torritix.Enterprise.Client.Framework.Notification.NotifyIncluding(BiosAlertEvent.OnEvent));
        }

        protected override void OnActivate()
        {
            // Each activation adds one subscription; OnDeactivate removes it, so an activate,
            // deactivate, activate sequence leaves one handler and a change does not toggle toasts
            // twice.
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;
        }

        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
        }

        protected override void OnUserAction(ActionInfo actionInfo)
        {
        }

        public bool IsCameraOrMicrophonePrivacySupported()
        {
            return PrivacyManager.IsCameraPrivacySupported || PrivacyManager.IsMicrophonePrivacySupported;
        }

        public bool IsSafeScreenSupported()
        {
            return PrivacyManager.IsSafeScreenSupported;
        }

        public bool IsSetSafeScreenSupported()
        {
            return PrivacyManager.CanSetSafeScreen;
        }

        /// <summary>
        /// Builds a new list each call in the order Camera, Microphone, SafeScreen, SetSafeScreen,
        /// keeping only supported entries; a device with microphone and non-settable safe screen
        /// gives [Microphone, SafeScreen].
        /// </summary>
        public List<PrivacyCapabilities> GetCapabilities()
        {
            var capabilities = new List<PrivacyCapabilities>();

            if (PrivacyManager.IsCameraPrivacySupported)
            {
                capabilities.Add(PrivacyCapabilities.Camera);
            }

            if (PrivacyManager.IsMicrophonePrivacySupported)
            {
                capabilities.Add(PrivacyCapabilities.Microphone);
            }

            if (PrivacyManager.IsSafeScreenSupported)
            {
                capabilities.Add(PrivacyCapabilities.SafeScreen);
            }

            if (PrivacyManager.CanSetSafeScreen)
            {
                capabilities.Add(PrivacyCapabilities.SetSafeScreen);
            }

            return capabilities;
        }

        /// <summary>
        /// Only logs the expired event's id and scheduled time; with a null argument both parts log
        /// as empty.
        /// </summary>
        private async void Scheduler_EventExpiredAsync(object source, PluginSchedulerEventArgs e)
        {
            _Logger.Info($"Event {e?.ScheduledEvent.EventID} triggered for {e?.ScheduledFor}");
        }

        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info("OnNotification: " + eventType);
            // Enum.TryParse is case-sensitive here, so the event type must match a name such as
            // "Privacy_CameraLocked" exactly; a numeric string also parses, and then no case in
            // ShowPrivacyStatusOSD matches, so descriptionId stays null.
            if (Enum.TryParse(eventType, out PrivacyStatusAlertType privacyStatusType))
            {
                ShowPrivacyStatusOSD(privacyStatusType);
            }
        }

        /// <summary>
        /// Enabling passes the friendly names as they are; disabling pairs each name with the
        /// feature name. Failures and exceptions are only logged, so a settings change never throws
        /// from here.
        /// </summary>
        private void EnablePrivacyNotifications(List<string> friendlyNames, bool isEnabled)
        {
            try
            {
                var toast = CommandRouter.Get<IToast>();
                if (isEnabled)
                {
                    if (!toast.EnableByFriendlyNames(friendlyNames))
                    {
                        _Logger.Error("Privacy: Failed to EnableByFriendlyNames by Toast.");
                    }
                }
                else
                {
                    // For example "Privacy_CameraLocked" becomes ("Privacy_CameraLocked",
                    // "IPrivacy").
                    var friendlyNameToFeatureNamesToDisable = friendlyNames.Select(x => new Tuple<string, string>(x, nameof(IPrivacy))).ToList();
                    if (!toast.DisableByFriendlyNames(friendlyNameToFeatureNamesToDisable))
                    {
                        _Logger.Error("Privacy: Failed to DisableByFriendlyNames by Toast.");
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error(" Exception happened in IToast Enable/DisableByFriendlyName", e);
            }
        }

        /// <summary>
        /// Returns true when the new value parses as a bool and either differs from the old value
        /// or the old value does not parse. Examples: "False" to "True" gives true; "True" to
        /// "True" gives false; "abc" to "True" gives true; "True" to "abc" gives false.
        /// </summary>
        private bool ParseChangedSettings(ValueChangedEventArgs e, out bool valueTo)
        {
            bool wasValueFromInvalid = false;
            _Logger.Info($@"{nameof(PluginSettings_ValueChanged)}: {e.Name}: {e.ValueFrom} => {e.ValueTo}");
            if (!bool.TryParse(e.ValueFrom.ToString(), out bool valueFrom))
            {
                wasValueFromInvalid = true;
            }

            if (!bool.TryParse(e.ValueTo.ToString(), out valueTo))
            {
                return false;
            }

            // An unchanged value must not trigger a second enable or disable call on the toast
            // service.
            if (!wasValueFromInvalid && valueFrom == valueTo)
            {
                return false;
            }

            return true;
        }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Only the last part of the setting name is compared, against the PersistentSettings
            // property names.
            switch (e.Name.LastPart)
            {
                case nameof(PersistentSettings.CameraPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool cameraPrivacyNotification))
                    {
                        // The locked and unlocked toasts are switched together, so both follow the
                        // one camera setting.
                        EnablePrivacyNotifications(new List<string>() { PrivacyStatusAlertType.Privacy_CameraUnlocked.ToString(), PrivacyStatusAlertType.Privacy_CameraLocked.ToString(), }, cameraPrivacyNotification);
                    }

                    break;
                case nameof(PersistentSettings.MicPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool micPrivacyNotification))
                    {
                        EnablePrivacyNotifications(new List<string>() { PrivacyStatusAlertType.Privacy_MicUnlocked.ToString(), PrivacyStatusAlertType.Privacy_MicLocked.ToString(), }, micPrivacyNotification);
                    }

                    break;
                case nameof(PersistentSettings.SafeScreenPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool safeScreenPrivacyNotification))
                    {
                        EnablePrivacyNotifications(new List<string>() { PrivacyStatusAlertType.Privacy_SafeScreenOn.ToString(), PrivacyStatusAlertType.Privacy_SafeScreenOff.ToString(), }, safeScreenPrivacyNotification);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps each status to a toast description key, chooses the hint key for camera-locked when
        /// allowed, then shows the toast and sends telemetry only if it was accepted.
        /// </summary>
        private void ShowPrivacyStatusOSD(PrivacyStatusAlertType privacyStatusType)
        {
            string descriptionId = null;
            switch (privacyStatusType)
            {
                case PrivacyStatusAlertType.Privacy_MicUnlocked:
                    descriptionId = "MicUnlocked";
                    break;
                case PrivacyStatusAlertType.Privacy_MicLocked:
                    descriptionId = "MicLocked";
                    break;
                case PrivacyStatusAlertType.Privacy_CameraLocked:
                    descriptionId = "CameraLocked";
                    // All three conditions are needed: counter below the limit, proximity state
                    // on, and a vision or camera sensor. Once the counter reaches the limit,
                    // short-circuiting skips the settings and sensor queries. The counter grows
                    // before the toast is sent, so a rejected toast still uses up one of the three
                    // displays.
                    if (PersistentSettings.CameraLockedPressAgainDisplayCount.Value < MAX_UPD_HINT_COUNT && IsUpdEnabled && IsVisionOrCameraSensor)
                    {
                        descriptionId = "CameraLocked_Hint_Press_Again_For_UPD";
                        PersistentSettings.CameraLockedPressAgainDisplayCount.Value++;
                    }

                    break;
                case PrivacyStatusAlertType.Privacy_CameraUnlocked:
                    descriptionId = "CameraUnlocked";
                    break;
                case PrivacyStatusAlertType.Privacy_SafeScreenOn:
                    descriptionId = "SafeScreenOn";
                    break;
                case PrivacyStatusAlertType.Privacy_SafeScreenOff:
                    descriptionId = "SafeScreenOff";
                    break;
            }

            // The enum name serves as the toast's friendly name, the same names that
            // EnablePrivacyNotifications enables and disables.
            if (ShowOSD(privacyStatusType.ToString(), descriptionId))
            {
                SendToastTriggeredTelemetry(privacyStatusType.ToString());
            }
        }

        /// <summary>
        /// Builds a generic dialog toast under the feature name "IPrivacy" and returns true only
        /// for a Success result; any other result is logged.
        /// </summary>
        private bool ShowOSD(string friendName, string descriptionId)
        {
            const string FeatureName = nameof(IPrivacy);
            var toast = new GenericDialogTemplate(friendName, FeatureName, descriptionKey: descriptionId);
            var result = CommandRouter.Get<IToast>().Add(toast.ToToast());

            if (result != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"{nameof(Privacy)}: Failed to send Toast notification for {toast.ToToast().FriendlyName} result: {result}.");
            }

            return result == ToastAddRemoveResult.Success;
        }

        private void SendToastTriggeredTelemetry(string friendlyName)
        {
            try
            {
                // The event tag includes the friendly name, for example
                // "DO-Toast-Privacy_MicLocked", with one State=Triggered pair; any exception is
                // logged and not rethrown.
                CommandRouter.Get<ITelemetry>().Send(new ComplexEvent(new EventTag($"DO-Toast-{friendlyName}"), new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("State", "Triggered"),
                }));
            }
            catch (Exception e)
            {
                _Logger.Error(nameof(SendToastTriggeredTelemetry) + "() Unable to send telemetry", e);
            }
        }
    }
}

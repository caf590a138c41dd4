/*
 * Runs a plugin that drives a collaboration touchpad device through an agent wrapper and keeps it
 * in step with VoIP meeting apps, BIOS alerts, power events and user settings. A BIOS attribute
 * read at start gates Initialize, which pushes stored settings and callbacks to the device. After
 * that, VoIP notifications light, show or deactivate the device buttons, and device button presses
 * go back to the VoIP apps, telemetry and privacy toasts. Ambient-light alerts are debounced by a
 * timer before they change LED brightness. A device-change watcher and sleep or hibernate handlers
 * re-initialize or re-sync the device. Most device and state work is serialized on one shared
 * lock.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using RalveZa.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Serialize.Linq.Nodes;
using Serialize.Linq.Serializers;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Serialize.Linq.Extensions;
using System.Linq;
using System.Security.Principal;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using ChangedSettings = Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator.ChangedSettings;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert;
using static Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message.StatusChange;

namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Implements the touchpad contract plus IToastResponse, so the toast service can report back
    /// the notification ids of toasts this plugin adds. The plugin base drives OnStart, OnActivate,
    /// OnDeactivate and OnStop, and routes notifications and user actions into the overrides below.
    /// </summary>
    [PluginInfo("B0392615-299D-4945-A250-9CBA0F43ECD9",
        "CollaborationTouchpad",
        Description = "Collaboration Touchpad Plugin.",
        Version = "1.0")]
    [PluginRequires(Id = "FD5463B3-0A94-440E-A7B0-B4105504FBBA", Version = "1.0")]
    public sealed class CollaborationTouchpad :
        Plugin<CollaborationTouchpad>, ICollaborationTouchpad, IToastResponse
    {

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CollaborationTouchpad));

        /// <summary>
        /// Passed with the click mode on every SetClickMode call: in Initialize, after a device
        /// reconnects, and on resume.
        /// </summary>
        private const ushort DoubleTapInterval = 500;   // restore default value

        // singleton instance for marshaling
        private ICTPAgentWrapper _CTPAgentWrapperInstance = null;
        /// <summary>
        /// Creates the wrapper on first use and returns that same instance from then on, so every
        /// caller shares one wrapper.
        /// </summary>
        private ICTPAgentWrapper _CTPAgentWrapper
        {
            get
            {
                return _CTPAgentWrapperInstance ?? (_CTPAgentWrapperInstance = new CTPAgentWrapper());
            }
        }

        /// <summary>
        /// Records the outcome of the last Initialize. Initialize, Uninitialize and the reconnect
        /// and resume logic all branch on it. Only Uninitialize sets it back to Unknown, and only
        /// from Success.
        /// </summary>
        private InitializeResult _InitializeResult = InitializeResult.Unknown;
        /// <summary>
        /// Serializes device initialization, settings changes, notifications, timer and power
        /// events, because they arrive on different threads.
        /// </summary>
        private readonly object _Lock = new object();

        /// <summary>
        /// Guards _State only. It is static, so every instance of this class shares it.
        /// </summary>
        private static readonly object _StateLock = new object();

        /// <summary>
        /// Kept in fields so Initialize registers the same delegate instances every time and this
        /// object keeps them referenced for as long as it lives.
        /// </summary>
        private CTPAgentWrapper.CTPButtonPressCallback _CTPButtonPressCallback;
        private CTPAgentWrapper.CTPStatusChangeCallback _CTPStatusChangeCallback;

        /// <summary>
        /// Last device state reported by CTPStatusChangeCallback, exposed through GetCurrentState
        /// and read by the discoverability check.
        /// </summary>
        private State _State = State.Deactivated;

        #region BIOS attribute
        private const string BIOSATTRIBUTE_COLLABORATION_TOUCHPAD = "CollaborationTouchpad";
        private const string BIOSATTRIBUTE_ENABLED = "Enabled";
        /// <summary>
        /// Returned by _GetBiosAttribute when the BIOS read fails. It never equals "Enabled", so
        /// Initialize then reports BiosNotSupported.
        /// </summary>
        private const string BIOSATTRIBUTE_INVALID = "Invalid";
        /// <summary>
        /// Read once in OnStart. Initialize compares it to "Enabled" ignoring case.
        /// </summary>
        private string _BiosAttributeResult;
        #endregion

        /// <summary>
        /// Minimum gap between two discoverability toasts, checked in
        /// HandleVoipMeetingStateChanged.
        /// </summary>
        private static readonly TimeSpan DiscoverabilityTimeSpan = TimeSpan.FromDays(3);

        private const string AlsStatusChangeBright = "AlsStatusChange_Bright";   // Brightness level = 4
        private const string AlsStatusChangeNormal = "AlsStatusChange_Normal";   // Brightness level = 3
        private const string AlsStatusChangeDark   = "AlsStatusChange_Dark";     // Brightness level = 1 or 2
        /// <summary>
        /// Last ALS level applied by InitializeTimedEvent. When it is Dark, the next timed event
        /// first reapplies Off or Low before it checks the new event type.
        /// </summary>
        private string _CurrentAlsStatus = AlsStatusChangeNormal;

        private System.Timers.Timer _DelayALSTimer = null; // delay 2 seconds( StatusChange -> ALS Bright/Normal/Dark)
        /// <summary>
        /// Empty until the first BIOS alert. That lets HandleBiosAlertEvent give the first alert a
        /// short timer and later alerts a 2000 ms one. InitializeTimedEvent reads it when the timer
        /// fires.
        /// </summary>
        private string _ALSEventType = "";

        private IVoipApps _IVoipApps;
        /// <summary>
        /// Meeting state from the previous meeting notification. It is compared so that an Active
        /// state following Paused sends no new session telemetry.
        /// </summary>
        private MeetingState _MeetingState = MeetingState.Absent;
        /// <summary>
        /// Tap counters, increased per button only while a meeting is active.
        /// </summary>
        private CollaborationEntry _CollaborationEntry = new CollaborationEntry();
        /// <summary>
        /// True when the configured exclusion list contains "ICollaboration". Every lifecycle
        /// override checks it and then skips all of its work.
        /// </summary>
        private System.Func<bool> _IsCollaborationFeatureNotInstalled = () =>
        {
            try
            {
                return ConfigurationManager.GetExclusionList().Contains("ICollaboration");
            }
            catch (Exception ex)
            {
                // A failed lookup logs the error and falls through to false, so the feature is
                // treated as installed.
                _Logger.Error($"_IsCollaborationFeatureNotInstalled: Exception {ex.Message}");
            }

            return false;
        };

        /// <summary>
        /// Reads one BIOS attribute through BiosIntfAgent and returns the raw value only when the
        /// status is BIOS_STATUS_OK. Any other status yields "Invalid".
        /// </summary>
        private Func<string, string> _GetBiosAttribute = (attributeName) =>
        {
            BiosIntfStatus status = BiosIntfStatus.BIOS_STATUS_FAILED;
            string biosAttributeResult;
            status = BiosIntfAgent.GetAttribute(attributeName, out biosAttributeResult);
            _Logger.Info("GetBiosAttribute for " + attributeName + ". Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
            if (status != BiosIntfStatus.BIOS_STATUS_OK)
            {
                _Logger.Info("Not Support GetBiosAttribute for " + attributeName + ". Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
                return BIOSATTRIBUTE_INVALID;
            }
            return biosAttributeResult;
        };

        /// <summary>
        /// WMI watcher for Win32_DeviceChangeEvent. OnActivate starts it only for a detachable
        /// device, and each arrival triggers RefreshCTPDetachableState.
        /// </summary>
        private ManagementEventWatcher _DeviceChangeWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent"));

        /// <summary>
        /// Set only when IVoipApps.Initialize returned true, so OnStop and OnDeactivate call
        /// UnInitialize only for a successful initialization.
        /// </summary>
        private bool _VoipAppsInitialized;
        
        /// <summary>
        /// Maps a toast friendly name to the notification id that OnNotificationResponse last
        /// reported, so the earlier toast of that name can be removed before a new one is added.
        /// </summary>
        private readonly Dictionary<string, string> _NotificationIdDic = new Dictionary<string, string>();
        /// <summary>
        /// Static, so one lock covers the notification dictionaries of every instance.
        /// </summary>
        private static readonly object _NotificationIdLock = new object();

        /// <summary>
        /// Time of the last successful add per toast name, used to throttle repeated toasts.
        /// </summary>
        private readonly Dictionary<string, DateTime> _NotificationTimeStampDic = new Dictionary<string, DateTime>();

        /// <summary>
        /// Window in which a second toast of the same name is dropped.
        /// </summary>
        private static readonly TimeSpan _MinToastInterval = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Binds the PersistentSettings class to an XML file named CollaborationTouchpad.cfg in the
        /// application's local data folder. The PersistentSettings reads in Initialize and the
        /// brightness and discoverability code depend on this. Failures are logged and not
        /// rethrown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void PreparePersistentSettingsFile()
        {
            try
            {
                var settingFilePath = ApplicationData.GetLocalPathName("CollaborationTouchpad.cfg");
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(new ConfigStorage[] { new XmlFileStorage(settingFilePath) }), true);
                _Logger.Info("CollaborationTouchpad Persistent settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error("PreparePersistentSettingsFile: Exception: ", ex);
            }
        }

        /// <summary>
        /// Entry point the wrapper calls on a device button press. It starts the internal handler
        /// and discards the returned task. The try covers only the synchronous part, so exceptions
        /// raised inside the task's body never reach this catch.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CTPButtonPressCallback(ButtonID button, bool on)
        {
            try
            {
                _ = CTPButtonPressCallbackIInternal(button, on);
            }
            catch (Exception ex)
            {
                _Logger.Error("CTPButtonPressCallback: Exception", ex);
            }
        }

        /// <summary>
        /// Tells the VoIP apps about the press, counts it for gains while a meeting is active, and
        /// returns a background task. The task sends tap telemetry and may show a privacy toast.
        /// </summary>
        private Task CTPButtonPressCallbackIInternal(ButtonID button, bool on)
        {
            var curSvr = this;
            // onlyActiveApp is false, so the press goes to all VoIP apps and not just the active
            // one.
            _IVoipApps.SetButtonOn(button, on, onlyActiveApp: false);

            if (_IVoipApps.GetMeetingState() == MeetingState.Active)
            {
                UpdateGainsData(button);
            }
            return Task.Run(() =>
            {
                // Only these four buttons have telemetry names. Any other ButtonID makes the
                // indexer below throw inside the task.
                var telemetryDict = new Dictionary<ButtonID, string>()
                {
                    [ButtonID.Microphone] = "MicrophoneTap",
                    [ButtonID.Camera] = "CameraTap",
                    [ButtonID.Chat] = "ChatTap",
                    [ButtonID.Screenshare] = "ScreenshareTap"
                };
                List<KeyValuePair<string, string>> telemetryValues = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(telemetryDict[button], on ? "ON" : "OFF")
                    };
                CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(new EventTag("CTP-TapStatus"), telemetryValues));

                // Toasts are only considered for a press that turns a button on, and only while
                // the TouchpadHWMuteNotification setting is true.
                if (!on || !(bool)Settings.TouchpadHWMuteNotification.Value)
                {
                    return;
                }

                var privacyContract = CommandRouter?.Get<IPrivacy>();
                // Skips toasts when the privacy contract is unavailable, has a hard dependency
                // failure, or reports no camera or microphone privacy support.
                if (privacyContract == null || privacyContract.GetPluginState().State == PluginState.HardDependencyFailure || !privacyContract.IsCameraOrMicrophonePrivacySupported())
                {
                    return;
                }

                if (button == ButtonID.Microphone)
                {
                    // The microphone toast is only shown when the MicrophoneStatus privacy setting
                    // reads false.
                    if ((bool)CommandRouter?.Get<ISettings>()?.GetValue(IPrivacyName.MicrophoneStatus))
                    {
                        return;
                    }
                    // Held across the throttle check, the removal of the previous toast and the
                    // add, so concurrent presses cannot interleave these steps on the shared
                    // dictionaries.
                    lock (_NotificationIdLock)
                    {
                        const string toastName = "CollaborationTouchPadF4UnmuteMicrophoneWacNotification";
                        // Throttle example: a successful send at 0 ms blocks a press at 300 ms,
                        // because 300 < 500. A press at 600 ms goes ahead.
                        if (curSvr._NotificationTimeStampDic.ContainsKey(toastName) &&
                            (DateTime.Now - curSvr._NotificationTimeStampDic[toastName]) < _MinToastInterval)
                        {
                            // skip when toast is updated less than 0.5s
                            return;
                        }

                        var authorId = nameof(ICollaborationTouchpad);
                        var f4Model = new GenericActionCenterTemplate(toastName, authorId, "Toast_CTP_F4_Unmute_Microphone_Title", string.Empty);

                        var toast = CommandRouter?.Get<IToast>();
                        // Removes the toast this plugin showed earlier under the same name, using
                        // the id recorded by OnNotificationResponse, so only the newest stays in
                        // the action center.
                        if (curSvr._NotificationIdDic.ContainsKey(toastName))
                        {
                            toast.RemoveToastFromActionCenterByFriendlyName(toastName, authorId, curSvr._NotificationIdDic[toastName]);
                            curSvr._NotificationIdDic.Remove(toastName);
                        }

                        ToastAddRemoveResult toastAddF4Result = toast.Add(f4Model.ToToast());
                        if (toastAddF4Result != ToastAddRemoveResult.Success)
                        {
                            _Logger.Error($"sent f4 umnute microphone notification failed with code {toastAddF4Result}");
                        }
                        else
                        {
                            _Logger.Info("sent F4 Unmute Microphone Wac Notification");
                            // The timestamp is stored only after a successful add, so a failed add
                            // does not start the 500 ms window.
                            curSvr._NotificationTimeStampDic[toastName] = DateTime.Now;
                        }
                    }
                }
                else if (button == ButtonID.Camera)
                {
                    // The camera toast is the reverse of the microphone case. It is only shown
                    // when the CameraShutter privacy setting reads true. Throttling and
                    // replacement work the same way.
                    if (!(bool)CommandRouter?.Get<ISettings>()?.GetValue(IPrivacyName.CameraShutter))
                    {
                        return;
                    }
                    lock (_NotificationIdLock)
                    {
                        const string toastName = "CollaborationTouchPadF9UnlockCameraWacNotification";
                        if (_NotificationTimeStampDic.ContainsKey(toastName) &&
                           (DateTime.Now - _NotificationTimeStampDic[toastName]) < _MinToastInterval)
                        {
                            // skip when toast is updated less than 0.5s
                            return;
                        }

                        var authorId = nameof(ICollaborationTouchpad);
                        var f9Model = new GenericActionCenterTemplate(toastName, authorId, "Toast_CTP_F9_Unlock_Camera_Title", string.Empty);

                        var toast = CommandRouter?.Get<IToast>();
                        if (_NotificationIdDic.ContainsKey(toastName))
                        {
                            toast.RemoveToastFromActionCenterByFriendlyName(toastName, authorId, _NotificationIdDic[toastName]);
                            _NotificationIdDic.Remove(toastName);
                        }

                        ToastAddRemoveResult toastAddF9Result = toast.Add(f9Model.ToToast());
                        if (toastAddF9Result != ToastAddRemoveResult.Success)
                        {
                            _Logger.Error($"sent f9 unlock camera notification failed with code {toastAddF9Result}");
                        }
                        else
                        {
                            _Logger.Info("sent F9 Unlock Camera Wac Notification");
                            _NotificationTimeStampDic[toastName] = DateTime.Now;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Increments the counter that matches the button. Any other ButtonID is ignored.
        /// </summary>
        private void UpdateGainsData(ButtonID buttonID)
        {
            switch (buttonID)
            {
                case ButtonID.Camera: _CollaborationEntry.CameraTapCount++; break;
                case ButtonID.Chat: _CollaborationEntry.ChatTapCount++; break;
                case ButtonID.Microphone: _CollaborationEntry.MicphoneTapCount++; break;
                case ButtonID.Screenshare: _CollaborationEntry.ScreenShareTapCount++; break;
            }
        }

        /// <summary>
        /// Serves the static Settings values and a proxy built over the agent wrapper. Building the
        /// proxy creates the wrapper if it does not exist yet.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.Create(_CTPAgentWrapper), null)
            };
        }

        /// <summary>
        /// Wraps the two callback methods in delegates once, for Initialize to register with the
        /// wrapper.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public CollaborationTouchpad(Torritix.Client.Framework.Interfaces.IAgent agent) : base(agent)
        {
            _CTPButtonPressCallback = new CTPAgentWrapper.CTPButtonPressCallback(CTPButtonPressCallback);
            _CTPStatusChangeCallback = new CTPAgentWrapper.CTPStatusChangeCallback(CTPStatusChangeCallback);
        }

        /// <summary>
        /// Start-up sequence: reads the BIOS attribute that Initialize will test, gets the VoIP
        /// apps contract, starts the wrapper's logger in the local data folder, configures
        /// persistent settings, and then subscribes to power events.
        /// </summary>
        protected override void OnStart()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }

            // Read only here. A later change to the BIOS attribute is not seen until the plugin
            // starts again.
            _BiosAttributeResult = _GetBiosAttribute(BIOSATTRIBUTE_COLLABORATION_TOUCHPAD);

            _IVoipApps = CommandRouter.Get<IVoipApps>();
            _CTPAgentWrapper.InitializeLogger(ApplicationData.LocalFolder);
            PreparePersistentSettingsFile();

            // Subscribed last. The resume and suspend handlers use the wrapper and the VoIP
            // contract obtained above.
            StartMonitorSystemPowerEvent();
        }

        /// <summary>
        /// Undoes OnStart and activation: it drops power and device-change subscriptions, releases
        /// the device, releases the VoIP apps if they were initialized, and finally stops the
        /// wrapper's logger.
        /// </summary>
        protected override void OnStop()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }

            StopMonitorSystemPowerEvent();
            // The handler is detached before the watcher stops, so no arrival can start a refresh
            // while the device is being released.
            _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
            _DeviceChangeWatcher.Stop();
            Uninitialize();
            if (_VoipAppsInitialized)
            {
                _IVoipApps.UnInitialize();
                _VoipAppsInitialized = false;
            }

            _CTPAgentWrapper.UnInitializeLogger();
        }

        /// <summary>
        /// Subscribes to settings changes and to the VoIP and BIOS alert notifications, then tries
        /// to initialize the device. The VoIP apps are initialized only when that succeeds. For a
        /// detachable device the change watcher starts in any case, so a later attach can still
        /// initialize it.
        /// </summary>
        protected override void OnActivate()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                // A missing feature is reported as a hard dependency failure instead of being
                // silently skipped as in the other overrides.
                PluginStateInfo = PluginStateInfo.HardDependencyFailure((DependencyFailCode)58 /*Cannot enable action since the feature is missing */);
                return;
            }

            // Removing before adding keeps one subscription when activation runs more than once.
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

            // Clears any earlier subscription before enabling the listed events, so repeated
            // activation does not stack them.
            DisableNotifying();
            EnableNotifying(NotifyingActivationMode.OnceActive,
               new NotifyIncluding(VoipAppsEvent.OnMeetingStateChanged, VoipAppsEvent.OnButtonPressed,
                    VoipAppsEvent.OnButtonVisibilityChanged, VoipAppsEvent.OnChatMessageStateChanged, BiosAlertEvent.OnEvent));

            // Initialize returns the cached result when it is already Success, so a second
            // activation does not reconfigure the device.
            if (InitializeResult.Success == Initialize())
            {
                // CTP module has initailzed
                _VoipAppsInitialized = _IVoipApps.Initialize();
            }

            // watch device changes for a detachable CTP
            if (_CTPAgentWrapper.IsDetachable())
            {
                _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
                _DeviceChangeWatcher.EventArrived += DeviceChange_EventArrived;
                _DeviceChangeWatcher.Start();
                _Logger.Info("DeviceChangeWatcher RegestryEvent watcher started");
            }
        }

        /// <summary>
        /// Reverses OnActivate: it stops settings and device-change handling, drops notifications,
        /// releases the device and releases the VoIP apps if they were initialized.
        /// </summary>
        protected override void OnDeactivate()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }

            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;

            _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
            _DeviceChangeWatcher.Stop();

            DisableNotifying();
            Uninitialize();
            if (_VoipAppsInitialized)
            {
                _IVoipApps.UnInitialize();
                _VoipAppsInitialized = false;
            }
        }

        /// <summary>
        /// Initializes the device under _Lock and returns the result. Success and BiosNotSupported
        /// are cached and returned immediately. No other shown code resets BiosNotSupported, so
        /// once it is set every later call returns it. A successful init pushes the feature state,
        /// per-button enables, click mode, chat breathing, both callbacks and, in manual mode, the
        /// stored brightness, then marks the plugin Busy.
        /// </summary>
        private InitializeResult Initialize()
        {
            lock (_Lock)
            {
                if (InitializeResult.Success == _InitializeResult
                    || InitializeResult.BiosNotSupported == _InitializeResult)
                {
                    _Logger.Warn(string.Format("Initialize: _InitializeResult is {0}, return immediately.", _InitializeResult));
                    return _InitializeResult;
                }

                // Any BIOS value other than "Enabled", including "Invalid" from a failed read,
                // stops here before the wrapper is touched.
                if (!(String.Equals(_BiosAttributeResult, BIOSATTRIBUTE_ENABLED, StringComparison.OrdinalIgnoreCase)))
                {
                    _Logger.Warn("Bios setting for CTP is not enabled or doesn't have attribute.");
                    PluginStateInfo = PluginStateInfo.HardDependencyFailure((DependencyFailCode)58 /*Cannot enable action since the feature is missing */);
                    DisableNotifying();  // disable VoipApps notification when Bios setting for CTP is Disabled
                    _InitializeResult = InitializeResult.BiosNotSupported;
                    return _InitializeResult;
                }

                InitResult ret = _CTPAgentWrapper.Initialize();
                // Results other than the three handled cases leave _InitializeResult as it was,
                // and the method returns that value.
                switch (ret)
                {
                    case InitResult.OK:
                        // The feature switch comes from Settings.State. The individual buttons and
                        // modes below come from PersistentSettings.
                        _CTPAgentWrapper.EnableFeature((bool)Settings.State.Value);
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Screenshare, Convert.ToBoolean((bool)PersistentSettings.ShareButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Microphone, Convert.ToBoolean((bool)PersistentSettings.MicrophoneButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Camera, Convert.ToBoolean((bool)PersistentSettings.CameraButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Chat, Convert.ToBoolean((bool)PersistentSettings.ChatButton));
                        // Double tap maps to DoubleClickEnabled, otherwise NoClick. The same
                        // mapping is repeated on reconnect and resume.
                        _CTPAgentWrapper.SetClickMode(Convert.ToBoolean((bool)PersistentSettings.ButtonDoubleTap) ? ClickMode.DoubleClickEnabled : ClickMode.NoClick, DoubleTapInterval);
                        _CTPAgentWrapper.EnableChatBreathing(Convert.ToBoolean((bool)PersistentSettings.ChatIndication));
                        // The callbacks are registered after all device settings are applied.
                        _CTPAgentWrapper.SetCTPButtonPressCallback(_CTPButtonPressCallback);
                        _CTPAgentWrapper.SetCTPStatusChangeCallback(_CTPStatusChangeCallback);

                        // In auto mode brightness is left to the ALS timer, so only manual mode
                        // applies the stored level.
                        if(!(bool)PersistentSettings.AutoBrightness)
                        {
                            SetCTPBrightnessLevel((LedBrightnessLevel)PersistentSettings.BrightnessLLevel);
                        }
                        // Busy is the state HandleSystemResume and HandleSystemSuspend require
                        // before they act.
                        PluginStateInfo = PluginStateInfo.Busy;
                        _InitializeResult = InitializeResult.Success;
                        break;

                    // An absent device still marks the plugin Busy, so power events are handled.
                    // The result is NoCTP, not Success, so a later device arrival can initialize
                    // it.
                    case InitResult.NO_CTP:
                        PluginStateInfo = PluginStateInfo.Busy;
                        _InitializeResult = InitializeResult.NoCTP;
                        _Logger.Info("The CTP device is absent");
                        break;

                    // Failing to open the device exclusively is a hard dependency failure, and
                    // VoIP notifications are turned off as in the BIOS case.
                    case InitResult.OPEN_CTP_EXCLUSIVE_FAILED:
                        PluginStateInfo = PluginStateInfo.HardDependencyFailure((DependencyFailCode)61 /*Cannot perform action due to missing dependencies */);
                        _InitializeResult = InitializeResult.Failed;
                        DisableNotifying(); // disable VoipApps notification when Starting module failed
                        break;
                }

                _Logger.Info(string.Format("initializeRet = {0}", ret));
                return _InitializeResult;
            }
        }

        /// <summary>
        /// Releases the device only when it was initialized successfully, and otherwise returns
        /// true with nothing done. If the wrapper's UnInitialize fails, the result stays Success so
        /// a later call can retry.
        /// </summary>
        private bool Uninitialize()
        {
            lock (_Lock)
            {
                if (InitializeResult.Success != _InitializeResult)
                {
                    _Logger.Warn(string.Format("Uninitialize: _InitializeResult is {0}, return immediately.", _InitializeResult));
                    return true;
                }

                bool ret = _CTPAgentWrapper.UnInitialize();
                _Logger.Info(string.Format("{0} UnInitialize result: {1}", "Uninitialize", ret));
                if (ret)
                {
                    _InitializeResult = InitializeResult.Unknown;
                }

                return ret;
            }
        }

        /// <summary>
        /// Hibernate handler. Resume is handled only after a successful initialize. Suspend goes to
        /// HandleSystemSuspend in any state, and that method checks Busy itself.
        /// </summary>
        private void Hibernate_EventOccurred(object sender, HibernateStatus e)
        {
            lock (_Lock)
            {
                _Logger.Info(string.Format("Hibernate event occurs, {0}", e));
                // HandleSystemResume is async void, so _Lock here covers it only up to its first
                // await.
                if (e == HibernateStatus.Active && InitializeResult.Success == _InitializeResult)
                {
                    HandleSystemResume();
                }
                else if (e == HibernateStatus.Hibernating)
                {
                    HandleSystemSuspend();
                }
            }
        }

        /// <summary>
        /// Runs for every plugin setting change. A State change is parsed from the new value's text
        /// and applied to the device. Every change, State or not, is then forwarded to clients
        /// under its last name part.
        /// </summary>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            lock (_Lock)
            {
                _Logger.Info(string.Format("{0}: LastPart {1}, ValueFrom {2}, ValueTo {3}",
                "PluginSettings_ValueChanged", e.Name.LastPart, e.ValueFrom, e.ValueTo));

                // A value that does not parse as a boolean skips the device update, and the change
                // is still forwarded.
                if (e.Name.LastPart == nameof(Settings.State) &&
                    Boolean.TryParse(e.ValueTo.ToString(), out bool state))
                {
                    _CTPAgentWrapper.EnableFeature(state);
                }

                NotifyClientSettings(e.Name.LastPart, e.ValueFrom, e.ValueTo);
            }
        }

        /// <summary>
        /// Wrapper callback for device state changes. Activated and temporarily activated states
        /// enable ALS events (EnableDKLEvents still checks auto brightness), and the three
        /// deactivated states disable them and map to NoMeeting, Swipe_off or TabletMode_off.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CTPStatusChangeCallback(CTPState state)
        {
            try
            {
                lock (_StateLock)
                {
                    State oldState = _State;
                    _Logger.Info("CTPStatusChangeCallback: Status: " + Enum.GetName(typeof(CTPState), state));
                    // Other CTPState values, such as the suspend state set in HandleSystemSuspend,
                    // leave _State unchanged. Clients are still notified, with equal old and new
                    // values.
                    switch (state)
                    {
                        case CTPState.ACTIVATED:
                        case CTPState.ACTIVATED_TEMPORARY:
                            EnableDKLEvents(true);
                            _State = State.Activated;
                            break;
                        case CTPState.DEACTIVATED_NO_ACTIVE_MEETING:
                            EnableDKLEvents(false);
                            _State = State.NoMeeting;
                            break;
                        case CTPState.DEACTIVATED_SWIPE_OFF_TEMPORARILY:
                            EnableDKLEvents(false);
                            _State = State.Swipe_off;
                            break;
                        case CTPState.DEACTIVATED_TABLETMODE_OFF_TEMPORARILY:
                            EnableDKLEvents(false);
                            _State = State.TabletMode_off;
                            break;
                    }
                    // Reported as "ICollaborationTouchpad.GetCurrentState" through
                    // NotifyClientSettings.
                    NotifyClientSettings(nameof(GetCurrentState), oldState, _State);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("CTPStatusChangeCallback: Exception", ex);
            }
        }



        /// <summary>
        /// Handles the buttons of the discoverability toast. The action text must parse as a
        /// CollaborationTouchpadToastAction, or it is logged and ignored.
        /// </summary>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            if (!Enum.TryParse(actionInfo.Action, out CollaborationTouchpadToastAction toastAction))
            {
                _Logger.Error("OnUserAction: Invalid action '" + actionInfo.Action + "'");
                return;
            }

            switch (toastAction)
            {
                // DateTime.MaxValue acts as a sentinel that ShowDiscoverabilityToast checks, so
                // the toast is not shown again.
                case CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityFindOutMore:
                    _Logger.Info("OnUserAction: User Clicks FindOutMore(Go To Torritix Optimizer)");
                    //Disable CTP pop up when User clicks FindOutMore(Go To Torritix Optimizer)
                    PersistentSettings.DiscoverabilityDisplayTime = DateTime.MaxValue;
                    break;
                
                // RemindMeLater changes nothing. The display time stored when the toast was shown
                // still governs the 3-day wait.
                case CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityRemindMeLater:
                    _Logger.Info("OnUserAction: User Clicks RemindMeLater");
                    break;
            }
        }

        /// <summary>
        /// Opening the touchpad page sets the same MaxValue sentinel as FindOutMore, ending
        /// discoverability toasts.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void SetCtpGuiPageLaunched()
        {
            _Logger.Info("SetCtpGuiPageLaunched: User has launched the CTP page.");
            //Disable CTP pop up when Ctp GUI page is launched
            PersistentSettings.DiscoverabilityDisplayTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Shows the discoverability toast only when a device is present, the sentinel is not set,
        /// fewer than 3 toasts have been shown and a user SID is available. Each successful add
        /// increases the count and stamps the time. Example: shown at day 0, eligible again after
        /// day 3, and never after the third successful add.
        /// </summary>
        private void ShowDiscoverabilityToast()
        {
            if (!IsCTPPresent())
            {
                _Logger.Info("ShowDiscoverabilityToast, CTP doesn't present, ignore pop up toast.");
                return;
            }

            if ((DateTime)PersistentSettings.DiscoverabilityDisplayTime == DateTime.MaxValue)
            {
                _Logger.Info("ShowDiscoverabilityToast, The button FindOutMore(Go To Torritix Optimizer) on CTP discoverability toast has been clicked or CTP page has been launched, bypass.");
                return;
            }

            if ((int)PersistentSettings.CtpOnBoardingToastPopUpCount >= 3)
            {
                _Logger.Info("ShowDiscoverabilityToast, CTP discoverability toast has popuped 3 times, bypass.");
                return;
            }

            var sid = GetCurrentSID();
            if (String.IsNullOrEmpty(sid))
            {
                _Logger.Info("ShowDiscoverabilityToast, CTP discoverability toast can't get current user SID, bypass.");
                return;
            }

            var authorId = nameof(ICollaborationTouchpad);
            var model = new GenericActionCenterTemplate("CTPDiscoverabilityToast", authorId, string.Empty, "Toast_CTP_Discoverability_Description");
            model.AddButton("Toast_CTP_Discoverability_Button1", CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityFindOutMore.ToString());
            model.AddButton("Toast_CTP_Discoverability_Button2", CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityRemindMeLater.ToString());
            // The count and timestamp change only on a successful add, so a failed add does not
            // use up one of the 3 showings.
            if (CommandRouter.Get<IToast>().Add(model.ToToast()) != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"CollaborationTouchpad: Failed to send Toast notification for {model.ToToast().FriendlyName}.");
            }
            else
            {
                PersistentSettings.CtpOnBoardingToastPopUpCount = (int)PersistentSettings.CtpOnBoardingToastPopUpCount + 1;
                PersistentSettings.DiscoverabilityDisplayTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns the SID of the Windows identity current inside LogonUser.Execute. It returns
        /// null when that call throws, and the caller treats null or empty as no user.
        /// </summary>
        private string GetCurrentSID()
        {
            string sid = null;
            try
            {
                LogonUser.Execute(() =>
                {
                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    sid = Convert.ToString(identity?.User.Value);
                });
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception: {ex.Message}", ex);
            }

            return sid;
        }

        /// <summary>
        /// Reads _State under the static lock that CTPStatusChangeCallback writes it under.
        /// </summary>
        public State GetCurrentState()
        {
            lock (_StateLock)
            {
                return _State;
            }
        }

        /// <summary>
        /// Queries the wrapper under _Lock, like the other device reads.
        /// </summary>
        public bool IsSupportBiDirectionSwipe()
        {
            lock (_Lock)
            {
                return _CTPAgentWrapper.IsSupportBiDirectionSwipe();
            }
        }

        public bool IsCTPPresent()
        {
            lock (_Lock)
            {
                return _CTPAgentWrapper.IsCTPPresent();
            }
        }

        /// <summary>
        /// Stores the auto flag and, while the device is Activated, turns ALS events on or off to
        /// match. Switching to manual reapplies the stored level. When automatic is true, ret stays
        /// false, so the result is true only when no device is present.
        /// </summary>
        public bool SetCTPAutoBrightness(bool automatic)
        {
            lock (_Lock)
            {
                PersistentSettings.AutoBrightness = automatic;
                if(GetCurrentState() == State.Activated)
                {
                    EnableDKLEvents(automatic);
                }

                bool ret = false;
                if (!automatic)
                {
                    ret = SetCTPBrightnessLevel((LedBrightnessLevel)PersistentSettings.BrightnessLLevel);
                }

                // A missing device counts as success, because the setting is still stored for
                // later.
                return ret || !IsCTPPresent();
            }
        }

        public bool GetCTPAutoBrightness()
        {
            return (bool)PersistentSettings.AutoBrightness;
        }

        /// <summary>
        /// Refused with false in auto mode, where the ALS timer owns brightness. Otherwise it
        /// writes the level to the device and stores it when the write succeeds or no device is
        /// present. Example: device absent, write fails, the level is still stored and true is
        /// returned.
        /// </summary>
        public bool SetCTPBrightnessLevel(LedBrightnessLevel brightness)
        {
            // Set device with Off/Low/Med/High
            if ((bool)PersistentSettings.AutoBrightness)
            {
                return false;
            }

            lock (_Lock)
            {
                bool isCtpPresent = IsCTPPresent();
                bool success = _CTPAgentWrapper.SetCTPBrightness(brightness);
                if (success || !isCtpPresent)
                {
                    PersistentSettings.BrightnessLLevel = brightness;
                }

                return success || !isCtpPresent; // support set brightness level with ctp absent
            }
        }

        /// <summary>
        /// With a device present the value comes from the device, not from storage, so it can
        /// differ from the stored level until InitializeTimedEvent stores it.
        /// </summary>
        public LedBrightnessLevel GetCTPBrightnessLevel()
        {
            // Device may be absent, so read value from persistent settings directly
            if(!IsCTPPresent())
            {
                return (LedBrightnessLevel)PersistentSettings.BrightnessLLevel;
            }

            return _CTPAgentWrapper.GetCTPBrightness();
        }

        /// <summary>
        /// Enabling ALS events is skipped while auto brightness is off. Disabling always goes
        /// through to BiosIntfWrapper.
        /// </summary>
        private void EnableDKLEvents(bool enable)
        {
            if(!(bool)PersistentSettings.AutoBrightness && enable)
            {
                return;
            }

            BiosIntfWrapper.EnableDKLEvents(enable);
        }

        /// <summary>
        /// Sends a settings-changed message to clients on a thread pool task, with the name
        /// prefixed, for example "BrightnessLevel" becomes
        /// "ICollaborationTouchpad.BrightnessLevel". Callers do not await it, so sending never
        /// blocks the caller's lock.
        /// </summary>
        private Task NotifyClientSettings(string name, object from, object to)
        {
            return Task.Run(() => CommandRouter.Get<IClientAnnunciator>()?.SendMessage(
                new SettingsChangedMessage(ContractManager.GetImplementedContract(this),
                new List<Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator.ChangedSettings>(){
                    new ChangedSettings(new SettingsName("ICollaborationTouchpad." + name), from, to) })));
        }

        /// <summary>
        /// Returns at once and handles the notification on a thread pool task. Each handler runs
        /// under _Lock, so handlers do not overlap each other or device initialization. Unknown
        /// event ids are only logged.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            Task.Run(() =>
            {
                lock (_Lock)
                {
                    _Logger.Info(string.Format("Received notification {0}, {1}", eventId, eventType));
                    if (BiosAlertEvent.OnEvent == eventId)
                    {
                        HandleBiosAlertEvent(eventType, args);
                    }
                    else if (VoipAppsEvent.OnMeetingStateChanged == eventId)
                    {
                        HandleVoipMeetingStateChanged(eventType, args);
                    }
                    else if (VoipAppsEvent.OnButtonPressed == eventId)
                    {
                        HandleVoipButtonPressed(eventType, args);
                    }
                    else if (VoipAppsEvent.OnButtonVisibilityChanged == eventId)
                    {
                        HandleButtonVisibilityChanged(eventType, args);
                    }
                    else if (VoipAppsEvent.OnChatMessageStateChanged == eventId)
                    {
                        HandleChatMessageStateChanged(eventType, args);
                    }
                }
            });
        }

        /// <summary>
        /// Debounces ambient-light BIOS alerts. Each alert stops and disposes any pending timer and
        /// starts a new one, and only the most recent event type is stored, so InitializeTimedEvent
        /// acts once on the last alert of a burst.
        /// </summary>
        private void HandleBiosAlertEvent(string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info("HandleBiosAlertEvent: " + eventType);

            if (_DelayALSTimer != null)
            {
                _DelayALSTimer.Stop();
                _DelayALSTimer.Dispose();
            }

            // delay for ALS, to wait StatusChange message up to 2 seconds
            if (string.IsNullOrEmpty(_ALSEventType))
            {
                // First alert ever: no Interval is set, so the timer keeps the System.Timers.Timer
                // default of 100 ms. AutoReset false makes it fire once.
                _DelayALSTimer = new System.Timers.Timer();
                _DelayALSTimer.Elapsed += new ElapsedEventHandler(InitializeTimedEvent);
                _DelayALSTimer.Enabled = true;
                _DelayALSTimer.AutoReset = false;
            }
            else
            {
                // Later alerts wait 2000 ms. Example: alerts at 0 s and 1 s (both after the first)
                // leave one timer that fires at 3 s with the second event type.
                _DelayALSTimer = new System.Timers.Timer();
                _DelayALSTimer.Interval = 2000;
                _DelayALSTimer.Elapsed += new ElapsedEventHandler(InitializeTimedEvent);
                _DelayALSTimer.Enabled = true;
                _DelayALSTimer.AutoReset = false;
            }

            // Stored after the timer is created. The timer reads the field only when it fires, so
            // it sees this value or a newer one.
            _ALSEventType = eventType;
        }

        /// <summary>
        /// Sends the session telemetry on a background task so the notification handler is not held
        /// up.
        /// </summary>
        private void SendTelemetrySessionInfo(string sessionInfo)
        {
            Task.Run(() =>
            {
                List<KeyValuePair<string, string>> telemetryValues = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("SessionInfo", sessionInfo)
                        };
                CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(new EventTag("CTP-SessionInfo"), telemetryValues));
            });
        }

        /// <summary>
        /// Maps a VoIP meeting state to a device state. Active and Paused activate the device and
        /// send session telemetry when activation succeeds. Ended, Closed and Absent deactivate it,
        /// and Absent may also show the discoverability toast. The received state is always stored
        /// at the end.
        /// </summary>
        private void HandleVoipMeetingStateChanged(string eventType, IReadOnlyList<NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                var data = args[0].Value as MeetingStateEventArgs;
                if (data != null)
                {
                    _Logger.Info(string.Format("HandleVoipMeetingStateChanged: app = {0}: state = {1}", data.Provider, Enum.GetName(typeof(MeetingState), data.State)));

                    switch (data.State)
                    {
                        case MeetingState.Active:
                            if (_CTPAgentWrapper.Activate(CTPState.ACTIVATED))
                            {
                                // An Active state following Paused sends no telemetry, so a
                                // resumed meeting is not counted as a new session. An undefined
                                // provider name becomes an empty string.
                                if (_MeetingState != MeetingState.Paused)
                                {
                                    SendTelemetrySessionInfo(Enum.GetName(typeof(VoipAppProvider), data.Provider) ?? "");
                                }
                            }
                            break;
                        // A paused meeting keeps the device in temporary activation, and telemetry
                        // marks it with the "-unpaired" suffix.
                        case MeetingState.Paused:
                            if (_CTPAgentWrapper.Activate(CTPState.ACTIVATED_TEMPORARY))
                            {
                                SendTelemetrySessionInfo(Enum.GetName(typeof(VoipAppProvider), data.Provider) + "-unpaired");
                            }
                            break;
                        // Deactivation is requested for all three end states, without checking the
                        // wrapper's result.
                        case MeetingState.Ended:
                        case MeetingState.Closed:
                        case MeetingState.Absent:
                            _CTPAgentWrapper.Activate(CTPState.DEACTIVATED_NO_ACTIVE_MEETING);

                            var state = _IVoipApps.GetVoipAppState();
                            // Only an Absent state whose provider is listed with app state
                            // Uninitialized, Absent or Paused leads on to the discoverability
                            // check.
                            if (data.State == MeetingState.Absent && state.TryGetValue(data.Provider, out var appState))
                            {
                                if (appState == VoipAppState.Uninitialized ||
                                    appState == VoipAppState.Absent || 
                                    appState == VoipAppState.Paused)
                                {                                
                                    // Also requires the feature switch on and the device not
                                    // turned off by tablet mode.
                                    if ((bool)Settings.State.GetValue() &&
                                        _State != State.TabletMode_off)
                                    {
                                        // MinValue means no toast has been shown yet. Otherwise
                                        // more than 3 days must have passed since the last one.
                                        // ShowDiscoverabilityToast applies its own limits after
                                        // this.
                                        if ((DateTime)PersistentSettings.DiscoverabilityDisplayTime == DateTime.MinValue || (DateTime.Now - (DateTime)PersistentSettings.DiscoverabilityDisplayTime > DiscoverabilityTimeSpan))
                                        {
                                            ShowDiscoverabilityToast();
                                        }
                                    }
                                }                                
                            }
                            break;
                    }

                    // Stored even when activation failed, so the Paused check above always
                    // compares with the previous notification.
                    _MeetingState = data.State;
                }
            }
        }

        /// <summary>
        /// Mirrors a button's on or off state from the VoIP app onto the device light. Arguments of
        /// another type are ignored.
        /// </summary>
        private void HandleVoipButtonPressed(string eventType, IReadOnlyList<NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                var data = args[0].Value as ButtonPressEventArgs;
                if (data != null)
                {
                    _Logger.Info(string.Format("HandleVoipButtonPressed: app = {0}: id ={1}: state = {2}",
                        data.Provider, data.ButtonId, data.On));
                    _CTPAgentWrapper.SetButtonLight(data.ButtonId, data.On);
                }
            }
        }

        /// <summary>
        /// Makes the chat button breathe while the app reports an unread chat message and stops it
        /// otherwise.
        /// </summary>
        private void HandleChatMessageStateChanged(string eventType, IReadOnlyList<NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                var data = args[0].Value as ChatMessageEventArgs;
                if (data != null)
                {
                    _Logger.Info(String.Format("HandleChatMessageStateChanged: app = {0}: Available: {1}", data.Provider, data.NewChatMessage));
                    _CTPAgentWrapper.SetButtonBreathing(ButtonID.Chat, data.NewChatMessage);
                }
            }
        }

        /// <summary>
        /// Shows or hides a device button to match the VoIP app's button visibility.
        /// </summary>
        private void HandleButtonVisibilityChanged(string eventType, IReadOnlyList<NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                var data = args[0].Value as ButtonVisibiltyEventArgs;
                if (data != null)
                {
                    _Logger.Info(string.Format("HandleButtonVisibilityChanged: app = {0}: id ={1}: state = {2}",
                        data.Provider, data.ButtonId, data.Visible));
                    _CTPAgentWrapper.SetButtonVisible(data.ButtonId, data.Visible);
                }
            }
        }

        /// <summary>
        /// Timer handler that applies the debounced ALS event under _Lock. It reads brightness
        /// before and after, stores the new level in PersistentSettings, and notifies clients when
        /// the level changed.
        /// </summary>
        private void InitializeTimedEvent(Object sender, ElapsedEventArgs e)
        {
            lock (_Lock)
            {
                string nEventType = _ALSEventType;
                // Taken before any change, so the notification below can report old and new
                // values.
                LedBrightnessLevel oBrightnessLLevel = GetCTPBrightnessLevel();

                // check if Keyboard is backlight Off/Low => set Ctp Off(<375)/Low(>375)
                if (String.Compare(_CurrentAlsStatus, AlsStatusChangeDark, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Runs only when the previous ALS level was Dark. The two lux-below-threshold
                    // status events set Off, and any other event sets Low first. Example: the
                    // previous level is Dark and the new event is AlsStatusChange_Bright, so Low
                    // is written here and High below, and the device ends at High.
                    if ((String.Compare("StatusChange." + Enum.GetName(typeof(StatusChangeEventCode), StatusChangeEventCode.LuxbelowThreshold_6B4), nEventType, StringComparison.OrdinalIgnoreCase) == 0) ||
                       (String.Compare("StatusChange." + Enum.GetName(typeof(StatusChangeEventCode), StatusChangeEventCode.LuxbelowThreshold_0LUXDisableALSPLS_6BE), nEventType, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.Off);
                    }
                    else
                    {
                        _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.Low);
                    }
                }

                // Bright and Normal set High and Med and record the new level. Event types
                // matching none of the three names change only what the Dark block above set.
                if (String.Compare(AlsStatusChangeBright, nEventType, StringComparison.OrdinalIgnoreCase) == 0) // Ctp = High
                {
                    _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.High);
                    _CurrentAlsStatus = AlsStatusChangeBright;
                }

                if (String.Compare(AlsStatusChangeNormal, nEventType, StringComparison.OrdinalIgnoreCase) == 0) // Ctp = Middle
                {
                    _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.Med);
                    _CurrentAlsStatus = AlsStatusChangeNormal;
                }

                if (String.Compare(AlsStatusChangeDark, nEventType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // For Dark the keyboard backlight mode decides the level: Dark or Dim gives
                    // Off, any other mode gives Low.
                    KeyboardIlluminationCurrentState keyboardState = CommandRouter?.Get<IPowerManagement>()?.GetKeyboardIlluminationCurrentState();
                    if ((int)keyboardState.Mode == (int)KeyboardIlluminationCurrentMode.ModeDark || (int)keyboardState.Mode == (int)KeyboardIlluminationCurrentMode.ModeDim)
                    {
                        _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.Off);
                    }
                    else
                    {
                        _CTPAgentWrapper.SetCTPBrightness(LedBrightnessLevel.Low);
                    }

                    _CurrentAlsStatus = AlsStatusChangeDark;
                }

                // The level read back from the device is stored even though the write was not done
                // through SetCTPBrightnessLevel.
                LedBrightnessLevel nBrightnessLLevel = GetCTPBrightnessLevel();
                PersistentSettings.BrightnessLLevel = nBrightnessLLevel;
                if(oBrightnessLLevel != nBrightnessLLevel)
                {
                    NotifyClientSettings("BrightnessLevel", oBrightnessLLevel.ToString(), nBrightnessLLevel.ToString());
                }
            }
        }

        /// <summary>
        /// WMI event thread entry. It hands the refresh to a background task and returns without
        /// waiting.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void DeviceChange_EventArrived(object sender, EventArrivedEventArgs e)
        {
            DeviceChange_EventArrivedInternal(sender, e);
        }

        private Task DeviceChange_EventArrivedInternal(object sender, EventArrivedEventArgs e)
        {
            return Task.Run(() =>
            {
                // RefreshCTPDetachableState is async void, so this lock covers only the part
                // before its first await. The 1-second delayed reactivation there runs after the
                // lock is released.
                lock (_Lock)
                {
                    // use the detecting result to refresh ctp state
                    RefreshCTPDetachableState();
                }
            });
        }

        /// <summary>
        /// Compares device presence with the last initialize result. A newly present, uninitialized
        /// device is initialized and re-synced, and clients are told it appeared. A device that
        /// disappeared after a successful init is released, and clients are told. Non-detachable
        /// devices are ignored.
        /// </summary>
        private async void RefreshCTPDetachableState()
        {

            if (_CTPAgentWrapper.IsDetachable() == false)
            {
                // not support status update
                return;
            }

            bool isCtpPresent = IsCTPPresent();
            _Logger.Debug(string.Format("{0}, isCtpPresent:{1}, _InitializeResult:{2}",
                "RefreshCTPDetachableState", isCtpPresent, _InitializeResult));
            // For example, a device plugged in after activation returned NoCTP is present with a
            // non-Success result, so it takes this branch.
            if (isCtpPresent && _InitializeResult != InitializeResult.Success)
            {
                _Logger.Info("A CTP device has been connected");
                // initialize CTP
                if (InitializeResult.Success == Initialize() && _VoipAppsInitialized == false)
                {
                    _VoipAppsInitialized = _IVoipApps.Initialize();
                }

                // update CTP status as latest for initialize
                _CTPAgentWrapper.UpdateCTPState();
                // These steps run whatever Initialize returned. The state update and click mode
                // are reapplied here even though Initialize already set the click mode on success.
                _CTPAgentWrapper.SetClickMode(Convert.ToBoolean((bool)PersistentSettings.ButtonDoubleTap) ? ClickMode.DoubleClickEnabled : ClickMode.NoClick, DoubleTapInterval);

                // notify client
                NotifyClientSettings("IsCTPPresent", false.ToString(), true.ToString());

                // update state when voipApp has an active or paused meeting.
                if (_IVoipApps.GetMeetingState() == MeetingState.Active || _IVoipApps.GetMeetingState() == MeetingState.Paused)
                {
                    // Waits 1 second before activation. The meeting state is read again
                    // afterwards, so a change during the wait is taken into account.
                    await Task.Delay(new TimeSpan(0, 0, 0, 1));   // add a delay for the next scan with ctpAgent module
                    _CTPAgentWrapper.Activate((_IVoipApps.GetMeetingState() == MeetingState.Active) ?
                        CTPState.ACTIVATED : CTPState.ACTIVATED_TEMPORARY);

                    // light up buttons which are "light On" or "light Off but visible"
                    foreach (var button in _IVoipApps.GetButtonsState())
                    {
                        // Restores each button's light and visibility from the VoIP app's current
                        // button state.
                        _CTPAgentWrapper.SetButtonLight(button.Key, button.Value.On);
                        _CTPAgentWrapper.SetButtonVisible(button.Key, button.Value.Visible);
                    }
                }
            }
            else if (!isCtpPresent && _InitializeResult == InitializeResult.Success)
            {
                // Only releases the device. The VoIP apps stay initialized, so a reconnect skips
                // their initialization because the flag is still true.
                _Logger.Info("A CTP device has been disconnected");
                Uninitialize();

                //notify client
                NotifyClientSettings("IsCTPPresent", true.ToString(), false.ToString());
            }
        }

        /// <summary>
        /// Handles sleep and resume system events on a background task under _Lock. Only
        /// SleepResume events with a SleepStatus payload are acted on. Active resumes, and any
        /// other status suspends.
        /// </summary>
        private Task OnSystemEventTriggeredInternal(SystemEventType type, object payload)
        {
            return Task.Run(() =>
            {
                lock (_Lock)
                {
                    _Logger.Info($"{"OnSystemEventTriggered"} ({type} - {payload}) is triggered");
                    if (type == SystemEventType.SleepResume && payload is SleepStatus sleepStatus)
                    {
                        if (sleepStatus == SleepStatus.Active)
                        {
                            HandleSystemResume();
                        }
                        else
                        {
                            HandleSystemSuspend();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Listener entry point. It starts the internal task and does not wait for it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void OnSystemEventTriggered(SystemEventType type, object payload)
        {
            OnSystemEventTriggeredInternal(type, payload);
        }

        /// <summary>
        /// Subscribes to both hibernate and sleep/resume sources, so a device can see both kinds of
        /// suspend. Each handler is removed before it is added, so calling this twice leaves one
        /// subscription.
        /// </summary>
        private void StartMonitorSystemPowerEvent()
        {
            _Logger.Info("StartMonitorSystemPowerEvent");
            Hibernate.EventOccurred -= Hibernate_EventOccurred;
            Hibernate.EventOccurred += Hibernate_EventOccurred;
            SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
            SystemEventsListener.SystemEvent += OnSystemEventTriggered;
            SystemEventsListener.StartSleepResumeEventListener();
        }

        /// <summary>
        /// Detaches both power sources and closes the sleep/resume listener that
        /// StartMonitorSystemPowerEvent opened.
        /// </summary>
        private void StopMonitorSystemPowerEvent()
        {
            _Logger.Info("StopMonitorSystemPowerEvent");
            Hibernate.EventOccurred -= Hibernate_EventOccurred;
            SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
            SystemEventsListener.CloseSleepResumeEventListener();
        }

        /// <summary>
        /// Resume sequence, only while the plugin is Busy: reattach device-change handling, refresh
        /// presence, then for an initialized device reapply click mode and manual brightness,
        /// update device state, resync VoIP apps, wait 3 seconds, and reactivate for an active or
        /// paused meeting. As an async void method it returns to its caller at the first await.
        /// </summary>
        private async void HandleSystemResume()
        {
            if (PluginStateInfo != PluginStateInfo.Busy)
            {
                _Logger.Warn("HandleSystemResume, plugin does not activate yet.");
                return;
            }

            _Logger.Info("HandleSystemResume");

            // reattach device change event
            _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
            // HandleSystemSuspend detached this handler. RefreshCTPDetachableState on the next
            // line is not awaited, so the checks below can run before its delayed part finishes.
            _DeviceChangeWatcher.EventArrived += DeviceChange_EventArrived;

            // reset device as ctp present ctp module is initialized
            RefreshCTPDetachableState();

            // Only a successfully initialized device gets settings re-synced. NoCTP or failed
            // results stop here after the refresh.
            if (_InitializeResult != InitializeResult.Success)
            {
                _Logger.Warn($"{"HandleSystemResume"}, _InitializeResult: {_InitializeResult}, ignore HandleSystemResume.");
                return;
            }
            // re-sync settings to device
            _CTPAgentWrapper.SetClickMode(Convert.ToBoolean((bool)PersistentSettings.ButtonDoubleTap) ? ClickMode.DoubleClickEnabled : ClickMode.NoClick, DoubleTapInterval);

            // force to set brightness with off/low/high
            if(!(bool)PersistentSettings.AutoBrightness)
            {
                // In manual mode the stored level is written again, because the device is not
                // assumed to have kept it over suspend.
                SetCTPBrightnessLevel((LedBrightnessLevel)PersistentSettings.BrightnessLLevel);
            }

            // update ctp fw status.
            _CTPAgentWrapper.UpdateCTPState();

            // re-check voip app status
            _IVoipApps?.SyncUpVoipAppState();

            // give some time for voip app update status
            await Task.Delay(new TimeSpan(0, 0, 0, 3));   // add a delay for next schedule

            // update meeting state when the voipApp has an active or paused meeting.
            var meetingState = _IVoipApps.GetMeetingState();
            // The meeting state is read after the 3-second wait, so the VoIP apps have time to
            // report it.
            if (meetingState == MeetingState.Active || meetingState == MeetingState.Paused)
            {
                _CTPAgentWrapper.Activate(meetingState == MeetingState.Active ?
                    CTPState.ACTIVATED : CTPState.ACTIVATED_TEMPORARY);
            }
        }

        /// <summary>
        /// While the plugin is Busy, stops reacting to device changes during suspend by detaching
        /// the handler (the watcher keeps running) and puts the device in the suspend state.
        /// </summary>
        private void HandleSystemSuspend()
        {
            if (PluginStateInfo != PluginStateInfo.Busy)
            {
                _Logger.Warn("HandleSystemSuspend, plugin does not activate yet.");
                return;
            }

            _Logger.Info("HandleSystemSuspend, detach device change event and set DEACTIVATED_SYSTEM_SUSPEND");
            // detach device change event
            _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;

            //deactivate for hibernation
            _CTPAgentWrapper.Activate(CTPState.DEACTIVATED_SYSTEM_SUSPEND);
        }

        /// <summary>
        /// Toast service callback giving the id of a toast that was added. Storing it by friendly
        /// name lets the next toast of that name replace it. The lock is the one the button task
        /// holds while it reads this dictionary.
        /// </summary>
        public void OnNotificationResponse(string contractName, string friendlyName, string notificationId)
        {
            var toastResponse = $"OnNotificationResponse: contractName = {contractName}, friendlyName = {friendlyName}, notificationId = {notificationId}";
            _Logger.Info(toastResponse);
            lock (_NotificationIdLock)
            {
                _NotificationIdDic[friendlyName] = notificationId;
            }
        }

        /// <summary>
        /// Only logs the acknowledgment. No state changes.
        /// </summary>
        public void OnNotificationOperationAcknowledged(string notificationId, string operationType)
        {
            var toastResponse = $"OnNotificationOperationAcknowledged: notificationId = {notificationId}, operationType = {operationType}";
            _Logger.Info(toastResponse);
        }
    }

}

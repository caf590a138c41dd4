/*
 * Runs a presence-detection plugin that, on start, checks platform and sensor support, loads
 * persisted settings and subscribes to power, session and monitor events. On activation it
 * notifies OnActivated subscribers and applies first-launch defaults. The ProximityPluginState
 * setter keeps the notifying filter in step with the plugin state: it edits notifyingList and then
 * re-applies the filter built from that list. Platform, ClientServiceName and
 * ClientApplicationName are static, so every instance in the process shares them.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor
{
    #region namespace

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Threading.Tasks;
    using Torritix.Obviria.Configuration;
    using Torritix.Enterprise.Client.Framework.Contract;
    using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
    using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
    using Torritix.Enterprise.Client.Framework.Contract.Common;
    using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Torritix.Enterprise.Client.Framework.Notification;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute;
    using Torritix.Enterprise.Client.Framework.Settings;
    using Torritix.Obviria.Logger;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.Client.Framework.Interfaces.AgentEvents;
    using Microsoft.Win32;
    using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;

    #endregion namespace

    #region MetaData
    [PluginInfo("67AFC606-73E5-4178-B0D4-6AF115230BA1", "ProximitySensor", Version = "1.0", Description = "Torritix ExpressSign-in plugin that integrate with Torritix Optimizer.")]
    #endregion MetaData

    public sealed partial class ProximitySensor : Plugin<ProximitySensor>, IProximitySensor
    {
        /// <summary>
        /// Setting a new state first edits notifyingList and re-applies the notifying filter, and
        /// only then stores the state. On either dependency-failure state, settings-change and
        /// BIOS-alert events leave the list. On Enabled, BIOS-alert events are added back. Any
        /// other state re-applies the current list unchanged.
        /// </summary>
        public Contract.Common.PluginStateInfo ProximityPluginState
        {
            get => PluginStateInfo;
            set
            {
                if ((value.State == PluginState.SoftDependencyFailure)
                    || (value.State == PluginState.HardDependencyFailure))
                {
                    UnRegisterNotifyingEvent(SettingsNotification.ValueChanged);
                    UnRegisterNotifyingEvent(BiosAlertEvent.OnEvent);
                }
                else if (value.State == PluginState.Enabled)
                {
                    RegisterNotifyingEvent(BiosAlertEvent.OnEvent);
                }
                // The filter is rebuilt from notifyingList every time, so list edits made above
                // only take effect through this call.
                EnableNotifying(NotifyingActivationMode.RejectAll, new NotifyIncluding(notifyingList));
                PluginStateInfo = value;
            }
        }

        #region Protected

        /// <summary>
        /// Two handlers serve settings requests, one for proxy settings and one for the static
        /// plugin Settings with consent allowed.
        /// </summary>
        protected override Torritix.Enterprise.Client.Framework.Settings.SettingsRequestHandler[] CreateSettingsHandler()
        {

            return new Torritix.Enterprise.Client.Framework.Settings.SettingsRequestHandler[]
                {
                    new ProxySettingsHandler(ProxySettings.CreateProxySettings()),
                    new StaticSettingsHandler<Settings.Settings>(allowConsent: true)
                };
        }
        #endregion Protected

        #region Private Methods

        /// <summary>
        /// Used as the prefix of this plugin's log messages.
        /// </summary>
        internal string PluginIdentity
        {
            get => "Presence Detection";
        }

        internal string RalveZaAppName
        {
            get => "TorritixInc.RalveZa";
        }

        internal string SytaNixAppName
        {
            get => "TorritixInc.SytaNix";
        }

        internal bool IsServiceStoppedByUser { get; set; }

        private object settingChangeHandlerLock = new object();
        /// <summary>
        /// A HashSet, so registering an event twice leaves one entry and removing an absent event
        /// does nothing.
        /// </summary>
        private HashSet<Guid> notifyingList = new HashSet<Guid> { };
        internal string ServiceFullName { get; set; }
        internal Contract.ProximitySensor.ServiceType Service { get; set; }
        /// <summary>
        /// Static, so every instance reads the same platform value.
        /// </summary>
        internal static Contract.ProximitySensor.PlatformType Platform
        {
            get => _Platform.Value;
        }

        private const int _FidaOnBoardingToastDelay = 1;
        private const int _FidaOnBoardingToastMaxRetryCount = 30;
        private const int onlookerDetectionDelayValue = 1000;
        internal IClientAnnunciator clientAnnunciator;
        private System.Threading.Timer walSnoozeCallbackTimer;
        private System.Threading.Timer odSnoozeCallbackTimer;
        private DebugLogProvider _DebugLogProvider;
        private ManagementEventWatcher _registryWatcher;
        private readonly IWalkAwayMute _WalkAwayMuteHandler;

        internal SensorType SensorType
        {
            get => _SensorType.Value;

        }
        /// <summary>
        /// Static and overwritten by each constructor call, so the last constructed instance's
        /// agent service name wins.
        /// </summary>
        private static string ClientServiceName { get; set; }
        internal static string ClientApplicationName { get; set; }
        public event OnActivatedHandler OnActivated;

        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Uses the shared WalkAwayMuteHandler.Instance. The internal overload lets another
        /// IWalkAwayMute be passed in.
        /// </summary>
        public ProximitySensor(IAgent agent)
            : this(agent, WalkAwayMuteHandler.Instance) { }

        internal ProximitySensor(IAgent agent, IWalkAwayMute walkAwayMute)
            : base(agent)
        {
            ClientServiceName = agent.ServiceName;
            _WalkAwayMuteHandler = walkAwayMute;
        }

        /// <summary>
        /// Unhandled exceptions anywhere in the AppDomain are only logged through
        /// CurrentDomain_UnhandledException. SetEssentials runs before Platform and SensorType are
        /// read below.
        /// </summary>
        protected override void OnStart()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            SetEssentials();

            // This sets HardDependencyFailure and logs, but does not return, so the sensor check
            // below still runs.
            if (Platform == PlatformType.Unsupported)
            {
                ProximityPluginState = Contract.Common.PluginStateInfo.HardDependencyFailure(DependencyFailCode.UnsupportedPlatform);
                _Logger.Info($"{PluginIdentity} - Platform type is {Platform}. This is an unsupported platform.");
            }

            // Without a sensor the plugin still starts when the host is RalveZa on a
            // SystemDataOnly platform; every other sensorless case ends in HardDependencyFailure.
            if (SensorType != SensorType.Unavailable || (ClientApplicationName == RalveZaAppName && SensorType == SensorType.Unavailable && Platform == PlatformType.SystemDataOnly))
            {
                    // The persistent settings file is saved before PersistentSettings is set from
                    // it, and both happen before any handler that reads PersistentSettings is
                    // registered.
                    SavePersistentSettingsFile();
                    SetPersistentSettings();

                    Storage.RegisterForEvent("{0C8444C4-22DF-4C24-86DE-0198B828DEEF}", OnPowerEvent);
                    Storage.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
                    // BIOS alerts are added to notifyingList before the filter is enabled from
                    // that list on the next line.
                    RegisterNotifyingEvent(BiosAlertEvent.OnEvent);
                    EnableNotifying(NotifyingActivationMode.RejectAll, new NotifyIncluding(notifyingList));
                    MonitorListener.EventOccurred += MonitorListener_EventOccurred;

                    // The monitor event listener starts only when the plugin's State setting is on
                    // at start time.
                    if (Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings.Settings.State.Value)
                        MonitorEventsListener.StartEventListener();
            }
            else
            {
                // Every case that fails the sensor check ends here, including a Unsupported
                // platform with no sensor. The state and logged values are the same as for the
                // platform check above.
                ProximityPluginState = Contract.Common.PluginStateInfo.HardDependencyFailure(DependencyFailCode.UnsupportedPlatform);
                _Logger.Info($"{PluginIdentity} - Sensor is unavailable. Plugin state is updated to {this.ProximityPluginState.State}.");
            }
        }

        /// <summary>
        /// Each monitor event is passed to ExternalSensors.HandleEnableWithExternalMonitor without
        /// looking at the event arguments.
        /// </summary>
        private void MonitorListener_EventOccurred(object sender, EventArgs e)
        {
            ExternalSensors.HandleEnableWithExternalMonitor();
        }

        private void RegisterNotifyingEvent(Guid notifyingEvent)
        {
            notifyingList.Add(notifyingEvent);
        }

        private void UnRegisterNotifyingEvent(Guid notifyingEvent)
        {
            notifyingList.Remove(notifyingEvent);
        }

        /// <summary>
        /// On lock or logoff, LAD dimmed recording stops, but only when the persisted internal
        /// sensor type is one of the two look-away types. Every other reason is only logged.
        /// </summary>
        private void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            SessionChangeEventArgs sessionChange = e as SessionChangeEventArgs;
            _Logger.Info($"{PluginName} -  session state value {sessionChange.EventName}.");

            var sessionChangeEnumValue = sessionChange.Description.Reason;

            if (sessionChangeEnumValue == SessionChangeEventType.SessionLock || sessionChangeEnumValue == SessionChangeEventType.SessionLogoff)
            {
                {
                    // This reads the persisted internal sensor type, not the SensorType property.
                    if ((SensorType)PersistentSettings.InternalSensorType == SensorType.FIDAORLookAwayDetection || (SensorType)PersistentSettings.InternalSensorType == SensorType.LookAwayDetection)
                    {
                        Notifications.LookAwayDetection.LADDimmedRecorder.StopRecording();
                    }
                }
            }
            else
            {
                _Logger.Info($"{ PluginName} -  Session state value { sessionChange.Description.Reason}.");
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _Logger.Error($"{PluginIdentity} -  Unhandled exception occurred {e.ExceptionObject}");
        }

        /// <summary>
        /// For resume and suspend, when State is on, the external ToF sensor follows the wake
        /// setting: it is enabled if the setting is on and disabled if it is off. With State off,
        /// suspend disables the sensor and resume leaves it unchanged. All other power statuses are
        /// only logged.
        /// </summary>
        private void OnPowerEvent(object sender, EventManagerArgs e)
        {
            PowerBroadcastEventArgs p = e as PowerBroadcastEventArgs;

            switch (p.Status)
            {
                case PowerBroadcastStatusChange.ResumeAutomatic:
                    _Logger.Info($"{PluginIdentity} -  power state value {p.Status}.");
                    if (Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings.Settings.State.Value)
                    {
                        if (Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container.ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled())
                        {
                            ExternalSensors.EnableExternalToFSensor();
                        }
                        else
                            ExternalSensors.DisableExternalToFSensor();
                    }
                    break;
                case PowerBroadcastStatusChange.Suspend:
                    _Logger.Info($"{PluginIdentity} -  power state value {p.Status}.");
                    if (Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings.Settings.State.Value)
                    {
                        if (Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container.ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled())
                        {
                            ExternalSensors.EnableExternalToFSensor();
                        }
                        else
                            ExternalSensors.DisableExternalToFSensor();
                    }
                    else
                        ExternalSensors.DisableExternalToFSensor();
                    break;
                default:
                    _Logger.Info($"{PluginIdentity} -  power state value {p.Status}.");
                    break;
            }
        }
        protected override void OnActivate()
        {
            try
            {
                // An AggregateException with any inner exception that IsIntelErrorException
                // accepts is caught in the first clause. Every other exception is logged and
                // rethrown.
                OnActivating();
            }
            catch (AggregateException ae) when (ae.InnerExceptions.Any(x => IsIntelErrorException(x)))
            {
                _Logger.Warn($"OnActivate() Failed to excute Intel command and change plugin to SoftDependencyFailure!!", ae);

                // The fail code is taken from the persisted service type with reason
                // ServiceUnavailable. The return that follows skips the OnActivated handlers and
                // the first-launch steps.
                FailCodeMapper.ServiceFailCode((Contract.ProximitySensor.ServiceType)PersistentSettings.ServiceType, FailReason.ServiceUnavailable);

                return;
            }
            catch (Exception ex)
            {
                _Logger.Error($"OnActivate() Failed to activate due to {ex.GetType()}!!", ex);
                throw;
            }

            // Handlers run only when PluginStateInfo equals Busy. Each delegate from
            // GetInvocationList is called in its own try block, so a handler that throws is logged
            // and the remaining handlers still run.
            Task.Run(() =>
            {
                if (OnActivated != null && PluginStateInfo == PluginStateInfo.Busy)
                    foreach (OnActivatedHandler handler in OnActivated.GetInvocationList())
                    {
                        try
                        {
                            handler();
                        }
                        catch (Exception ex)
                        {
                            _Logger.Warn($"OnActivated() Exception occurred!!", ex);
                        }
                    }
            }).ContinueWith((t) =>
             {
                 // ContinueWith without options runs after the handler task however it ended, so
                 // these steps also run when there are no handlers or the state is not Busy.
                 if (Platform == PlatformType.SystemDataOnly)
                 {
                     if (SensorType == SensorType.LookAwayDetection ||
                         SensorType == SensorType.FIDAORLookAwayDetection)
                     {
                         SetSafeScreenMatadata();
                     }
                 }


                 // IsFirstLaunch is cleared here, so this block runs once per persisted settings
                 // file. It turns the State setting off and, for a LookAwayDetection internal
                 // sensor, also turns privacy off.
                 if (PersistentSettings.IsFirstLaunch)
                 {
                     if ((SensorType)PersistentSettings.InternalSensorType == SensorType.LookAwayDetection)
                         ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(false);

                     Settings.Settings.State.Value = false;
                     PersistentSettings.IsFirstLaunch = false;
                 }
             });
        }
        #endregion Public Methods
    }
}

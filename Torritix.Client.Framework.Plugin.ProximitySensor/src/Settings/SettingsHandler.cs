/*
 * Validates and applies changes to the proximity sensor plugin's settings, gating each change on a
 * Windows service reached through ProximitySensorConfiguration.WindowsServiceManager.
 * ValidateStateValue is the main path: it saves or restores the privacy choice and calls
 * ChangeServiceStates to start, restart or stop the service. It then rebuilds or tears down the
 * configuration container, external sensors and monitor event listener. Snooze changes toggle walk
 * away lock and a scheduler event, and SnoozeTimerCallback clears the snooze and sends a
 * settings-changed message to the UI. Failures come back as Result values, and DeActivatePlugin
 * resets State and SnoozeTimer when the service cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Mapper;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.UwpNotifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings
{
    /// <summary>
    /// Stateless apart from IsServiceRecovered; every member works on the shared
    /// Plugin&lt;ProximitySensor&gt;.Instance, the persisted settings and the service manager, so
    /// calls are not isolated from one another.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class SettingsHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingsHandler));
        /// <summary>
        /// Within this class it is only cleared: before a service start in ChangeServiceStates, and
        /// after ValidateStateValue reads it as true. A true value when the service is found
        /// running is logged as a completed handshake; false is logged as an error but does not
        /// stop the enable path.
        /// </summary>
        internal static bool IsServiceRecovered { get; set; } = false;
        
        /// <summary>
        /// Returns Success when the requested feature state is already in effect or has been
        /// applied, and a failure Result otherwise; value true enables the feature and false
        /// disables it.
        /// </summary>
        public static Result ValidateStateValue(bool value)
        {
            _Logger.Info($"Entering ValidateStateValue with change value as: {value}");

            try
            {
                // If the service is not available at all, control skips to the end of the method,
                // which deactivates the plugin and reports ServiceUnavailable.
                if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceAvailable())
                {
                    _Logger.Info($"Current State value: {Settings.State.Value}");

                    // Early success needs no service action: value true and State already true, or
                    // both false with the service not running. Both false with the service still
                    // running goes on, so the service gets stopped.
                    if (value.Equals(Settings.State.Value) && (value || !ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning()))
                    {
                        return SettingsChangeResult.Success();
                    }

                    if (!Convert.ToBoolean(value))
                    {
                        // The current privacy choice is stored and flushed only for the
                        // HumanPresenceSensorPlugin type, so the enable path at 103 can restore it
                        // later.
                        if ((SensorType)PersistentSettings.InternalSensorType == SensorType.HumanPresenceSensorPlugin)
                        {
                            PersistentSettings.PrivacyEnabled =
                                ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.GetPrivacyEnabled()
                                    ? (ConfigValue<SettingsValueType>)SettingsValueType.SetToTrue
                                    : (ConfigValue<SettingsValueType>)SettingsValueType.SetToFalse;

                            ConfigManager.Flush(typeof(PersistentSettings));
                        }

                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Attempting to enable the privacy.");
                        ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(false);
                    }

                    // ChangeServiceStates returns true only when it actually started, restarted or
                    // stopped the service; false means nothing changed or the change failed, and
                    // both lead to the failure result further down.
                    if (ChangeServiceStates(value))
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Attempting to change the setting State with {value} succeeded.");

                        // Disable succeeded: the external ToF sensor, the container and the event
                        // listener are released, and the method returns before any enable work
                        // runs.
                        if (!Convert.ToBoolean(value))
                        {
                            ExternalSensors.DisableExternalToFSensor();
                            ProximitySensorConfiguration.DisposeContainer();
                            MonitorEventsListener.CloseEventListener();
                            return SettingsChangeResult.Success();
                        }

                        // Configure runs after the service has started, so that the status read
                        // below and the HumanPresenceClient calls after it see the rebuilt
                        // configuration.
                        ProximitySensorConfiguration.Configure();

                        if ((PlatformType)PersistentSettings.PlatformType == PlatformType.UNKNOWN_RYZEN)
                        {
                            // On the UNKNOWN_RYZEN platform type the status check waits an extra
                            // two seconds on the calling thread.
                            Thread.Sleep(2000);
                        }

                        var serviceStatus = ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus();

                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Service status is returned as {serviceStatus}");

                        // Any status other than Running, including a pending state, counts as
                        // failure and deactivates the plugin.
                        if (serviceStatus == ServiceControllerStatus.Running)
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Service is in running state as the status is returned as {serviceStatus}");
                            if (IsServiceRecovered)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Service is ready as the listener event is received and the handshake is successful.");
                                IsServiceRecovered = false;
                            }
                            else
                            {
                                _Logger.Error("Service is not ready of recovered to create a handshake with application.");
                            }
                            // The steps below must run after RetainUserOrDefaultSettings, because
                            // they set privacy, the ToF sensor and listeners on top of the
                            // retained settings.
                            Plugin<ProximitySensor>.Instance.RetainUserOrDefaultSettings();

                            // NetworkSensorPlugin always gets SetPrivacyEnabled(true).
                            // HumanPresenceSensorPlugin gets it only if the value saved at 50 was
                            // SetToTrue; otherwise privacy is left as it is.
                            if ((SensorType)PersistentSettings.InternalSensorType == SensorType.NetworkSensorPlugin)
                            {
                                ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(true);
                            }
                            else if ((SensorType)PersistentSettings.InternalSensorType == SensorType.HumanPresenceSensorPlugin &&
                                ((SettingsValueType)PersistentSettings.PrivacyEnabled) == SettingsValueType.SetToTrue)
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Attempting to disable the privacy.");
                                ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(true);
                            }

                            // Only the CO and Dual categories drive the external ToF sensor, and
                            // it follows the wake setting. For example, Dual with wake disabled
                            // calls DisableExternalToFSensor.
                            if((SensorCategory)PersistentSettings.SensoryCategory == SensorCategory.CO || 
                                (SensorCategory)PersistentSettings.SensoryCategory == SensorCategory.Dual)
                            {
                                if (ProximitySensorConfiguration.HumanPresenceClient.WakeSettings.GetIsEnabled())
                                {
                                    ExternalSensors.EnableExternalToFSensor();
                                }
                                else
                                {
                                    ExternalSensors.DisableExternalToFSensor();
                                }
                            }

                            // The task is not awaited: Success is returned while external monitor
                            // handling may still be running, and any exception it throws is not
                            // seen here.
                            Task.Run(() => ExternalSensors.HandleEnableWithExternalMonitor());
                        
                            MonitorEventsListener.StartEventListener();

                            return SettingsChangeResult.Success();
                        }
                        else
                        {
                            // Service started but not Running: State and SnoozeTimer are reset
                            // through DeActivatePlugin before the failure is returned.
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is not running.");

                            //Attempt de-activation of plugin.
                            DeActivatePlugin($"Service is not in running state. Current status of service: {serviceStatus}");

                            return FailCodeMapper.ServiceFailResult(
                                PersistentSettings.ServiceType,
                                Constants.ChangeResultFailReason.PresenceDetectionOperationFailed,
                                new DisplayableValue<string>(
                                    Plugin<ProximitySensor>.Instance.ServiceFullName +
                                    " is not running when feature state is attempted to be enabled."));
                        }
                    }

                    //Default setting of preferences.
                    if (!Convert.ToBoolean(value) && ((SensorType)PersistentSettings.InternalSensorType == SensorType.NetworkSensorPlugin))
                    {
                        // Reached when ChangeServiceStates returned false. For a disable request
                        // on NetworkSensorPlugin, privacy is set back to true before the failure
                        // result is returned.
                        ProximitySensorConfiguration.HumanPresenceClient.ApplicationSettings.SetPrivacyEnabled(true);
                    }

                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Feature state change value: {value} not changed.");
                   
                    return FailCodeMapper.ServiceFailResult(
                        PersistentSettings.ServiceType,
                        Constants.ChangeResultFailReason.PresenceDetectionOperationFailed,
                        new DisplayableValue<string>(
                            Plugin<ProximitySensor>.Instance.ServiceFullName +
                            " is not running when feature state is attempted to be enabled."));
                }
            }
            catch (Exception e)
            {
                // An exception anywhere in the steps above is logged and mapped to
                // PresenceDetectionSetOptionsError; DeActivatePlugin is not called on this path.
                _Logger.Error("Some error occurred while attempting to change the state values.", e);
                return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, Constants.ChangeResultFailReason.PresenceDetectionSetOptionsError);
            }

            //Attempt de-activation of plugin.
            DeActivatePlugin("Service is unavailable.");

            return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, Constants.ChangeResultFailReason.ServiceUnavailable);
        }

        /// <summary>
        /// Requires the service to be available and Running. A nonzero value starts a snooze by
        /// turning walk away lock off; zero ends it by unregistering the timer and turning lock
        /// back on.
        /// </summary>
        public static Torritix.Enterprise.Client.Framework.Contract.Result ValidateSnoozeValue(int value)
        {
            if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceAvailable())
            {
                if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() == ServiceControllerStatus.Running)
                {
                    if (value != 0)
                    {
                        // A snooze can start only while lock is enabled, so a second nonzero value
                        // during an active snooze fails with InvalidState, because lock is already
                        // off.
                        if (ProximitySensorConfiguration.HumanPresenceClient.LockSettings.GetIsEnabled())
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Lock Timer Value changing to {value}");

                            ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsEnabled(false);
                            // Lock is switched off before the timer is triggered, so the lock
                            // stays off for the snooze duration passed in value.
                            Plugin<ProximitySensor>.Instance.TriggerSnoozeTimer(SchedulerEventType.WALSnoozeTimer, value);
                        }
                        else
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Snooze Timer not changed as it is already set and/or Walk Away Lock value is false.");

                            return SettingsChangeResult.Fail(FailCode.InvalidState, new DisplayableValue<string>("Presence Detection Snooze Timer not changed as it is already set and/or Walk Away Lock value is false."));
                        }
                    }
                    else
                    {
                        // Zero when the stored SnoozeTimer is already zero means no snooze is
                        // active; this fails instead of re-enabling lock.
                        if (value.Equals(Settings.SnoozeTimer.Value))
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} -  Snooze Timer not changed as it is already set and/or Walk Away Lock value is false.");
                            return SettingsChangeResult.Fail(FailCode.InvalidState, new DisplayableValue<string>("Presence Detection Snooze Timer not changed as it is already set and/or Walk Away Lock value is false."));
                        }

                        // The pending snooze event is removed before lock is re-enabled, so that
                        // event cannot fire after the user has cancelled the snooze.
                        Plugin<ProximitySensor>.Instance.Scheduler.UnregisterEvent((int)SchedulerEventType.WALSnoozeTimer);

                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Lock Timer Value changing to {value}");

                        ProximitySensorConfiguration.HumanPresenceClient.LockSettings.SetIsEnabled(true);


                        // The UWP annunciator is notified only when the client application is the
                        // one named by SytaNixAppName.
                        if (ProximitySensor.ClientApplicationName.Equals(Plugin<ProximitySensor>.Instance.SytaNixAppName))
			            {
                            UwpClientNotifier.NotifyUwpClientAnnunciator("LockSettingsIsEnabled");
			            }
                    }
                }
                else
                {
                    return FailCodeMapper.ServiceFailResult(
                        PersistentSettings.ServiceType,
                        Constants.ChangeResultFailReason.ServiceStopped);
                }
            }
            else
            {
                return FailCodeMapper.ServiceFailResult(PersistentSettings.ServiceType, Constants.ChangeResultFailReason.ServiceUnavailable);
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Allows a child onlooker setting to change only while the user has Onlooker Detection
        /// enabled. It also checks that SafeScreen is supported when SafeScreen is the requested
        /// value.
        /// </summary>
        public static Result ValidateODChildSettingChange(object value)
        {
            if (!(bool)PersistentSettings.IsOnlookerEnabledByUser)
            {
                return SettingsChangeResult.Fail(
                    FailCode.ValidationFailed,
                    new DisplayableValue<string>(
                        "Cannot change setting when Onlooker Detection is false"));
            }

            // value must not be null: ToString is called outside the try. The comparison ignores
            // case, so "safescreen" and "SAFESCREEN" both take the support check.
            if (value.ToString().ToUpperInvariant().Equals(ODScreenEffect.SafeScreen.ToString().ToUpperInvariant()))
            {
                try
                {
                    // The support query is routed through the IPrivacy command; a false answer or
                    // any exception both produce ValidationFailed.
                    bool result = Plugin<ProximitySensor>.Instance.CommandRouter.Get<IPrivacy>().IsSetSafeScreenSupported();

                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Set Safe screen supported on the device: {result}.");

                    if (!result)
                    {
                        return SettingsChangeResult.Fail(
                            FailCode.ValidationFailed,
                            new DisplayableValue<string>(
                                "Cannot enable OD SafeScreen screen effect when BIOS parameter is not equal to 'Enabled'"));
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("Some error occurred while fetching IsSetSafeScreenSupported() from IPrivacy plugin.", e);
                    return SettingsChangeResult.Fail(
                        FailCode.ValidationFailed,
                        new DisplayableValue<string>(
                            "Some error occurred while trying to enable OD SafeScreen screen effect when BIOS parameter is not equal to 'Enabled'"));
                }
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Each member is a key into DependencySettingMap, so a dependency list passed to
        /// ValidateNBCPSettingChange is written in these names.
        /// </summary>
        public enum DependencySettings
        {
            Network,
            LookAwayDetect,
            OnlookerDetection
        }

        /// <summary>
        /// Maps each dependency to the plugin setting name read by SettingAvailable and the text
        /// used in the failure message. All three enum members have an entry.
        /// </summary>
        private static Dictionary<DependencySettings, DependencySettingDisplayData> DependencySettingMap { get; } = new Dictionary<DependencySettings, DependencySettingDisplayData>()
        {
            {DependencySettings.Network,
                new DependencySettingDisplayData(
                    "Network",
                    "The Network Plugin",
                    "enabled")},
            {DependencySettings.LookAwayDetect,
                new DependencySettingDisplayData(
                    "LookAwayDetect",
                    "Look Away Dim",
                    "enabled")},
            {DependencySettings.OnlookerDetection,
                new DependencySettingDisplayData(
                    "OnlookerDetection",
                    "Onlooker Detection",
                    "enabled")}
        };

        /// <summary>
        /// Checks dependencies in list order and reports only the first unavailable one. For
        /// example, [LookAwayDetect, OnlookerDetection] with both off yields "Look Away Dim must be
        /// enabled for this setting to be available." An empty list gives Success.
        /// </summary>
        public static Result ValidateNBCPSettingChange(object value, List<DependencySettings> dependencySettings)
        {
            // FirstOrDefault stops at the first failing entry, so later dependencies are not read
            // once one fails.
            DependencySettingDisplayData error = dependencySettings
                .Select(setting => DependencySettingMap[setting])
                .FirstOrDefault(setting => !SettingAvailable(setting.SettingName));

            if (error != null)
            {
                return SettingsChangeResult.Fail(
                    FailCode.ValidationFailed,
                    new DisplayableValue<string>(
                        error.DisplayName + " must be " + error.DisplayState + " for this setting to be available."));
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Accepts every value of walk away mute without checking the service or other settings.
        /// </summary>
        public static Result ValidateWalkAwayMuteChange(bool value)
        {
            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Start or stop service based on the state of the service and plugin.
        /// </summary>
        /// <param name="settingsPluginState">State of the plugin</param>
        /// <returns></returns>
        private static bool ChangeServiceStates(bool settingsPluginState)
        {
            // Enable request: a Stopped service is enabled if disabled and then started. Any other
            // status goes to the restart branch, which depends on the stored State.
            if (settingsPluginState)
            {
                if (ProximitySensorConfiguration.WindowsServiceManager.GetCurrentServiceStatus() == ServiceControllerStatus.Stopped)
                {
                    if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceDisabled())
                    {
                        ProximitySensorConfiguration.WindowsServiceManager.EnableService();
                    }

                    try
                    {
                        // Cleared before starting, so that only a later set of this property
                        // counts as recovery for this start.
                        IsServiceRecovered = false;
                        Task startServiceTask = ProximitySensorConfiguration.WindowsServiceManager.StartService();

                        // Wait blocks the caller until the start task ends. A fault inside the
                        // task is raised here as an AggregateException and caught by the general
                        // catch below, returning false.
                        startServiceTask.Wait();
                        // A fixed one second pause comes before IsServiceRunning, which decides
                        // the result, even when the task itself completed.
                        Thread.Sleep(1000);
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Action Task Status: {startServiceTask.Status}");

                        // After Wait returns, IsCompleted is always true, so RanToCompletion is
                        // the deciding condition.
                        if (startServiceTask.IsCompleted && startServiceTask.Status == TaskStatus.RanToCompletion)
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Current Service Name: {ProximitySensorConfiguration.WindowsServiceManager.ServiceController.ServiceName}");
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Current Service Status: {ProximitySensorConfiguration.WindowsServiceManager.ServiceController.Status}");

                            if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning())
                            {
                                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is started.");
                                return true;
                            }
                            else
                            {
                                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is not started.");
                                return false;
                            }
                        }
                        else
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Task status faulted or cancelled when attempting to stop {Plugin<ProximitySensor>.Instance.ServiceFullName}");
                            return false;
                        }
                    }
                    catch (System.ServiceProcess.TimeoutException e)
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Timeout exception occurred while attempting to perform this operation. Please restart DO service.", e);
                        return false;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Some error occurred when starting the {Plugin<ProximitySensor>.Instance.ServiceFullName}.", e);
                        return false;
                    }
                }
                else //Service has already been started but now plugin state has to be true as settingsPluginState = true.
                {
                    // Service not Stopped and stored State false: the service is restarted,
                    // stopped then started, so it comes up in step with the enabling plugin. With
                    // State already true nothing is done and false is returned.
                    if ((bool)Settings.State.GetValue() == false)
                    {
                        Task stopServiceTask = ProximitySensorConfiguration.WindowsServiceManager.StopService();

                        // The status is checked before Wait, because Wait on a task that is
                        // already faulted or cancelled would throw instead of returning false.
                        if (stopServiceTask.Status == TaskStatus.Faulted ||
                            stopServiceTask.Status == TaskStatus.Canceled)
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Task status faulted or cancelled when attempting to stop {Plugin<ProximitySensor>.Instance.ServiceFullName}");
                            return false;
                        }

                        stopServiceTask.Wait();

                        if (stopServiceTask.Status == TaskStatus.RanToCompletion)
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is stopped.");
                        }
                        else
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is not stopped.");
                            return false;
                        }

                        // Start is requested only after the stop task ran to completion; a stop
                        // that did not complete returns false and leaves the service as it is.
                        Task startServiceTask = ProximitySensorConfiguration.WindowsServiceManager.StartService();

                        if (startServiceTask.Status == TaskStatus.Faulted ||
                            startServiceTask.Status == TaskStatus.Canceled)
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Task status faulted or cancelled when attempting to start {Plugin<ProximitySensor>.Instance.ServiceFullName}.");
                            return false;
                        }

                        startServiceTask.Wait();

                        if (startServiceTask.Status == TaskStatus.RanToCompletion)
                        {
                            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is started.");
                            return true;
                        }
                        else
                        {
                            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is stopped.");
                            return false;
                        }
                    }

                    _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Service is already running. No action would be performed on changing the state.");
                    return false;
                }
            }
            else
            {
                // Disable request: only a running service is stopped. A stopped or disabled
                // service returns false, which ValidateStateValue treats as a failed change.
                if (ProximitySensorConfiguration.WindowsServiceManager.IsServiceRunning())
                {
                    Task stopServiceTask = ProximitySensorConfiguration.WindowsServiceManager.StopService();

                    if (stopServiceTask.Status == TaskStatus.Faulted ||
                        stopServiceTask.Status == TaskStatus.Canceled)
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Task status faulted or cancelled when attempting to stop {Plugin<ProximitySensor>.Instance.ServiceFullName}.");
                        return false;
                    }

                    // Same order as the restart path: an early fault or cancel is returned first,
                    // then Wait, then RanToCompletion decides success.
                    stopServiceTask.Wait();

                    if (stopServiceTask.Status == TaskStatus.RanToCompletion)
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is stopped.");
                    }
                    else
                    {
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {Plugin<ProximitySensor>.Instance.ServiceFullName} is not stopped.");
                        return false;
                    }

                    return true;
                }

                _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Service is already stopped or disabled. No action would be performed on changing the state.");
                return false;
            }
        }

        /// <summary>
        /// De-activation of plugin if it's unable to start/enable the service.
        /// </summary>
        /// <param name="reason">Reason to be passed.</param>
        private static void DeActivatePlugin(string reason)
        {
            _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - {reason}. Plugin state is updated to {Plugin<ProximitySensor>.Instance.ProximityPluginState}.");
            // SnoozeTimer is zeroed before State is cleared, so a deactivated plugin is never left
            // with an active snooze value.
            Settings.SnoozeTimer.SetValue(0);
            Settings.State.Value = false;
        }

        /// <summary>
        /// The signature matches the TimerCallback shape, and state is not read. The old snooze
        /// value is captured before the reset so the UI message can carry it.
        /// </summary>
        internal static void SnoozeTimerCallback(object state)
        {
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Disabling SnoozeTimer.");
            int snoozeTimerValue = Settings.SnoozeTimer.Value;
            Settings.SnoozeTimer.SetValue(0);
            SendSnoozeExpirationToGui(snoozeTimerValue);
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Toast notification is sent to UI on snooze expired.");
        }

        /// <summary>
        /// Sends one ChangedSettings entry for IProximitySensor.SnoozeTimer, holding the snooze
        /// value before the reset and the NoSnooze name. For example, a 30 minute snooze produces
        /// "30" and "NoSnooze".
        /// </summary>
        private static void SendSnoozeExpirationToGui(int snoozeTimerValue)
        {
            try
            {
                var message = new SettingsChangedMessage(
                    typeof(IProximitySensor),
                    new List<ChangedSettings>()
                    {
                        new ChangedSettings(
                            new SettingsName("IProximitySensor.SnoozeTimer"),
                            snoozeTimerValue.ToString(),
                            SnoozeTimers.NoSnooze.ToString())
                    });

                // Each send outcome is only logged; nothing is retried, and an outcome not listed
                // here falls through silently.
                switch (Plugin<ProximitySensor>.Instance.clientAnnunciator.SendMessage(message))
                {
                    case SendMessageResult.Success:
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Message is sent to UI about the expiration of snooze timer.");
                        break;

                    case SendMessageResult.NoListeners:
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No message is sent to UI as there are no active listeners.");
                        break;

                    case SendMessageResult.FailedToDispatch:
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No message is sent to UI as failed to dispatch by client.");
                        break;

                    case SendMessageResult.Error:
                        _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - No message is sent to UI as a failure occurred when trying to communicate to client.");
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in SendSnoozeExpirationToGui() method.", e);
            }
        }

        /// <summary>
        /// Immutable holder used only by DependencySettingMap. SettingName is the key looked up in
        /// PluginSettings; DisplayName and DisplayState form the failure text.
        /// </summary>
        private sealed class DependencySettingDisplayData
        {
            public string SettingName { get; }
            public string DisplayName { get; }
            public string DisplayState { get; }

            public DependencySettingDisplayData(
                string settingName,
                string displayName,
                string displayState)
            {
                SettingName = settingName;
                DisplayName = displayName;
                DisplayState = displayState;
            }
        }

        /// <summary>
        /// A setting is available only when it is not locked and its invariant value converts to
        /// true. A locked setting counts as unavailable even if its value is true.
        /// </summary>
        private static bool SettingAvailable(string name)
        {
            var item = Plugin<ProximitySensor>.Instance.PluginSettings.GetItem(new SettingsName(name));

            if (item.Metadata.IsLocked || !Convert.ToBoolean(item.Value.Invariant))
            {
                return false;
            }

            return true;
        }
    }
}

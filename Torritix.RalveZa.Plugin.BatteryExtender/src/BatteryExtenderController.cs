/*
 * Runs the battery extender feature. It first checks that the battery and power manager plugins
 * are usable, then derives a persona from battery table data through a native library, and applies
 * or restores power settings as the machine moves between AC and DC. Control enters through
 * ActivateBatteryExtender, through StartBatteryExtenderController and through scheduler events 200
 * (periodic rescan), 201 (dependency retry) and 202 (battery life monitor), which
 * SchedulerTimerExpired dispatches on a worker task. State shared across calls lives in
 * PersistentSettings: the retry count, the detected and override personas, the last persona
 * applied and the last power event ("AC" or "DC"). CheckPowerChangeCore compares these values so
 * that it acts only on a transition. Power management events and hibernate resume both lead to
 * CheckPowerChange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Scheduler;
using LorveVan;
using LorveVan.ManagementEvent;
using RalveZa.Environment.Extension;
using RalveZa.Plugin.BatteryExtender;
using Serialize.Linq.Nodes;

using BatteryExtenderPlugin = Torritix.Enterprise.Client.Framework.Plugin<RalveZa.Plugin.BatteryExtender.BatteryExtender>;

namespace RalveZa.Plugin.BatteryExtender
{
    /// <summary>
    /// Singleton class to Battery Extender Controller
    /// </summary>
    public sealed class BatteryExtenderController : IBatteryExtenderController
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BatteryExtenderController));
        /// <summary>
        /// Instance creates the controller on first access, and the default Lazy mode makes that
        /// creation thread-safe.
        /// </summary>
        private static Lazy<BatteryExtenderController> Lazy { get; } = new Lazy<BatteryExtenderController>(() => new BatteryExtenderController());
        /// <summary>
        /// The Library is created on first use, at the persona calculation in Start, so its static
        /// constructor and its native DLL check run only then.
        /// </summary>
        private ILibrary _Library => _LibraryInstance ?? (_LibraryInstance = new Library());
        private ILibrary _LibraryInstance;
        /// <summary>
        /// Guards registration so that repeated calls from ActivateBatteryExtender and Start do not
        /// attach the same handlers twice, which would make each power event run CheckPowerChange
        /// more than once.
        /// </summary>
        private bool _IsRegisterPowerEvent = false;

        /// <summary> Property which expose Current instance </summary>
        public static BatteryExtenderController Instance => Lazy.Value;

        // SchedulerEventID not allowed to be overrided
        private readonly int _SchedulerEventID = 200;
        private readonly int _SchedulerRetryEventID = 201;
        private readonly int _SchedulerBatteryLifeMonitorEventID = 202;
        /// <summary>
        /// Compared against BatteryLifePercent, which is a fraction between 0 and 1, so 0.4 means
        /// 40% charge.
        /// </summary>
        private static readonly double _PercentageToCheck = 0.4;
        public readonly ISetPersonaState _SetPersonaState = new SetPersonaState();
        public readonly ISystemPowerState _SystemPowerState = new SystemPowerState();
        public readonly IPersonaSettings _PersonaSettings = new PersonaSettings();
        private readonly Action<EventArrivedEventHandler> _AddPowerEventArrivedCallback = SystemPowerWatcher.AddEventArrivedCallback;
        private readonly Action<EventArrivedEventHandler> _RemovePowerEventArrivedCallback = SystemPowerWatcher.RemoveEventArrivedCallback;
        /// <summary>
        /// Reads the current charge as a fraction from 0 to 1.
        /// </summary>
        private static readonly Func<float> _GetBatteryLifePercent = () => SystemInformation.PowerStatus.BatteryLifePercent;
        /// <summary>
        /// Passed to the native library through setInstallFolder before every persona calculation.
        /// </summary>
        private static readonly string _PluginInstallFolder = System.IO.Path.Combine(Torritix.Enterprise.Client.Framework.Configuration.ApplicationData.InstallFolder, "Plugins", "BatteryExtender");

        public BatteryExtenderController()
        {
        }

        /// <summary>
        /// This function is used to handle dependency failure
        /// </summary>
        private void SetDependencyFailure(FailResult result)
        {
            _Logger.Error("Unable to start BatteryExtender");
            // Codes for an unsupported dependency become a hard failure and return at once. The
            // other listed codes, and any unknown code, become a soft failure that bumps the retry
            // counter and schedules a retry.
            switch (result.Code)
            {
                case FailCode.BatteryPluginNotAvailable:
                case FailCode.PluginSetupFailed:
                case FailCode.RuntimeExtensionPluginNotAvailable:
                    BatteryExtenderPlugin.Instance.SetPluginStateInfo(PluginStateInfo.SoftDependencyFailure(DependencyFailCode.BatteryPluginUnavailable, result.Reason.Invariant));
                    break;
                case FailCode.BatteryPluginNotSupported:
                case FailCode.RuntimeExtensionPluginNotSupported:
                    BatteryExtenderPlugin.Instance.SetPluginStateInfo(PluginStateInfo.HardDependencyFailure(DependencyFailCode.BatteryPluginNotSupported, result.Reason.Invariant));
                    // Returning here skips both the retry counter and the retry event, so a hard
                    // failure is not retried automatically.
                    return;
                default:
                    BatteryExtenderPlugin.Instance.SetPluginStateInfo(PluginStateInfo.SoftDependencyFailure(DependencyFailCode.BatteryPluginUnavailable, result.Reason.Invariant));
                    break;
            }
            // The counter persists across calls. Failures 1 to 5 each schedule a one-day retry;
            // from the sixth on, InitializeSchedulerForRetry switches to the periodic scan
            // instead.
            PersistentSettings.retryCount += 1;
            InitializeSchedulerForRetry(_SchedulerRetryEventID);
        }

        /// <summary> Run time enable of Battery Extender </summary>
        public void ActivateBatteryExtender()
        {
            // Activation is gated on both dependencies being usable. A failure is turned into
            // plugin state plus a possible retry.
            var readyToRunResult = ReadyToRun();
            if (SettingsChangeResultEx.IsFailed(readyToRunResult))
            {
                SetDependencyFailure((FailResult)readyToRunResult);
                return;
            }

            /*User can ENABLE Battery Extender feature from OFF state*/
            if (!IsSchedulerRunning(_SchedulerEventID))
            {
                // The periodic scan is registered only if it is missing, and InitializeScheduler
                // also drops any pending retry event.
                InitializeScheduler();
            }

            // Register power event
            RegisterPowerEvent();

            // Read registry settings to verify AC event missed while opt service restart
             CheckPowerChange();
        }

        /// <summary>
        /// Scheduler Timer event handler to Check power change and other events
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void SchedulerTimerExpired(object source, PluginSchedulerEventArgs e)
        {
            // The work runs on a thread-pool task so the scheduler callback returns immediately.
            // Exceptions are caught inside the task because nothing awaits it.
            Task.Run(() =>
            {
                try
                {
                    // Event 200 reruns the full start path, which rescans the persona. Event 201
                    // re-enters activation after a dependency failure, and event 202 re-evaluates
                    // the battery level. Any other ID is ignored.
                    if (e.ScheduledEvent.EventID == _SchedulerEventID)
                    {
                        StartBatteryExtenderController();
                    }
                    else if (e.ScheduledEvent.EventID == _SchedulerRetryEventID)
                    {
                        ActivateBatteryExtender();
                    }
                    else if (e.ScheduledEvent.EventID == _SchedulerBatteryLifeMonitorEventID)
                    {
                        TurnOnBatteryLifeMonitor();
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Failed to start SchedulerTimerExpired: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// This function sets config to monitor PowerManagementEvent and a scheduler is created to check battery extender settings periodically
        /// </summary>
        /// <returns>Returns true if everything initialized properly</returns>
        public bool StartBatteryExtenderController()
        {
            try
            {
                _Logger.Info("Starting BatteryExtender Controller");

                // User-driven run-time disable for battery extender
                bool batteryExtenderState = Settings.State.Value;
                // When the user has switched the feature off, nothing is touched and false is
                // returned.
                if (batteryExtenderState)
                {
                    var readyToRunResult = ReadyToRun();
                    if (SettingsChangeResultEx.IsFailed(readyToRunResult))
                    {
                        SetDependencyFailure((FailResult)readyToRunResult);
                        return false;
                    }

                    // Read registry settings to verify AC event missed while opt service restart
                    CheckPowerChange();

                    // A false result from Start is reported as PluginSetupFailed, which
                    // SetDependencyFailure treats as a soft failure with a retry.
                    if (!Start())
                    {
                        SetDependencyFailure(new FailResult(FailCode.PluginSetupFailed));
                        return false;
                    }

                    // The periodic scan is registered only after a successful start. Registering
                    // it also cancels a pending retry event.
                    InitializeScheduler();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to start BatteryExtenderController ", ex);
            }
            // False is returned both when the feature is off and after an exception.
            return false;
        }

        private void InitializeScheduler()
        {
            // The interval in days comes from BatteryExtenderConfig, whose getter passes 7 to Get.
            int checkIntervalInDays = BatteryExtenderConfig.PeriodicScanDayInterval;
            TimeSpan overtime = new TimeSpan(0, 0, 0);

            // A pending retry is removed once the periodic schedule takes over, so the retry and
            // the periodic scan are not both left registered.
            if (IsSchedulerRunning(_SchedulerRetryEventID))
            {
                BatteryExtenderPlugin.Instance.Scheduler.UnregisterEvent(_SchedulerRetryEventID);
            }

            BatteryExtenderPlugin.Instance.Scheduler.RegisterEveryNumberOfDaysEvent(_SchedulerEventID, checkIntervalInDays, overtime);
        }

        private void InitializeSchedulerForRetry(int eventId)
        {
            // retryCount has already been incremented by the caller, so values 1 to 5 schedule a
            // one-shot event 24 hours from local time. At 6 or more, the retry event is removed
            // and the periodic scan is registered instead.
            if (PersistentSettings.retryCount <= 5)
            {
                _Logger.Error("Plugin is not ready to run - retry in 24 hours");
                DateTime timeNow = DateTime.Now.AddDays(1);
                BatteryExtenderPlugin.Instance.Scheduler.RegisterOneTimeEvent(eventId, timeNow);
            }
            else
            {
                BatteryExtenderPlugin.Instance.Scheduler.UnregisterEvent(eventId);
                InitializeScheduler();
            }
        }

        private void InitializeSchedulerForBatteryLifeMonitor(int eventId, int checkIntervalInMinutes)
        {
            // Any earlier event with this ID is removed first, so only one monitor check is
            // pending. For example, 60 minutes makes it fire an hour from now, once.
            if (IsSchedulerRunning(eventId))
            {
                BatteryExtenderPlugin.Instance.Scheduler.UnregisterEvent(eventId);
            }
            DateTime timeNow = DateTime.Now.AddMinutes(checkIntervalInMinutes);
            BatteryExtenderPlugin.Instance.Scheduler.RegisterOneTimeEvent(eventId, timeNow);
        }

        /// <summary>
        /// Reports whether an event with this ID is registered. It scans the scheduler's events
        /// linearly, and null entries never match because of the null-conditional access.
        /// </summary>
        private bool IsSchedulerRunning(int eventId)
        {
            var currentScheduler = BatteryExtenderPlugin.Instance.Scheduler;
            foreach (var e in currentScheduler.GetEvents())
            {
                if (e?.EventID == eventId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function registers for power management and hibernate events
        /// </summary>
        private void RegisterPowerEvent()
        {
            // RegisterPowerEvent and UnregisterPowerEvent are symmetric: each acts only if the
            // flag shows the opposite state, so extra calls are no-ops.
            if (!_IsRegisterPowerEvent)
            {
                _AddPowerEventArrivedCallback(PowerManagementEventArrived);
                // Register for Hibernate event
                Hibernate.EventOccurred += Hibernate_EventOccurred;
                _IsRegisterPowerEvent = true;
            }
        }

        private void UnregisterPowerEvent()
        {
            if (_IsRegisterPowerEvent)
            {
                _RemovePowerEventArrivedCallback(PowerManagementEventArrived);
                // Unregister Hibernate event
                Hibernate.EventOccurred -= Hibernate_EventOccurred;
                _IsRegisterPowerEvent = false;
            }
        }

        /// <summary>
        /// This function is used to read battery data from the battery plugin, identify the persona type and set battery extender settings basing on
        /// persona type
        /// On successful execution of this function, remaining sequence after power event handling can begin and register for power event
        /// </summary>
        /// <returns>Returns true if everything initialized properly</returns>
        public bool Start()
        {
            string[] clusterIdValues = null;
            Persona currentPersona = Persona.None;

            try
            {
                RegisterPowerEvent();

                // When the battery plugin gives no table data, persona detection is skipped and
                // Start still returns true, so true does not mean a persona was computed.
                if ((clusterIdValues = GetBMUDataTableDiffs()) != null)
                {
                    // The version string picks the native algorithm. Any value other than "1" or
                    // "2" makes Start return false.
                    string version = (string)BatteryExtenderPlugin.Instance.CommandRouter.Get<ISettings>().GetValue("IBattery.Batman3Version");

                    _Library.setInstallFolder(_PluginInstallFolder);
                    switch (version)
                    {
                        case "1":
                            // The native result is cast straight to Persona, and the fixed size 8
                            // is passed rather than the array length.
                            currentPersona = (Persona)_Library.calculateClusterId(clusterIdValues, 8);
                            break;
                        case "2":
                            currentPersona = (Persona)_Library.calculateClusterIdV2(clusterIdValues, 8);
                            break;
                        default:
                            _Logger.Info($"BatteryExtenderController: batman3Version not available from Battery plugin.");
                            return false;
                    }

                    _Logger.Info($"{nameof(BatteryExtenderController)}: Settings identified: {currentPersona}");

                    // Exit if the identified persona has not changed
                    if (PersistentSettings.personaDetected == currentPersona)
                    {
                        // An unchanged persona returns early: no telemetry is sent, and the
                        // current settings and lastPowerEvent are kept.
                        return true;
                    }

                    try
                    {
                        // The telemetry reports the previous and new personas as their integer
                        // values. The ToString and Enum.Parse round trip yields the enum again,
                        // and Convert gives its number.
                        EventTag eventType = new EventTag("SmartPower-Persona");
                        List<KeyValuePair<string, string>> propertyList = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("ValueFrom", Convert.ToInt32(Enum.Parse(typeof(Persona), PersistentSettings.personaDetected.ToString())).ToString()),
                            new KeyValuePair<string, string>("ValueTo", Convert.ToInt32(Enum.Parse(typeof(Persona), currentPersona.ToString())).ToString()),
                        };
                        // A missing command router or telemetry service skips the send silently.
                        // Telemetry errors are caught so the new persona is still stored.
                        BatteryExtenderPlugin.Instance.CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(eventType, propertyList));
                    }
                    catch (Exception tex)
                    {
                        _Logger.Error($"{nameof(BatteryExtenderController)}: Exception in telemetry: ", tex);
                    }

                    // The persona is stored after telemetry so that ValueFrom uses the old one.
                    // lastPowerEvent is then forced to "AC", so on battery the following
                    // CheckPowerChange sees an AC-to-DC change and applies the new persona. On AC,
                    // nothing happens because the last event is not "DC".
                    PersistentSettings.personaDetected = currentPersona;

                    // Assume one has to go through a power change. Set the last power event to AC to initialize the state.
                    PersistentSettings.lastPowerEvent = "AC";

                    // Check if power state toggled and apply system settings
                    CheckPowerChange();
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to start BatteryExtenderController ", ex);
                // Failures in the native library, including a failed Library static constructor,
                // end up here and make Start return false.
                return false;
            }
        }

        private void Hibernate_EventOccurred(object sender, HibernateStatus status)
        {
            // Only a resume is handled. The power source may have changed during hibernation, and
            // the battery level may have dropped, so both are re-evaluated.
            if (status == HibernateStatus.Resume)
            {
                _Logger.Info($"Hibernate event occurs, {status}");
                CheckPowerChange();
                TurnOnBatteryLifeMonitor();
            }
        }

        /// <summary>
        /// Stop battery extender functionality and restore System settings to default
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // Unregister system power event.
            UnregisterPowerEvent();

            // Remove any pending battery life monitor event
            TurnOffBatteryLifeMonitor();

            // Reset the notified user flag
            PersistentSettings.notifiedUserOfPowerChange = false;

            // Restore Battery Extender settings
            RestoreBatteryExtenderSettings();

            // Always returns true. RestoreBatteryExtenderSettings catches its own exceptions.
            return true;
        }

        /// <summary>
        /// The battery plugin is checked first, then the power manager plugin, and the first
        /// failure is returned. For each plugin: null gives NotAvailable, Error gives NotSupported,
        /// Disabled gives NotAvailable, and otherwise a probe setting that comes back as an empty
        /// string gives NotSupported.
        /// </summary>
        private Result ReadyToRun()
        {
            try
            {
                IBattery BatteryPlugin = BatteryExtenderPlugin.Instance.CommandRouter.Get<IBattery>();
                if (BatteryPlugin == null)
                {
                    return new FailResult(FailCode.BatteryPluginNotAvailable);
                }

                var pluginState = BatteryPlugin.GetPluginState();
                switch (pluginState.State)
                {
                    case PluginState.Error:
                        return new FailResult(FailCode.BatteryPluginNotSupported, new DisplayableValue<string>(pluginState.Reason));
                    case PluginState.Disabled:
                        return new FailResult(FailCode.BatteryPluginNotAvailable, new DisplayableValue<string>(pluginState.Reason));
                    default:
                        // A null value is not equal to string.Empty and so passes. A non-string
                        // value makes the cast throw, which is caught below and reported as not
                        // available.
                        if ((string)BatteryExtenderPlugin.Instance.CommandRouter.Get<ISettings>().GetValue("IBattery.BMUData") == string.Empty)
                        {
                            _Logger.Info($"{nameof(BatteryExtenderController)}: battery plugin not supported");
                            return new FailResult(FailCode.BatteryPluginNotSupported);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"{nameof(BatteryExtenderController)}: battery plugin not available", ex);
                return new FailResult(FailCode.BatteryPluginNotAvailable);
            }

            try
            {
                IPowerManager PowerManagerPlugin = BatteryExtenderPlugin.Instance.CommandRouter.Get<IPowerManager>();
                if (PowerManagerPlugin == null)
                {
                    return new FailResult(FailCode.RuntimeExtensionPluginNotAvailable);
                }

                var pluginState = PowerManagerPlugin.GetPluginState();
                switch (pluginState.State)
                {
                    case PluginState.Error:
                        return new FailResult(FailCode.RuntimeExtensionPluginNotSupported, new DisplayableValue<string>(pluginState.Reason));
                    case PluginState.Disabled:
                        return new FailResult(FailCode.RuntimeExtensionPluginNotAvailable, new DisplayableValue<string>(pluginState.Reason));
                    default:
                        if ((string)BatteryExtenderPlugin.Instance.CommandRouter.Get<ISettings>().GetValue("IPowerManager.Settings.PlayingVideo") == string.Empty)
                        {
                            return new FailResult(FailCode.RuntimeExtensionPluginNotSupported);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"{nameof(BatteryExtenderController)}: runtime extension settings not available", ex);
                return new FailResult(FailCode.RuntimeExtensionPluginNotAvailable);
            }

            // A success after earlier failures asks for a plugin state reset and clears the
            // counter, so later failures count from 1 again.
            if (PersistentSettings.retryCount > 0)
            {
                BatteryExtenderPlugin.Instance.SetPluginStateInfo(PluginStateInfo.ResetRequested);
                PersistentSettings.retryCount = 0;
            }

            return new SuccessResult();
        }

        private string[] GetBMUDataTableDiffs()
        {
            // A null setting passes through as null, which Start treats as no table data.
            return (string[])BatteryExtenderPlugin.Instance.CommandRouter.Get<ISettings>().GetValue("IBattery.BMUDataTableDiffs");
        }

        /// <summary>
        /// This function evaluated power event arrived and sets battery extender settings basing on power info
        /// </summary>
        private void PowerManagementEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Only an EventType property equal to 10 triggers a power check. The loop stops at
                // the first match, and every other event is ignored.
                foreach (PropertyData pdata in e.NewEvent.Properties)
                {
                    if (pdata.Name == "EventType" && Convert.ToInt32(pdata.Value) == 10)
                    {
                        // Check for AC Disconnect or Connect Event
                        CheckPowerChange();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"PowerManagementEventArrived: Failed to check power change. {ex.Message}");
            }
        }

        /// <summary>
        /// This function applies or restores settings depending on the current power source
        /// </summary>
        /// <param name="force">boolean parameter to avoid conditional check</param>
        public void CheckPowerChangeCore(bool force)
        {
            // Acts only on a transition unless force is set. For example, with lastPowerEvent
            // "AC", unplugging applies the detected persona and records "DC", and a second DC
            // event then does nothing. If lastPowerEvent holds neither value, neither branch acts
            // without force.
            if (_SystemPowerState.IsSystemOnAC())
            {
                // Check if last power state was DC. If so, system going from DC to AC
                if (force || PersistentSettings.lastPowerEvent == "DC")
                {
                    _Logger.Info("PowerManagementEventArrived: On AC Power - Restore Battery Extender Settings");

                    PersistentSettings.lastPowerEvent = "AC";
                    // Settings are restored only if some persona was detected or overridden. With
                    // both at None, the state is just recorded as "AC".
                    if (PersistentSettings.personaDetected != Persona.None || PersistentSettings.overridePersona != Persona.None)
                    {
                        TurnOffBatteryLifeMonitor();
                        RestoreBatteryExtenderSettings();

                    }
                }
            }
            else
            {
                // Check if last power state was AC. If so, system going from AC to DC
                if (force || PersistentSettings.lastPowerEvent == "AC")
                {
                    // An override persona takes precedence over the detected one, and its path
                    // does not update lastPersonaSet or send the performance feed. The monitor
                    // then proceeds only if lastPersonaSet is already MarathonUser.
                    if (PersistentSettings.overridePersona != Persona.None)
                    {
                        _PersonaSettings.SetPersonaSettings(PersistentSettings.overridePersona);
                        TurnOnBatteryLifeMonitor();
                    }
                    else
                    {
                        _Logger.Info($"{nameof(PowerManagementEventArrived)}: On DC Power - Setting Battery Extender Settings to {PersistentSettings.personaDetected}");
                        if (_PersonaSettings.SetPersonaSettings(PersistentSettings.personaDetected))
                        {
                            // The performance feed is sent once per newly applied persona, not on
                            // every unplug.
                            if ((Persona)PersistentSettings.lastPersonaSet != (Persona)PersistentSettings.personaDetected)
                            {
                                PersistentSettings.lastPersonaSet = PersistentSettings.personaDetected;
                                _Logger.Info("Sending Performance feed about changed system settings to extend battery run-time.");

                                PerformanceFeedLogExtension.ActivityNormal(_Logger,
                                   PerformanceFeedStatus.Succeeded,
                                   "PerfFeed_Feature_Title_POWER",
                                   "POWER",                   // Stored PerfFeedActivityType
                                   "PerfFeed_Power_ChangeToExtendBattery",
                                   "Changed system settings to extend battery runtime");
                            }

                            TurnOnBatteryLifeMonitor();
                        }
                    }

                    // "DC" is recorded even when SetPersonaSettings returned false, so the
                    // settings are not applied again until the next AC-to-DC change or a forced
                    // call.
                    PersistentSettings.lastPowerEvent = "DC";
                }
            }
        }

        /// <summary>
        /// This function sets Settings on power change from AC to DC or DC to AC
        /// </summary>
        public void CheckPowerChange()
        {
            // The non-forced variant, used by every event path and by start-up.
            CheckPowerChangeCore(false);
        }

        private void TurnOnBatteryLifeMonitor()
        {
            // The monitor runs only while the last applied persona is MarathonUser.
            if (PersistentSettings.lastPersonaSet != Persona.MarathonUser)
            {
                return;
            }

            float batteryLifePercent = _GetBatteryLifePercent();

            _Logger.Info($"Battery life: {batteryLifePercent * 100}");

            SetPersonaState setPersonState = new SetPersonaState();

            // On Windows 11, Better Battery is set regardless of charge and no follow-up check is
            // scheduled.
            if (SystemInfo.IsWindows11())
            {
                // On Windows 11 Better Battery is set without a battery life monitor
                setPersonState.SetEPP(EffectivePowerMode.BetterBattery);
                _Logger.Info("Changed EPP to Better Battery without battery life monitor");
            }
            else if (batteryLifePercent < _PercentageToCheck)
            {
                // Best Battery Life if battery life is less than 40%
                setPersonState.SetEPP(EffectivePowerMode.BestBattery);
                _Logger.Info("Changed EPP to Best Battery Life");
            }
            else
            {
                // Better battery when battery life is more than 40%
                setPersonState.SetEPP(EffectivePowerMode.BetterBattery);
                _Logger.Info("Changed EPP to Better Battery");

                // Change pull time interval based on battery life percentage
                if (batteryLifePercent >= _PercentageToCheck + 0.2)
                {
                    _Logger.Info($"Setting battery life monitor time interval to 4 hours");
                    InitializeSchedulerForBatteryLifeMonitor(_SchedulerBatteryLifeMonitorEventID, 240);
                }
                else if (batteryLifePercent < _PercentageToCheck + 0.2 && batteryLifePercent >= _PercentageToCheck + 0.1)
                {
                    _Logger.Info($"Setting battery life monitor time interval to 1 hour");
                    InitializeSchedulerForBatteryLifeMonitor(_SchedulerBatteryLifeMonitorEventID, 60);
                }
                else if (batteryLifePercent < _PercentageToCheck + 0.1)
                {
                    _Logger.Info($"Setting battery life monitor time interval to 10 minutes");
                    InitializeSchedulerForBatteryLifeMonitor(_SchedulerBatteryLifeMonitorEventID, 10);
                }
            }
        }

        private void TurnOffBatteryLifeMonitor()
        {
            // Cancels any pending battery life check. It is called when returning to AC power and
            // when stopping.
            BatteryExtenderPlugin.Instance.Scheduler.UnregisterEvent(_SchedulerBatteryLifeMonitorEventID);
        }

        /// <summary>
        /// Change setting values to OS default
        /// </summary>
        private void RestoreBatteryExtenderSettings()
        {
            // Each setting is restored from the value saved in PersistentSettings, with false
            // passed. An exception in one call skips the calls after it and is logged.
            try
            {
                // Update registry and set all to AC Supported rest to false as on AC
                _SetPersonaState.SetVideoPlayback(PersistentSettings.videoPlaybackState, false);

                _SetPersonaState.SetPlayingVideo(PersistentSettings.playingVideoState, false);

                _SetPersonaState.SetIntelGfxPowerPlan(PersistentSettings.intelGfxPowerPlanState, false);

                _SetPersonaState.SetAMDPowerPlayPowerPlan(PersistentSettings.amdPowerPlayPowerPlanState, false);
            }
            catch (Exception ex)
            {
                _Logger.Error($"RestoreBatteryExtenderSettings: Failed to reset Battery Extender Settings", ex);
            }
        }
    }
}

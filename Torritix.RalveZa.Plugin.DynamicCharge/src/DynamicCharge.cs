/*
 * Runs a charging-policy plugin that acts on the State setting of its Settings. Turning State on
 * checks the battery and power-manager dependencies, starts the controller under a static lock,
 * and registers a periodic scheduler event (ID 300). A dependency failure becomes a soft or hard
 * plugin state; a soft one registers a one-time retry event (ID 301) that runs Activate again, and
 * after more than five retries the plugin falls back to the periodic event. External State changes
 * are checked before they apply, and clients are notified after every change. Toast responses are
 * counted in PersistentSettings, which is stored in an XML file set up at start, and the second
 * response turns the plugin off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using Torritix.Obviria.Scheduler;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;

using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DynamicCharge;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using LorveVan;


namespace RalveZa.Plugin.DynamicCharge
{
    [PluginInfo("6B3CA961-0E0D-4981-B3A0-F1F56FA5D4DF", "DynamicCharge", Version = "1.0", Description = "DynamicCharge Plugin.")]
    public sealed class DynamicCharge : Plugin<DynamicCharge>, IDynamicCharge
    {
        /// <summary>
        /// Set by the injectable constructor; the agent-only constructor passes the shared
        /// DynamicChargeController.Instance.
        /// </summary>
        private readonly IDynamicChargeController _DynamicChargeController;
        /// <summary>
        /// Event 300 is the periodic event: when it expires, SchedulerTimerExpired starts the
        /// controller, and DidSchedulerTimerExpire also reads it. Event 301 is the one-time retry
        /// event: when it expires, Activate runs again.
        /// </summary>
        private readonly int _SchedulerEventID = 300;
        private readonly int _SchedulerRetryEventID = 301;
        /// <summary>
        /// Static, so one lock covers every instance; StartDynamicChargeController can be reached
        /// from the scheduler continuation, the logon-event task and the settings-change path at
        /// the same time.
        /// </summary>
        private static readonly object _Locker = new object();
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DynamicCharge));

        /// <summary>
        /// Read only by StartDynamicChargeController; when it returns false, the start is put off
        /// until a logon or session-reconnect event arrives.
        /// </summary>
        private static Func<bool> _HasActiveUserConsole = new Func<bool>(LorveVan.LogonUser.HasActiveUserConsole);//overridable for testing

        public DynamicCharge(IAgent agent)
            : this(agent, (IDynamicChargeController)DynamicChargeController.Instance)
        {
        }

        public DynamicCharge(IAgent agent, IDynamicChargeController dynamicChargeController)
            : base(agent)
        {
            _DynamicChargeController = dynamicChargeController;
        }

        /// <summary>
        /// PersistentSettings is backed by the file configured here, so this must happen before
        /// retryCount, UserNotificationCount or lastChargingModeDetected are read or written.
        /// </summary>
        protected override void OnStart()
        {
            ConfigurePersistentSettingsFile();
        }

        protected override void OnStop()
        {
        }

        protected override void OnActivate()
        {
            //override to subscribe to events
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            // Removing before adding leaves exactly one subscription even if OnActivate runs more
            // than once.
            PluginSettings.ValueChanging += PluginSettings_ValueChanging;

            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

            // Uses the same remove-then-add pattern, so a repeated activation does not double the
            // timer callbacks.
            Scheduler.EventExpired -= SchedulerTimerExpired;
            Scheduler.EventExpired += SchedulerTimerExpired;

            // Activate registers the periodic event or a retry, but it does not start the
            // controller itself.
            Activate();
        }

        protected override void OnDeactivate()
        {
            //override to unsubscribe to events
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[] { new StaticSettingsHandler<Settings>(true) };
        }

        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            return new ConfigurationHandler<DynamicChargeConfig>();
        }

        /// <summary>
        /// Handles a toast response; the action string must parse to a ToastAction name, or the
        /// call ends at the error log.
        /// </summary>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            ToastAction enumAction;

            //The passed in action has an action that is not an acceptable string
            if (!Enum.TryParse(actionInfo.Action, out enumAction))
            {
                // Returning here leaves UserNotificationCount unchanged, so an unparsable action
                // does not count toward the limit.
                _Logger.Error("DynamicCharge: OnUserAction: Invalid action");
                return;
            }

            switch (enumAction)
            {
                case ToastAction.ChargeModeYes:
                    _Logger.Info("DynamicCharge: User Click Yes");
                    // Yes applies the mode saved earlier in
                    // PersistentSettings.lastChargingModeDetected, cast to ChargingModes.
                    _DynamicChargeController.SetChargingMode((ChargingModes)PersistentSettings.lastChargingModeDetected);
                    break;
                case ToastAction.ChargeModeNo:
                    _Logger.Info("DynamicCharge: OnUserAction: User Click No");
                    break;
                // Any other parsed ToastAction value is logged as ignored, but it still counts
                // toward the notification limit below.
                default:
                    _Logger.Info("DynamicCharge: OnUserAction: User ignored toast");
                    break;
            }

            //Increment notification count and persist to disk
            PersistentSettings.UserNotificationCount += 1;
            // The count is reset to 0 each time State is turned on in CheckSettingsChange. The
            // first response makes it 1 and nothing else happens; the second makes it 2, which
            // sets State false and stops the controller.
            if (PersistentSettings.UserNotificationCount >= 2)
            {
                //Stop showing the notification and disable this plugin.
                Settings.State.Value = false;
                _DynamicChargeController.Stop();
            }
        }

        /// <summary>
        /// Returns the negation of RequestContext.IsExternal; the out context is discarded.
        /// </summary>
        private bool IsInternalRequest()
        {
            bool isExternalRequest = RequestContext.IsExternal(out ExternalRequestContext externalContext);
            return !isExternalRequest;
        }

        /// <summary>
        /// An exception thrown here rejects an external change, and only the State setting is
        /// checked. The order is: a locked peak shift first, then the battery charge modes. An
        /// empty mode list, whether the query failed or reported no batteries, lets the change
        /// through.
        /// </summary>
        private void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            // Skip if the request is internal request.
            if (IsInternalRequest())
                return;

            if (e.Name.LastPart == "State")
            {
                if (IsPeakShiftEnabledAndLocked())
                    throw new Exception("Dynamic Charge Policy cannot be changed because Peak Shift is enabled and locked");

                var chargeModeList = GetCurrentChargeModes();
                if (chargeModeList.Count > 0)
                {
                    if (chargeModeList.Count > 1)
                    {
                        // With more than one battery, a background write of State=false is queued
                        // before the incoming change is rejected. That write runs after this
                        // handler has thrown.
                        Task.Run(() => PluginSettings.SetValue((SettingsName)"State", false));
                        throw new Exception("Dynamic Charge Policy is not supported when multiple batteries installed in the system");
                    }
                    else if (BatteryChargeMode.Advanced == chargeModeList[0])
                    {
                        // With one battery, Advanced or Custom charge mode blocks the change; any
                        // other mode lets it pass.
                        throw new Exception("Dynamic Charge Policy is being managed by Advanced Charge");
                    }
                    else if (BatteryChargeMode.Custom == chargeModeList[0])
                    {
                        throw new Exception("Dynamic charge policy is not supported when a custom charge mode is enabled");
                    }
                }
            }
        }

        /// <summary>
        /// True only when the peak shift setting's value is true and its metadata marks it locked.
        /// A null anywhere in the chain, or an exception, gives false, so a failed lookup never
        /// blocks a change.
        /// </summary>
        private bool IsPeakShiftEnabledAndLocked()
        {
            try
            {
                SettingsItem item = Instance.CommandRouter
                    ?.Get<ISettings>()
                    ?.GetItem(new SettingsName("ISystemPowerConfiguration.PeakShiftState"));
                // Invariant is cast to bool?; a null value or null item counts as false on both
                // sides of the &&.
                return ((bool?)item?.Value.Invariant ?? false) && (item?.Metadata?.IsLocked ?? false);
            }
            catch (Exception ex)
            {
                _Logger.Info("Try to get peakshit state failed: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Collects the current charge mode of each battery reported by ISystemPowerConfiguration.
        /// A missing router or client, a null result, or an exception gives an empty list.
        /// </summary>
        private IList<BatteryChargeMode> GetCurrentChargeModes()
        {
            try
            {
                var modeList = Instance.CommandRouter
                    ?.Get<ISystemPowerConfiguration>()
                    ?.GetAllBatteryInfo();
                if (modeList != null)
                {
                    return modeList.Select(x => x.CurrentChargeMode).ToList<BatteryChargeMode>();
                }
            }
            catch (Exception ex)
            {
                _Logger.Info("GetCurrentChargeModes threw ", ex);
            }
            return new List<BatteryChargeMode>();
        }

        /// <summary>
        /// Runs after a change is accepted: it applies the effect first, then sends the client
        /// notification in the background.
        /// </summary>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _Logger.Info($"{nameof(PluginSettings_ValueChanged)}: LastPart {e.Name.LastPart}, ValueFrom {e.ValueFrom}, ValueTo {e.ValueTo}");
            CheckSettingsChange(e.Name.LastPart, e.ValueTo.ToString());
            NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);
        }

        /// <summary>
        /// Only State is handled; any other name is logged as an error. If the value does not parse
        /// as a bool, nothing happens. True turns peak shift off, resets the toast count and calls
        /// PluginEnabled; false stops the controller.
        /// </summary>
        private void CheckSettingsChange(string name, string value)
        {
            if (name == "State")
            {
                //Handle whether plugin is enabled or disabled.
                if (bool.TryParse(value.ToString(), out bool enabled))
                {
                    if (enabled)
                    {
                        try
                        {
                            // Peak shift is turned off before dynamic charge starts; a failure
                            // here is only logged, and enabling continues.
                            Instance.CommandRouter.Get<ISettings>()
                                ?.SetValue(new SettingsName("ISystemPowerConfiguration.PeakShiftState"), false);
                        }
                        catch (Exception ex)
                        {
                            _Logger.Info("Try to disable peakshift failed: ", ex);
                        }

                        // Resetting gives the user two fresh toast responses before the plugin
                        // turns itself off.
                        PersistentSettings.UserNotificationCount = 0;
                        PluginEnabled();
                    }
                    else
                    {
                        _DynamicChargeController.Stop();
                    }
                }
            }
            else
            {
                _Logger.Error($"PluginSettings_ValueChanged: {name} is not the setting item of DynamicCharge");
            }
        }

        /// <summary>
        /// Fire-and-forget: for a change to State it sends a SettingsChangedMessage naming
        /// "IDynamicCharge.State" with the old and new values. It returns quietly when the command
        /// router or the annunciator client is unavailable.
        /// </summary>
        public static Task NotifyClientRefresh(string name, object from, object to)
        {
            return Task.Run(() =>
            {
                _Logger.Debug($"NotifyClientRefresh: notification for [{name}] changed");
                var commandRouter = Instance.CommandRouter;
                if (commandRouter == null) return;
                var clientAnnunciatorClient = commandRouter.Get<IClientAnnunciator>();
                if (clientAnnunciatorClient == null) return;
                // The Type's Name supplies the prefix of the setting name, and the Type itself is
                // passed to the message.
                var pluginName = typeof(IDynamicCharge);
                var changed = new List<ChangedSettings>();
                changed.Add(new ChangedSettings(new Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName($"{pluginName.Name}.{name}"), from, to));
                clientAnnunciatorClient.SendMessage(new SettingsChangedMessage(pluginName, changed));
            });
        }


        /// <summary>
        /// Called from OnActivate and when retry event 301 expires. A failed dependency check goes
        /// to SetDependencyFailure, which may register another retry. Otherwise, with State true
        /// and no event 300 registered, the periodic event is registered.
        /// </summary>
        private void Activate()
        {
            Result readyToRunResult = ReadyToRun();

            if (SettingsChangeResultEx.IsFailed(readyToRunResult))
            {
                SetDependencyFailure((FailResult)readyToRunResult);
                return;
            }

            if (Settings.State.Value == true && IsSchedulerRunning(_SchedulerEventID) == false)
            {
                //We should only run once we day
                InitializeScheduler();
            }
        }

        /// <summary>
        /// Starts the controller only when event 300 exists and the day interval since its creation
        /// has passed. When that check is false, including when no event 300 is registered, nothing
        /// starts and the result is still true; exceptions give false.
        /// </summary>
        private bool PluginEnabled()
        {
            try
            {
                if (DidSchedulerTimerExpire())
                {
                    if (StartDynamicChargeController() == false)
                        return false;
                }
            }
            catch (Exception e)
            {
                _Logger.Error("PluginEnabled: Exception: ", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Measures from CreatedTime, not from the last firing. For example, an event created on
        /// day D with DayInterval 7 reports expired once the current time is past D plus 7 days.
        /// </summary>
        private bool DidSchedulerTimerExpire()
        {
            foreach (var sched in Scheduler.GetEvents())
            {
                if (sched.EventID == _SchedulerEventID)
                {
                    if (sched.CreatedTime.AddDays(Convert.ToDouble(sched.DayInterval)) < DateTime.Now)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True whenever an event with this ID is registered, whatever its scheduled time.
        /// </summary>
        private bool IsSchedulerRunning(int eventId)
        {
            foreach (var schedulerEvent in Scheduler.GetEvents())
            {
                if (schedulerEvent.EventID == eventId)
                {
                    //Found our scheduler event running, no need to reschedule
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports expired unless an event with this ID has an ExactTime in the future. No such
        /// event also counts as expired, which lets InitializeSchedulerForRetry register the first
        /// retry.
        /// </summary>
        private bool IsSchedulerExpired(int eventId)
        {
            IReadOnlyList<IPluginScheduledEvent> allSchedulerEvents = Scheduler.GetEvents();

            bool isThisSchedulerExpired = true;
            foreach (var schedulerEvent in allSchedulerEvents)
            {
                if (schedulerEvent.EventID == eventId)
                {
                    //Check if the existing event is expired, if not let it run.
                    if (schedulerEvent.ExactTime != null &&
                        schedulerEvent.ExactTime > DateTime.Now)
                    {
                        isThisSchedulerExpired = false;
                    }
                }
            }
            return isThisSchedulerExpired;
        }

        /// <summary>
        /// Waits 15 seconds, then acts on the default thread-pool scheduler: event 300 starts the
        /// controller and event 301 reruns Activate. Other event IDs are ignored.
        /// </summary>
        private void SchedulerTimerExpired(object source, PluginSchedulerEventArgs e)
        {
            Task
                .Delay(new TimeSpan(0, 0, 0, 15))
                .ContinueWith(t =>
                {
                    if (e.ScheduledEvent.EventID == _SchedulerEventID)
                    {
                        StartDynamicChargeController();
                    }
                    else if (e.ScheduledEvent.EventID == _SchedulerRetryEventID)
                    {
                        Activate();
                    }
                },
                System.Threading.Tasks.TaskScheduler.Default);

        }

        /// <summary>
        /// Battery support-level codes map to a hard dependency failure; every other code,
        /// including unknown ones through default, maps to a soft failure, most of them with the
        /// fail reason attached. If the resulting state is Failed, no retry is registered.
        /// </summary>
        private void SetDependencyFailure(FailResult result)
        {
            _Logger.Error("Unable to start DynamicCharge");

            switch (result.Code)
            {
                case FailCode.ChargeModeInvalid:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ChargeModeInvalid);
                    break;
                case FailCode.ChargeModeUnsupported:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ChargeModeUnsupported);
                    break;
                case FailCode.ChargeModeRequestFailed:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ChargeModeRequestFailed);
                    break;
                case FailCode.SystemInformationUnavailable:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.SystemInformationUnavailable, result.Reason.Invariant);
                    break;
                case FailCode.BatteryDataUnavailable:
                case FailCode.BatteryInformationUnavailable:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.BatteryDependencyFailure, result.Reason.Invariant);
                    break;
                case FailCode.ChargeModeSettingRange:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ChargeModePluginIssue, result.Reason.Invariant);
                    break;
                case FailCode.PowerPolicySettingRange:
                case FailCode.PowerPolicyConfigurationFailure:
                case FailCode.PowerPolicyNotifyFailure:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ChargePolicyPluginIssue, result.Reason.Invariant);
                    break;
                case FailCode.PowerPolicyInformationUnavailable:
                case FailCode.ChargeModeSettingDataUnavailable:
                case FailCode.NotSupported:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IndeterminedFailure, result.Reason.Invariant);
                    break;
                case FailCode.BatterySupportLevelNotCapable://Cannot turn off plugin
                case FailCode.BatterySupportLevelNotWhitelisted:
                case FailCode.BatterySupportLevelNotDataConfirmed:
                    PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.BatterySupportLevelFailure, result.Reason.Invariant);
                    break;
                default:
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.IndeterminedFailure, result.Reason.Invariant);
                    break;
            }

            if (PluginStateInfo.State == PluginState.Failed)
                return;

            InitializeSchedulerForRetry(_SchedulerRetryEventID);
        }

        /// <summary>
        /// Ignores other logon event types and stays subscribed for them. On the first logon or
        /// reconnect it unsubscribes itself, so only one background start attempt follows.
        /// </summary>
        private void TryStartDynamicChargeControllerOnUserLogon(object sender, LogonEventArgs args)
        {
            if(args.Type == LogonEventType.SessionReconnect
                || args.Type == LogonEventType.Logon)
            {
                LorveVan.LogonUser.EventOccurred -= TryStartDynamicChargeControllerOnUserLogon;
                _Logger.Info("User logon. Try to start DynamicChargeController again.");
                Task.Run(StartDynamicChargeController);
            }
        }

        /// <summary>
        /// Under the lock, the steps run in order: State must be true, ReadyToRun must pass, a user
        /// console must be active, and controller Start must succeed; then the periodic event is
        /// registered. It returns true only when every step passes. State false, a failure or an
        /// exception all give false.
        /// </summary>
        private bool StartDynamicChargeController()
        {
            lock (_Locker)
            {
                try
                {
                    _Logger.Info("Starting DynamicCharge Controller");
                    if (Settings.State.Value == true)
                    {
                        Result readyToRunResult = ReadyToRun();

                        if (SettingsChangeResultEx.IsFailed(readyToRunResult))
                        {
                            SetDependencyFailure((FailResult)readyToRunResult);
                            return false;
                        }

                        if (!_HasActiveUserConsole())
                        {
                            _Logger.Warn("Failed to start DynamicChargeController since no user logon currently.");
                            // Remove-then-add keeps a single logon subscription across repeated
                            // failed attempts.
                            LorveVan.LogonUser.EventOccurred -= TryStartDynamicChargeControllerOnUserLogon;
                            LorveVan.LogonUser.EventOccurred += TryStartDynamicChargeControllerOnUserLogon;
                            return false;
                        }

                        readyToRunResult = _DynamicChargeController.Start();

                        if (SettingsChangeResultEx.IsFailed(readyToRunResult))
                        {
                            SetDependencyFailure((FailResult)readyToRunResult);
                            return false;
                        }

                        //We should only run once we day
                        InitializeScheduler();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("StartDynamicChargeController: Exception: ", e);
                }
                return false;
            }
        }

        /// <summary>
        /// Truncates PeriodicScanDayInterval to whole days, then registers event 300 to fire at
        /// midnight every that many days. Any pending retry event 301 is dropped first, so the two
        /// do not run side by side.
        /// </summary>
        private void InitializeScheduler()
        {
            int scanIntervalInDays = (int)DynamicChargeConfig.PeriodicScanDayInterval;
            var timeOfDay = new TimeSpan(0, 0, 0);

            if (IsSchedulerRunning(_SchedulerRetryEventID))
            {
                Scheduler.UnregisterEvent(_SchedulerRetryEventID);
            }

            Scheduler.RegisterEveryNumberOfDaysEvent(_SchedulerEventID, scanIntervalInDays, timeOfDay);
        }

        /// <summary>
        /// Acts only when no future one-time event with this ID exists, and the counter is
        /// persisted. Example: the first failure moves retryCount from 0 to 1 and retries in 3
        /// minutes. Failures 2 through 5 each retry one day later. The sixth resets the count to 0,
        /// unregisters event 301 and registers periodic event 300.
        /// </summary>
        private void InitializeSchedulerForRetry(int eventId)
        {
            if (IsSchedulerExpired(eventId))
            {
                //Plugin is not ready to run, failed for some reason retry 
                //(5) times then try again with the main scheduler to see if something changed
                PersistentSettings.retryCount += 1;

                int retry = PersistentSettings.retryCount;
                if (retry > 5)
                {
                    PersistentSettings.retryCount = 0;
                    Scheduler.UnregisterEvent(eventId);
                    InitializeScheduler();
                    return;
                }

                // A retry count of 0 or 1 gets the short 3-minute delay; any higher count waits a
                // full day.
                DateTime scheduledTime = (retry <= 1) ? DateTime.Now.AddMinutes(3d) : DateTime.Now.AddDays(1d);
                _Logger.Error($"Plugin is not ready to run - {retry} retry at {scheduledTime}");
                Scheduler.RegisterOneTimeEvent(eventId, scheduledTime);
            }
        }

        /// <summary>
        /// Checks to see that components this plugin relies on are up and running
        /// note sometimes the component may report ready, but still not return 
        /// required values later on. To mitigate the complexity we use retries for these cases.
        /// </summary>
        /// <returns>a success result, or a fail result giving the reason the plugin cannot run</returns>
        private Result ReadyToRun()
        {
            // Checks run in order: battery client, battery plugin state, BMU data, charge mode,
            // then a write of that mode. The first failure is returned as the result.
            try
            {
                var batteryClient = CommandRouter.Get<IBattery>();
                if (batteryClient == null)
                {
                    // Without a battery client, the result is a soft failure that leads to the
                    // retry path.
                    return new FailResult(FailCode.BatteryInformationUnavailable);
                }

                var batteryPluginState = batteryClient.GetPluginState();
                // Failed maps to BatteryDataUnavailable and Uninitialized to
                // BatteryInformationUnavailable, both carrying the battery plugin's reason. Any
                // other state continues with the checks.
                switch (batteryPluginState.State)
                {
                    case PluginState.Failed:
                        return new FailResult(FailCode.BatteryDataUnavailable, new DisplayableValue<string>(batteryPluginState.Reason));
                    case PluginState.Uninitialized:
                        return new FailResult(FailCode.BatteryInformationUnavailable, new DisplayableValue<string>(batteryPluginState.Reason));
                    default:
                        _Logger.Info("ReadyToRun: Accessing Battery BMUData");
                        ISettings batterySettings = CommandRouter.Get<ISettings>();

                        // A null, empty or whitespace-only BMU data value is treated as no battery
                        // support.
                        if (String.IsNullOrWhiteSpace((string)batterySettings.GetValue((SettingsName)"IBattery.BMUData")))
                        {
                            _Logger.Info("ReadyToRun: battery plugin BMU is not supported");
                            return new FailResult(FailCode.BatteryInformationUnavailable);
                        }

                        _Logger.Info("ReadyToRun: Accessing PowerManager ChargeMode");
                        // The charge mode is read through the same ISettings client and cast to
                        // ChargingModes.
                        var chargeMode = (ChargingModes)batterySettings.GetValue(new SettingsName("IPowerManager.Settings.ChargeMode"));

                        if (chargeMode == ChargingModes.Auto)  //Auto mode is the default state
                        {
                            return new FailResult(FailCode.ChargeModeInvalid);
                        }

                        // A failure from the controller class's CheckSupportedMode is returned
                        // unchanged.
                        var chargeModeResult = DynamicChargeController.CheckSupportedMode(chargeMode);
                        if (SettingsChangeResultEx.IsFailed(chargeModeResult))
                        {
                            return chargeModeResult;
                        }

                        // Writes the mode that was just read back to the power manager; a failed
                        // write is returned as the failure result.
                        var setChargeModeResult = batterySettings.SetValue(new SettingsName("IPowerManager.Settings.ChargeMode"), chargeMode);
                        if (SettingsChangeResultEx.IsFailed(setChargeModeResult))
                        {
                            return setChargeModeResult;
                        }

                        // A success after earlier retries requests a plugin reset, unless a reset
                        // is already needed, and then clears the retry count.
                        if(PersistentSettings.retryCount > 0)
                        {
                            if (PluginStateInfo.State != PluginState.ResetNeeded)
                                PluginStateInfo = PluginStateInfo.ResetRequested;

                            PersistentSettings.retryCount = 0;
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception maps to BatteryInformationUnavailable, a soft failure, so the
                // caller registers a retry instead of failing hard.
                _Logger.Info("ReadyToRun: :Exception checking if ready to run. " + e.Message, e);
                return new FailResult(FailCode.BatteryInformationUnavailable);
            }

            return new SuccessResult();
        }

        /// <summary>
        /// This function configures the persistent store file DynamicCharge.cfg in the local application data folder.
        /// If the file cannot be read, it is deleted and configured again.
        /// </summary>
        private void ConfigurePersistentSettingsFile()
        {
            try
            {
                // Resolves DynamicCharge.cfg under local application data, and
                // FirstReadLastWriteSelector binds the static PersistentSettings type to that
                // file.
                XmlFileStorage storage = new XmlFileStorage(ApplicationData.GetLocalPathName("DynamicCharge.cfg"));
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);
                _Logger.Info("Persistent settings file configured.");
            }
            catch (Exception e)
            {
                _Logger.Error("ConfigurePersistentSettingsFile: Exception: ", e);

                //XML storage has failed to deserialize, so we delete it and try again
                string filePath = ApplicationData.GetLocalPathName("DynamicCharge.cfg");
                // After the first attempt fails, the file is deleted and configured once more.
                // This second attempt is not wrapped, so an exception here propagates out of
                // OnStart.
                File.Delete(filePath);
                XmlFileStorage storage = new XmlFileStorage(filePath);
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);
                _Logger.Info("Persistent settings file configured.");
            }
        }
    }
}

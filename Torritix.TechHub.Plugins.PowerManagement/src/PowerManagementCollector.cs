/*
 * Collects power data for the host's collection framework: AC/DC power source state and its
 * changes, effective power mode changes, an energy-saver value from the active power scheme,
 * modern standby support, power plans, and sleep and hibernate periods. OnStart looks up the
 * system notification plugin once in _sns, then each area registers its own listeners. The
 * listener callbacks update fields or add to caches, each cache locked on itself, and then call
 * OnDatatypeValueChanged. The [CollectionMethod] methods read the current state or drain the
 * caches. OnStop disposes the listeners in the reverse order of OnStart and calls the base last.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Plugins.SystemNotification.ETW.Events;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Google.Protobuf.WellKnownTypes;
using ISystemNotificationSupport = Torritix.TechHub.Plugins.SystemNotification.ISystemNotificationSupport;
using IEventListener = Torritix.TechHub.Plugins.SystemNotification.IEventListener;
using EffectivePowerModeEvent = Torritix.TechHub.Datatypes.EffectivePowerModeEvent;
using SnsEffectivePowerModeEvent = Torritix.TechHub.Plugins.SystemNotification.Events.EffectivePowerModeEvent;

using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// The GUID, name and description given here match the Id, Name and Description constants
    /// below, so a change to one should be made to the other as well.
    /// </summary>
    [DtpPlugin("{c1d25bf9-0311-47eb-a7eb-9e52fd408528}", "Power Management Collector Plugin",
        "Collect the information of power management")]
    [PluginRequires(Id = "{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", Version = "3.1.3.8174")]
    public class PowerManagementCollector : BaseCollectorPlugin
    {
        private const string Id = "{c1d25bf9-0311-47eb-a7eb-9e52fd408528}";

        private const string Name = "Power Management Collector Plugin";

        private const string LogId = "PwMgmt";

        private const string Description = "Collect the information of power management";

        internal const string ErrorMessage = "Failure during the collection of Power Management information";

        /// <summary>
        /// Only the log tag goes to the base class; OnStart later reads the agent through the
        /// inherited _agent field.
        /// </summary>
        public PowerManagementCollector(IAgent agent) : base(LogId)
        {
        }

        #region AcDcPowerSourceChangeEvent

        #region event meta data

        /// <summary>
        /// The only specific item accepted by both power-source collection methods; any other
        /// specific id makes them throw ArgumentOutOfRangeException.
        /// </summary>
        private readonly ItemId _adapterPlugItemId = new("AdapterPlug");

        /// <summary>
        /// Taken from the metadata of a throwaway instance so change notifications carry the same
        /// datatype id that the framework uses for PowerSourceChangeEvent.
        /// </summary>
        private readonly DatatypeId _adapterPlugDatatypeId =
            new PowerSourceChangeEvent().Metadata.DatatypeId;

        /// <summary>
        /// Pairs each change event with the local UTC time it was received. OnAcDcPowerSourceEvent
        /// adds to it, CollectPowerSourceEvent drains it and OnStop_AdapterPlug clears it, all
        /// under a lock on the list itself. Unlike the effective power mode cache, it has no size
        /// cap.
        /// </summary>
        private readonly List<(PowerSourceChangeEvent eventData, DateTimeOffset collectionTime)>
            _cachedAdapterPlugEvents
                = [];

        #endregion

        #region methods

        /// <summary>
        /// Registers the AC/DC callback. If this fails, _powerSourceEventListener stays null and
        /// _powerStatus stays UnknownErrorOrStatus, so CollectPowerSourceData returns an empty
        /// list.
        /// </summary>
        private void OnStart_AdapterPlug()
        {
            try
            {
                // Throwing here sends a missing notification plugin into the catch below, so it is
                // logged in the same way as a failed registration.
                var sns = _sns ?? throw new Exception(
                    $"plugin of {nameof(ISystemNotificationSupport)} is not available");

                // Get auto reset listener
                var input = new AcDcPowerSourceEvent.UserArgument(auoReset: true);
                _powerSourceEventListener = sns.GetEventListener<AcDcPowerSourceEvent>(OnAcDcPowerSourceEvent, input);
                _powerSourceEventListener.RunAsync();
            }
            catch (Exception e)
            {
                _log.Error(
                    $"{nameof(PowerManagementCollector)}: failed to register {typeof(AcDcPowerSourceEvent)}"
                ).Debug(e);
            }
        }

        private void OnStop_AdapterPlug()
        {
            // The cache is emptied so that a later start does not report events that arrived
            // before this stop.
            lock (_cachedAdapterPlugEvents)
            {
                _cachedAdapterPlugEvents.Clear();
            }

            try
            {
                // The null-conditional call covers the case where OnStart_AdapterPlug failed
                // before assigning the listener.
                _powerSourceEventListener?.Dispose();
            }
            catch (Exception e)
            {
                _log.Error($"failed to unsubscribe Power-Setting notification from {nameof(PowerManagementCollector)}: {e.Message}");
            }
        }

        /// <summary>
        /// Returns at most one item, built from the last state set by the event callback. The
        /// collection time is the moment of collection, not the time of the power change.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<PowerSource>> CollectPowerSourceData(ItemId itemId,
            CancellationToken ct)
        {
            // An "all" request or the "AdapterPlug" item passes this check; any other specific id,
            // for example "Battery", throws.
            if (itemId.IsSpecific && itemId != _adapterPlugItemId)
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");

            // Until the first AC/DC event arrives there is no known state, so nothing is reported.
            if (_powerStatus != PowerStatus.UnknownErrorOrStatus)
            {
                return
                [
                    new CollectionDatatypeItem<PowerSource>(
                        new PowerSource
                        {
                            State = _powerStatus
                        },
                        _adapterPlugItemId,
                        DateTimeOffset.UtcNow)
                ];
            }

            return [];
        }

        /// <summary>
        /// Drains the cache. Each item keeps the time its event was received, while the event's own
        /// Timestamp field holds the time it occurred.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<PowerSourceChangeEvent>> CollectPowerSourceEvent(
            ItemId itemId,
            CancellationToken ct)
        {
            if (itemId.IsSpecific && itemId != _adapterPlugItemId)
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");

            // The snapshot and the Clear happen under one lock, so an event the callback adds at
            // the same moment is never lost or returned twice.
            lock (_cachedAdapterPlugEvents)
            {
                var retVal = _cachedAdapterPlugEvents.Select(
                    i => new CollectionDatatypeItem<PowerSourceChangeEvent>(
                        i.eventData,
                        _adapterPlugItemId,
                        i.collectionTime)).ToList();

                _cachedAdapterPlugEvents.Clear();

                return retVal;
            }
        }

        #endregion

        #region private vars

        /// <summary>
        /// Written by the event callback and read by CollectPowerSourceData without a lock.
        /// </summary>
        private PowerStatus _powerStatus = PowerStatus.UnknownErrorOrStatus;

        private IEventListener _powerSourceEventListener;

        #endregion

        #endregion

        #region AcDcPowerSourceEvent

        /// <summary>
        /// Maps the notification's condition to PowerStatus, caches a change event and raises a
        /// change notification.
        /// </summary>
        private void OnAcDcPowerSourceEvent(AcDcPowerSourceEvent event_)
        {
            // If the condition is neither Ac nor Dc, the throw happens before the assignment.
            // _powerStatus then keeps its previous value, and nothing is cached or notified.
            _powerStatus = event_.Condition switch
            {
                AcDcPowerSourceEvent.SystemPowerCondition.Ac => PowerStatus.Connected,
                AcDcPowerSourceEvent.SystemPowerCondition.Dc => PowerStatus.Disconnected,
                _ => throw new DtpException($"invalid value of {nameof(AcDcPowerSourceEvent.SystemPowerCondition)}: {event_.Condition}")
            };

            lock (_cachedAdapterPlugEvents)
            {
                // StateChange is read from the field that was just updated, so the cached event
                // and CollectPowerSourceData agree.
                var eventData = new PowerSourceChangeEvent
                {
                    Timestamp = Timestamp.FromDateTime(event_.OccurrenceTime),
                    StateChange = _powerStatus
                };

                _cachedAdapterPlugEvents.Add((eventData, DateTimeOffset.UtcNow));
            }

            // The notification is raised after the lock is released and carries the occurrence
            // time from the source event.
            OnDatatypeValueChanged(new DatatypeValueChangedArg(
                event_.OccurrenceTime,
                   _adapterPlugDatatypeId, _adapterPlugItemId));
        }

        #endregion

        #region EffectivePowerMode event

        #region meta data

        /// <summary>
        /// Limits _cachedEpmEvents. The 11th addition makes Count 11, so index 0 (the oldest) is
        /// removed and the count goes back to 10.
        /// </summary>
        private const int MaxCachedEpmEvents = 10;

        /// <summary>
        /// The "System" item is shared by EppPowerData and EffectivePowerModeEvent; both of their
        /// collection methods accept only this specific id.
        /// </summary>
        private readonly ItemId _eppPowerItemId = new("System");

        private readonly DatatypeId _epmEventDatatypeId =
            new EffectivePowerModeEvent().Metadata.DatatypeId;

        /// <summary>
        /// Guarded by a lock on the list itself; filled by OnEffectivePowerModeEvent and drained by
        /// CollectEffectivePowerModeEvent.
        /// </summary>
        private readonly List<EffectivePowerModeEvent> _cachedEpmEvents = [];

        /// <summary>
        /// Stays null until the first mode event arrives; CollectEppPowerData then reports the
        /// enum's default value.
        /// </summary>
        private EffectivePowerMode? _effectivePowerMode = null;

        #endregion

        #region methods

        /// <summary>
        /// Converts the notification enum to the datatype enum. An unrecognised value throws before
        /// _effectivePowerMode or the cache changes.
        /// </summary>
        private void OnEffectivePowerModeEvent(SnsEffectivePowerModeEvent @event)
        {
            var epm = @event.EffectivePowerMode switch
            {
                EFFECTIVE_POWER_MODE.EffectivePowerModeBatterySaver => EffectivePowerMode.BatterySaver,
                EFFECTIVE_POWER_MODE.EffectivePowerModeBetterBattery => EffectivePowerMode.BetterBattery,
                EFFECTIVE_POWER_MODE.EffectivePowerModeBalanced => EffectivePowerMode.Balanced,
                EFFECTIVE_POWER_MODE.EffectivePowerModeHighPerformance => EffectivePowerMode.HighPerformance,
                EFFECTIVE_POWER_MODE.EffectivePowerModeMaxPerformance => EffectivePowerMode.MaxPerformance,
                EFFECTIVE_POWER_MODE.EffectivePowerModeGameMode => EffectivePowerMode.GameMode,
                EFFECTIVE_POWER_MODE.EffectivePowerModeMixedReality => EffectivePowerMode.MixedReality,
                _ => throw new ArgumentException(
                    $"invalid value of {nameof(@event.EffectivePowerMode)}: {@event.EffectivePowerMode}"),
            };

            // Set outside the lock, before caching, so a collection that runs right after this
            // sees the new mode.
            _effectivePowerMode = epm;
            var datatype = new EffectivePowerModeEvent
            {
                EffectivePowerMode = epm,
                Timestamp = Timestamp.FromDateTime(@event.OccurrenceTime)
            };

            lock (_cachedEpmEvents)
            {
                _cachedEpmEvents.Add(datatype);
                // Keeps only the newest MaxCachedEpmEvents entries by dropping the oldest one.
                if (_cachedEpmEvents.Count > MaxCachedEpmEvents)
                    _cachedEpmEvents.RemoveAt(0);
            }

            OnDatatypeValueChanged(new DatatypeValueChangedArg(
                @event.OccurrenceTime,
                _epmEventDatatypeId, _eppPowerItemId));
        }

        /// <summary>
        /// Unlike the AC/DC listener, this one is registered without a user argument.
        /// </summary>
        private void OnStart_EppPower()
        {
            try
            {
                if(_sns is null)
                    throw new Exception($"SNS was not found");

                _effectivePowerModeEventListener = _sns.GetEventListener<SnsEffectivePowerModeEvent>(OnEffectivePowerModeEvent);
                _effectivePowerModeEventListener.RunAsync();

            }
            catch (Exception e)
            {
                _log.Error(
                    $"{nameof(PowerManagementCollector)}: failed to register {typeof(SnsEffectivePowerModeEvent)}"
                ).Debug(e);
            }
        }

        private void OnStop_EppPower()
        {
            try
            {
                _effectivePowerModeEventListener?.Dispose();
            }
            catch (Exception e)
            {
                _log.Error($"failed to unsubscribe Power-Setting notification from {nameof(PowerManagementCollector)}: {e.Message}");
            }

            // Cleared after the listener is disposed, so a restart begins with an empty cache.
            lock (_cachedEpmEvents)
            {
                _cachedEpmEvents.Clear();
            }
        }

        #endregion

        #region collect data

        /// <summary>
        /// Always returns exactly one item for an accepted id. If reading the scheme fails, the
        /// error is only logged, EppValue and DynamicEppEnabled keep their defaults, and
        /// EffectivePowerMode is still filled in.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<EppPowerData>> CollectEppPowerData(
            ItemId itemId,
            CancellationToken ct)
        {
            if (itemId.IsSpecific && itemId != _eppPowerItemId)
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");

            var datatype = new EppPowerData();
            // Starts at Zero so the finally block frees the buffer only when PowerGetActiveScheme
            // has actually allocated it.
            var activePlan = IntPtr.Zero;
            try
            {
                // A result of zero means success; any other value is a Win32 error code and is
                // wrapped with its message.
                var result = (int)PInvoke.PowerProfile.PowerGetActiveScheme(IntPtr.Zero, ref activePlan);
                if (result != 0)
                    throw new Win32Exception(result, "failed to get active power scheme");

                // The readonly Guid fields are copied into locals because the API takes them by
                // ref, and readonly fields cannot be passed by ref outside a constructor.
                var subgroup = EnergySaverSubgroupGuid;
                var setting = EnergySaverBatteryThresholdGuid;
                var dcValue = 0u;
                result = (int)PInvoke.PowerProfile.PowerReadDCValueIndex(IntPtr.Zero, activePlan,
                    ref subgroup, ref setting, out dcValue);
                if (result != 0)
                    throw new Win32Exception(result, "failed to read DC value index");

                datatype.EppValue = dcValue;
                // Any non-zero value counts as enabled: a value of 0 gives false, and 30 gives
                // true.
                datatype.DynamicEppEnabled = dcValue != 0;
            }
            catch (Exception e)
            {
                _log.Error("failed to retrieve EPP value"
                ).Debug(e);
            }
            finally
            {
                // Frees the scheme buffer whether the later read succeeded or threw; the return
                // value of LocalFree is discarded.
                if (activePlan != IntPtr.Zero)
                    _ = PInvoke.Kernel32.LocalFree(activePlan);
            }

            datatype.EffectivePowerMode = _effectivePowerMode.GetValueOrDefault();

            return
            [
                new CollectionDatatypeItem<EppPowerData>(datatype,
                    _eppPowerItemId,
                    DateTimeOffset.UtcNow)
            ];
        }

        /// <summary>
        /// Drains up to MaxCachedEpmEvents items. Each item's collection time is the moment of
        /// draining, and the event's own Timestamp keeps the time the mode changed.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<EffectivePowerModeEvent>> CollectEffectivePowerModeEvent(
            ItemId itemId,
            CancellationToken ct)
        {
            if (itemId.IsSpecific && itemId != _eppPowerItemId)
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");

            lock (_cachedEpmEvents)
            {
                var retVal = _cachedEpmEvents.Select(
                    i => new CollectionDatatypeItem<EffectivePowerModeEvent>(i,
                        _eppPowerItemId,
                        DateTimeOffset.UtcNow)).ToList();

                // Snapshot and Clear share one lock, so a concurrent callback's event goes into
                // either this result or the next one.
                _cachedEpmEvents.Clear();

                return retVal;
            }
        }

        #endregion

        #region private vars
        private readonly Guid EnergySaverSubgroupGuid = new Guid("{de830923-a562-41af-a086-e3a2c6bad2da}");

        private readonly Guid EnergySaverBatteryThresholdGuid = new Guid("{e69653ca-cf7f-4f05-aa73-cb833fa90ad4}");
        private IEventListener _effectivePowerModeEventListener;

        #endregion

        #endregion

        #region CollectModernStandbyState

        /// <summary>
        /// Reads the modern standby support status on demand, through the helper, every time this
        /// is called.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<ModernStandbySupportStatus>> CollectModernStandbyState(
            ItemId itemId, CancellationToken cancellationToken)
        {
            // Unlike the other collection methods, any specific id is rejected here, including
            // "MsbAcpiEnabled" itself, and with a different exception type.
            if (itemId.IsSpecific)
                throw new UnsupportedItemIdException("itemId is not supported in this CollectModernStandbyState");

            var modernStandbySupportStatus = new ModernStandbySupportStatus()
            {
                MsbAcpiEnabled = ModernStandbyStateHelper.GetCurrentModernStandbySupportStatus(_log)
            };

            return
            [
                new CollectionDatatypeItem<ModernStandbySupportStatus>(
                    modernStandbySupportStatus,
                    new ItemId("MsbAcpiEnabled"),
                    DateTime.UtcNow)
            ];
        }
        #endregion

        #region PowerPlan

        /// <summary>
        /// Assigned only in OnStart_PowerPlan, so CollectPowerPlanData relies on OnStart having
        /// run.
        /// </summary>
        private IPowerPlanRetriever _retriever;

        private void OnStart_PowerPlan()
        {
            _retriever = new PowerPlanRetriever(_log);
        }

        [CollectionMethod]
        private List<CollectionDatatypeItem<PowerPlan>> CollectPowerPlanData(ItemId itemId,
            CancellationToken cancellationToken)
        {
            // Plans are retrieved again on every call. A null result gives an empty list even when
            // a specific id was requested.
            var plans = _retriever.GetAllPlans();
            if (plans is null)
                return [];

            // An "all" request returns every plan, each keyed by its own instance id and its own
            // collection time.
            if (itemId.IsAll)
            {
                return plans.Select(
                    p => new CollectionDatatypeItem<PowerPlan>(p.Plan,
                        new ItemId(p.InstanceId),
                        p.CollectionTime)).ToList();
            }

            // Any other request is matched by text, ignoring case, so a request for "abc" returns
            // the plan whose InstanceId prints as "ABC".
            var retVal = plans
                .Where(p => string.Equals(p.InstanceId.ToString(), itemId.ToString(),
                    StringComparison.OrdinalIgnoreCase))
                .Select(p => new CollectionDatatypeItem<PowerPlan>(p.Plan,
                    new ItemId(p.InstanceId),
                    p.CollectionTime)).ToList();

            // An id that matches no plan throws instead of returning an empty list.
            if (retVal.Count == 0)
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");

            return retVal;
        }

        #endregion

        #region Suspend/Resume

        #region Scenario

        /// <summary>
        /// a sleep-study scenario instance
        /// </summary>
        private record ScenarioInstance(DateTime Timestamp, List<SleepStudyEvent> Events);

        #endregion

        #region private vars

        private readonly ItemId _suspendResumeItemId = new("SuspendResumeEvent");

        private readonly DatatypeId _suspendResumeDatatypeId =
            new SuspendResumeEvent().Metadata.DatatypeId;

        /// <summary>
        /// Shared by both suspend/resume sources through Deliver and drained by
        /// CollectSuspendResumeEvent, under a lock on the queue itself. It has no size cap.
        /// </summary>
        private readonly Queue<SuspendResumeEvent> _cachedSuspendResumeEvents = new();

        private const int MaxCachedScenarios = 10;
        /// <summary>
        /// Keyed by scenario instance id; it holds the sleep-study events gathered so far until a
        /// scenario reaches four events.
        /// </summary>
        private Dictionary<ulong, ScenarioInstance> _scenariosCacheMap = new();

        private IEventListener _powerModeChangedEventListener;

        private IEventListener _sleepStudyEventListener;

        #endregion

        #region methods

        /// <summary>
        /// Converts power-mode notifications into Suspend or Resume events. Any other mode returns
        /// without delivering anything.
        /// </summary>
        private void OnPowerModeChanged(PowerModeChangedEvent e)
        {
            if (e.Mode != PowerModeChangedEvent.PowerMode.Resume && e.Mode != PowerModeChangedEvent.PowerMode.Suspend)
                return;

            // Passing a DateTime to FromDateTimeOffset goes through the implicit DateTimeOffset
            // conversion. That treats Utc-kind values as UTC and other kinds as local time, so no
            // ToUniversalTime call is needed here.
            DateTime occurrenceTime = e.OccurrenceTime;
            var datatype = new SuspendResumeEvent
            {
                Timestamp = Timestamp.FromDateTimeOffset(occurrenceTime),
                Type = e.Mode == PowerModeChangedEvent.PowerMode.Resume
                    ? SuspendResumeEventType.Resume
                    : SuspendResumeEventType.Suspend
            };

            Deliver(datatype);
        }

        #endregion

        #region SleepStudyEvent

        /// <summary>
        /// Groups sleep-study events by scenario instance id. When a scenario has four events, the
        /// method pulls out the enter and exit reasons, the start and end times and SleepEntered,
        /// then delivers a HibernateEnter/Exit pair, a SleepEnter/Exit pair, or nothing.
        /// </summary>
        private void OnSleepStudyEvent(SleepStudyEvent e)
        {
            const string kernelPowerProvider = "Microsoft-Windows-Kernel-Power";
            const string sleepStudyProvider = "Microsoft-Windows-SleepStudy";

            // The V2 property is preferred and the older name is the fallback. If neither is
            // present, the event is logged and dropped, and no scenario is touched.
            object value = e.GetPayloadProperty("ScenarioInstanceIdV2") ?? e.GetPayloadProperty("ScenarioInstanceId");
            if (value is null)
            {
                _log.Error($"cannot find 'ScenarioInstanceId' or 'ScenarioInstanceIdV2' from the payload of {e.EventName} event");
                return;
            }

            // Accepts any numeric payload type. A negative or non-numeric value throws out of this
            // handler.
            var scenarioInstanceId = Convert.ToUInt64(value);
            _log.Trace($"Received event of id = {e.TraceEventId}, scenarioInstanceId = {scenarioInstanceId}\n{JsonConvert.SerializeObject(e, Formatting.Indented)}");

            ScenarioInstance scenario = null;
            lock (_scenariosCacheMap)
            {
                if (!_scenariosCacheMap.TryGetValue(scenarioInstanceId, out scenario))
                {
                    // Before a new scenario is added, the map is trimmed by oldest creation time
                    // until it holds at most MaxCachedScenarios (10) entries. The eleventh
                    // distinct scenario therefore fits, and the map can reach 11 before the next
                    // trim.
                    while (_scenariosCacheMap.Count > MaxCachedScenarios)
                    {
                        var oldest = _scenariosCacheMap.OrderBy(kvp => kvp.Value.Timestamp).First();
                        _scenariosCacheMap.Remove(oldest.Key);
                    }

                    // This creation time is used only to pick which scenario to trim; it never
                    // appears in the delivered events.
                    scenario = new ScenarioInstance(DateTime.Now, new List<SleepStudyEvent>());
                    _scenariosCacheMap.Add(scenarioInstanceId, scenario);
                }

                // The first three events of a scenario return here. The fourth continues, and a
                // repeated event also counts toward the four.
                scenario.Events.Add(e);
                if (scenario.Events.Count < 4)
                    return;

                // The entry is removed while the lock is still held, so later events with the same
                // id start a new scenario. The work below uses the local reference outside the
                // lock.
                _scenariosCacheMap.Remove(scenarioInstanceId);
            }

            _log.Trace($"gathered 4 events for scenario instance id {scenarioInstanceId}: {string.Join(", ", scenario.Events.Select(ev => $"({ev.TraceEventId}, {ev.ProviderName})"))}");

            long enterReason = 0;
            long exitReason = 0;
            DateTime startTime = default;
            DateTime endTime = default;
            bool? sleepEntered = null;

            // The flag on the fourth event selects the layout. The Windows 11 branch takes start
            // and stop from the SleepStudy provider and reads the start time from a payload
            // FILETIME. The other branch takes all four events from Kernel-Power and uses their
            // timestamps.
            if (e.IsWindows11)
            {
                SleepStudyEvent enterReasonEvent = null;
                SleepStudyEvent exitReasonEvent = null;
                SleepStudyEvent scenarioStartEvent = null;
                SleepStudyEvent scenarioStopEvent = null;
                try
                {
                    // Each lookup takes the first match. A missing kind throws its identifying
                    // text, which is caught and logged, and the scenario is dropped.
                    enterReasonEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.CsEnterReason &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception($"({SleepStudyEvent.TarceEventId.CsEnterReason}, {kernelPowerProvider})");

                    exitReasonEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.CsExitReason &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception($"({SleepStudyEvent.TarceEventId.CsExitReason}, {kernelPowerProvider})");

                    scenarioStartEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.ScenarioStartReason &&
                            ev.ProviderName == sleepStudyProvider)
                        ?? throw new Exception($"({SleepStudyEvent.TarceEventId.ScenarioStartReason}, {sleepStudyProvider})");

                    scenarioStopEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.ScenarioStopReason &&
                            ev.ProviderName == sleepStudyProvider)
                        ?? throw new Exception($"({SleepStudyEvent.TarceEventId.ScenarioStopReason}, {sleepStudyProvider})");
                }
                catch (Exception ex)
                {
                    _log.Error($"in scenario instance id = {scenarioInstanceId}: event {ex.Message} is not found in the 4 events");
                    return;
                }

                try
                {
                    var field = "Reason";
                    value = enterReasonEvent.GetPayloadProperty(field)
                            ?? throw new Exception($"cannot find '{field}' from the payload of CSEnterReason event");
                    // This unboxing succeeds only if the payload holds a boxed long; an int-typed
                    // payload throws InvalidCastException and is logged below.
                    enterReason = (long)value;

                    value = exitReasonEvent.GetPayloadProperty(field)
                            ?? throw new Exception($"cannot find '{field}' from the payload of CSExitReason event");
                    exitReason = (long)value;

                    field = "CurrentSystemTime";
                    value = scenarioStartEvent.GetPayloadProperty(field)
                            ?? throw new Exception($"cannot find '{field}' from the payload of ScenarioStartReasone event");
                    // FromFileTime gives local time; the Deliver calls below convert it back with
                    // ToUniversalTime.
                    startTime = DateTime.FromFileTime((long)value);

                    endTime = scenarioStopEvent.Timestamp;

                    field = "SleepEntered";
                    // A missing or non-bool SleepEntered becomes null instead of an error. Null is
                    // then treated like false.
                    sleepEntered = exitReasonEvent.GetPayloadProperty(field) is bool entered ? entered : null;
                }
                catch (Exception ex)
                {
                    _log.Error($"in scenario instance id = {scenarioInstanceId}: failed to retrieving field: {ex.Message}");
                    return;
                }
            }
            else
            {
                SleepStudyEvent enterReasonEvent = null;
                SleepStudyEvent exitReasonEvent = null;
                SleepStudyEvent scenarioStartEvent = null;
                SleepStudyEvent scenarioStopEvent = null;
                try
                {
                    enterReasonEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.CsEnterReason &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception(SleepStudyEvent.TarceEventId.CsEnterReason.ToString());

                    exitReasonEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.CsExitReason &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception(SleepStudyEvent.TarceEventId.CsExitReason.ToString());

                    // In this branch the scenario boundaries come from Kernel-Power instance
                    // start/stop events, not from the SleepStudy provider.
                    scenarioStartEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.ScenarioInstanceStart &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception(SleepStudyEvent.TarceEventId.ScenarioInstanceStart.ToString());

                    scenarioStopEvent = scenario.Events.FirstOrDefault(ev =>
                            ev.TraceEventId == SleepStudyEvent.TarceEventId.ScenarioInstanceStop &&
                            ev.ProviderName == kernelPowerProvider)
                        ?? throw new Exception(SleepStudyEvent.TarceEventId.ScenarioInstanceStop.ToString());
                }
                catch (Exception ex)
                {
                    _log.Error($"In scenario instance id = {scenarioInstanceId}: event ({ex.Message}, {kernelPowerProvider}) is not found in the 4 events");
                    return;
                }

                try
                {
                    var field = "Reason";
                    value = enterReasonEvent.GetPayloadProperty(field)
                            ?? throw new Exception($"cannot find '{field}' from the payload of CSEnterReason event");
                    enterReason = (long)value;

                    value = exitReasonEvent.GetPayloadProperty(field)
                            ?? throw new Exception($"cannot find '{field}' from the payload of CSExitReason event");
                    exitReason = (long)value;

                    // Both times are taken from the events' own timestamps, not from a payload
                    // field.
                    startTime = scenarioStartEvent.Timestamp;
                    endTime = scenarioStopEvent.Timestamp;

                    field = "SleepEntered";
                    sleepEntered = exitReasonEvent.GetPayloadProperty(field) is bool entered ? entered : null;
                }
                catch (Exception ex)
                {
                    _log.Error($"in scenario instance id = {scenarioInstanceId}: failed to retrieving field: {ex.Message}");
                    return;
                }
            }

            // An enterReason of 0x14 is always treated as a hibernation. Other exit reasons only
            // cause a warning, apart from the SleepEntered check below.
            if (enterReason == 0x14)
            {
                if (exitReason != 0x19)
                {
                    _log.Warning($"un-expected condition but still determined as a hibernation: enterReason = 0x14 (Sleep, Hibernate, or Shutdown) is followed by exitReason = 0x{exitReason:x}");
                }

                // With SleepEntered true, the 0x14 scenario is dropped without delivering
                // anything; null and false both go on to the hibernate pair.
                if (sleepEntered == true)
                {
                    _log.Debug($"unknown condition to inspect: in a scenario of enterReason = {enterReason:x} and exitReason = {exitReason:x}, the field 'SleepEntered' in CSExitReason should be false but it is true");
                    return;
                }

                // Enter and exit are delivered in this order, so the queue and collection output
                // keep them in sequence.
                Deliver(new SuspendResumeEvent
                {
                    Timestamp = Timestamp.FromDateTime(startTime.ToUniversalTime()),
                    Type = SuspendResumeEventType.HibernateEnter
                });
                Deliver(new SuspendResumeEvent
                {
                    Timestamp = Timestamp.FromDateTime(endTime.ToUniversalTime()),
                    Type = SuspendResumeEventType.HibernateExit
                });
                return;
            }

            // For any enterReason other than 0x14, only SleepEntered true produces a SleepEnter at
            // startTime and a SleepExit at endTime.
            if (sleepEntered == true)
            {
                Deliver(new SuspendResumeEvent
                {
                    Timestamp = Timestamp.FromDateTime(startTime.ToUniversalTime()),
                    Type = SuspendResumeEventType.SleepEnter
                });
                Deliver(new SuspendResumeEvent
                {
                    Timestamp = Timestamp.FromDateTime(endTime.ToUniversalTime()),
                    Type = SuspendResumeEventType.SleepExit
                });
                return;
            }

            // Reached when SleepEntered is false or null; the scenario produces no events.
            _log.Trace($"the scenario of enterReason = {enterReason:x} and exitReason = {exitReason:x} is ignored because the field 'SleepEntered' is false");
        }

        #endregion

        #region deliver

        /// <summary>
        /// Each delivered event raises its own notification, so a hibernate or sleep pair raises
        /// two. The notification carries the current local time, not the event's time.
        /// </summary>
        private void Deliver(SuspendResumeEvent e)
        {
            lock (_cachedSuspendResumeEvents)
            {
                _cachedSuspendResumeEvents.Enqueue(e);
            }

            // The notification is raised after the lock is released, so a collection it triggers
            // can take the lock and see the new event.
            OnDatatypeValueChanged(new DatatypeValueChangedArg(
                DateTimeOffset.Now,
                _suspendResumeDatatypeId, _suspendResumeItemId));
        }

        #endregion

        #region start/stop

        /// <summary>
        /// Each listener is registered in its own try, so if one fails the other is still set up.
        /// </summary>
        private void OnStart_SuspendResume()
        {
            if (_sns is null)
            {
                _log.Error($"OnStart_SuspendResume: {nameof(ISystemNotificationSupport)} cannot be found");
                return;
            }

            try
            {
                _powerModeChangedEventListener = _sns.GetEventListener<PowerModeChangedEvent>(OnPowerModeChanged);
                _powerModeChangedEventListener.RunAsync();
            }
            catch (Exception e)
            {
                _log.Error("failed to subscribe the power mode change event").Debug(e);
            }

            try
            {
                _sleepStudyEventListener = _sns.GetEventListener<SleepStudyEvent>(OnSleepStudyEvent);
                _sleepStudyEventListener.RunAsync();
            }
            catch (Exception e)
            {
                _log.Error("failed to subscribe the sleep study event").Debug(e);
            }
        }

        /// <summary>
        /// Only the listeners are disposed; queued events and partly gathered scenarios are kept
        /// across a stop and start.
        /// </summary>
        private void OnStop_SuspendResume()
        {
            using (DebugEx.TraceEntryAndExit(nameof(OnStop_SuspendResume)))
            {
                try
                {
                    _powerModeChangedEventListener?.Dispose();
                }
                catch (Exception e)
                {
                    _log.Error("failed to unsubscribe the power mode change event").Debug(e);
                }

                try
                {
                    _sleepStudyEventListener?.Dispose();
                }
                catch (Exception e)
                {
                    _log.Error("failed to unsubscribe the sleep study resume event").Debug(e);
                }
            }
        }

        #endregion

        #region CollectionMethod

        /// <summary>
        /// Drains the queue in arrival order. Each item's collection time comes from the event's
        /// own timestamp, so an enter/exit pair keeps its start and end times.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<SuspendResumeEvent>> CollectSuspendResumeEvent(
            ItemId itemId,
            CancellationToken cancellationToken)
        {
            if (itemId.IsSpecific && itemId != _suspendResumeItemId)
                throw new ArgumentOutOfRangeException($"the item '{itemId}' does not exist");

            var retVal = new List<CollectionDatatypeItem<SuspendResumeEvent>>();
            lock (_cachedSuspendResumeEvents)
            {
                while (_cachedSuspendResumeEvents.Any())
                {
                    var item = _cachedSuspendResumeEvents.Dequeue();
                    retVal.Add(new CollectionDatatypeItem<SuspendResumeEvent>(item,
                        _suspendResumeItemId,
                        item.Timestamp.ToDateTimeOffset()));
                }
            }

            return retVal;
        }

        #endregion

        #endregion

        #region LifeCycle

        /// <summary>
        /// Set once in OnStart and possibly null. Each OnStart_ method checks it separately and
        /// either logs an error or returns.
        /// </summary>
        private ISystemNotificationSupport _sns;

        /// <summary>
        /// The base starts first, then the notification plugin is looked up. A missing plugin is
        /// logged, but the power plan setup, which does not need it, and the other areas still run.
        /// </summary>
        public override void OnStart()
        {
            using (DebugEx.TraceEntryAndExit($"{nameof(PowerManagementCollector)}.{nameof(OnStart)}"))
            {
                base.OnStart();

                _sns = _agent.PluginManager.FindPlugin<ISystemNotificationSupport>();
                if (_sns is null)
                    _log.Error($"the plugin which supports {nameof(ISystemNotificationSupport)} is not found");

                OnStart_PowerPlan();
                OnStart_AdapterPlug();
                OnStart_SuspendResume();
                OnStart_EppPower();
            }
        }

        /// <summary>
        /// Stops the areas in the reverse order of OnStart and calls the base last, after every
        /// listener has been disposed.
        /// </summary>
        public override void OnStop()
        {
            using (DebugEx.TraceEntryAndExit($"{nameof(PowerManagementCollector)}.{nameof(OnStop)}"))
            {
                OnStop_EppPower();
                OnStop_SuspendResume();
                OnStop_AdapterPlug();
                base.OnStop();
            }
        }

        #endregion
    }
}

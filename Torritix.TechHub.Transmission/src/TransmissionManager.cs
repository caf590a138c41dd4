/*
 * Queues outgoing transmission data, persists each unit through the data manager and hands it to
 * discovered transmitter plugins when its scheduled time comes. Construction only wires
 * dependencies and events; real setup runs lazily when the initialization conditions are
 * evaluated, which calls InitializeAsync to prepare network and transmission settings, initialize
 * transmitters, restore the persisted queue and subscribers, and start the queue monitor. Public
 * methods wait on the notification support until those conditions hold. Transmission results
 * decide whether a unit is removed, retried at once or requeued with a growing requeue count until
 * it is dropped. Clients learn of state changes through one observer per client app id and
 * per-transmission subscriptions, with states cached in memory and persisted for clients that
 * reconnect.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.PrivacyPlugin.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Observability;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using Microsoft.VisualStudio.Threading;
using BELVEDOR.Manager.Interfaces;
using TransmissionTaskMethod = System.Func<System.Threading.Tasks.Task<Torritix.TechHub.Common.PluginInterfaces.Transmission.ITransmissionResultAction>>;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;


[assembly: PluginAssembly("{f92f513c-78cd-46ca-88a3-8dca12e24ae0}")]

namespace Torritix.TechHub.Transmission
{
    /// <summary>
    /// Two plugins are required by id, and only the second allows dynamic resolving; the interfaces
    /// listed as known dependency types are the ones this class looks up later through the plugin
    /// helper or the agent.
    /// </summary>
    [DtpPlugin("{f92f513c-78cd-46ca-88a3-8dca12e24ae0}", 
        name: "Transmission Manager Plugin",
        description: "Transmits DTP data")]
    [DtpPublisher]
    [PluginRequires(Id="{d0187e3d-e664-4626-8dac-795fdbba9852}", Version="3.1.3.8174", AllowDynamicResolving=false)]
    [PluginRequires(Id="{a7036587-de7b-46a5-a946-647c1916408d}", Version="3.1.3.8174", AllowDynamicResolving = true)]
    [PublishedInterface(typeof(ITransmissionManager))]
    [DependencyKnownTypes(typeof(ICollectionManager), typeof(IDataManager), typeof(ITelemetryConsent), typeof(IConfigurationRequestHandler))]
    public class TransmissionManager: DebugExProperty, ITransmissionManager
    {
        private const string Name = "Transmission Manager Plugin";
        /// <summary>
        /// Tag passed to DtpLog.Create, so every log entry from this class carries it.
        /// </summary>
        private const string LogId = "TxManager";
        private const string Description = "Transmits DTP data";
        private const string TelemetryConsentPluginId = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}";
        /// <summary>
        /// Holds one transmitter per Transmitter value; Dictionary.Add throws ArgumentException on
        /// a second transmitter for the same value, which FindTransmitters catches so the first one
        /// registered stays.
        /// </summary>
        private readonly Dictionary<Transmitter, ITransmitter> _transmitters = new ();
        private readonly IDtpLog _log;
        /// <summary>
        /// Evaluates the condition list built in the constructor; WaitForStartAsync on it gates
        /// most public methods until every condition has returned true.
        /// </summary>
        private readonly InitializationNotificationSupport _notificationSupport;
        /// <summary>
        /// Resolves the collection and data manager plugins; the two properties below ask it again
        /// on each access, so they stay null until those plugins are available.
        /// </summary>
        private readonly PluginDependencyHelper _pluginHelper;
        private ICollectionManager _collectionManager => _pluginHelper.GetPlugin<ICollectionManager>();
        private IDataManager _dataManager => _pluginHelper.GetPlugin<IDataManager>();
        private readonly FileSystemUtility _fileSystemUtility;
        private readonly TransmissionSettings _transmissionSettings;
        /// <summary>
        /// Lets only one TryInitializeTransmittersAsync run at a time.
        /// </summary>
        private readonly SemaphoreSlim _initSync = new (1, 1);
        /// <summary>
        /// Cancelled in Dispose; its token is used for transmitter setup, queue restore,
        /// per-transmitter transmission, requeueing and the offload loops.
        /// </summary>
        private readonly CancellationTokenSource _cts = new ();
        /// <summary>
        /// Groups the keys this class reads and writes in a data unit's CustomPayloadMetadata.
        /// </summary>
        private struct CustomPayloadMetadataKeys
        {
            /// <summary>
            /// The value is stored as a decimal string; a missing key is read as zero.
            /// </summary>
            public const string RequeueCountKey = "requeue_count";
        }
        private readonly IAgent _agent;
        private readonly ITelemetryConsent _telemetryConsent;
        /// <summary>
        /// Not readonly because ConditionedSignalInitialization looks the handler up again while it
        /// is still null.
        /// </summary>
        private IConfigurationRequestHandler _configurationRequestHandler;
        private IPrivacy _privacy;
        private readonly IPersistentStore _persistentStore;
        /// <summary>
        /// Set after the first pass that reaches the transmitter loop; once true,
        /// TryInitializeTransmittersAsync returns immediately.
        /// </summary>
        private bool _transmittersInitialized;
        private GlobalNetworkSettings _networkSettings;

        /// <summary>
        /// Scheduled queue keyed by action time, where units sharing a time form a bucket whose
        /// size is capped by BucketMaxTduCount.
        /// </summary>
        private IScheduledQueue<TransmissionDataUnit> _dataQueue;
        /// <summary>
        /// Guards the bucket-count check and the enqueue in AddToQueue together, so two callers
        /// cannot both see room in the same bucket and overfill it.
        /// </summary>
        private readonly object _queueSync = new ();
        /// <summary>
        /// Last known state per client app id and transmission id, written by
        /// NotifyClientInternalAsync; every access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<(ClientAppId, TransmissionId), TransmissionState> _currentTransmissionState = new ();
        /// <summary>
        /// Set at the end of InitializeAsync so later calls return early; FindTransmitters also
        /// checks it.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Returned as is by GetAgentPluginInfo.
        /// </summary>
        private readonly Torritix.Client.Framework.Common.AgentPluginInfo AgentPluginInfo = new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = PluginInformation.Transmission.TransmissionManager.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginApiVersion = "3.1.3.8174",
            PluginEnabled = true,
        };

        private readonly object _proxySync = new ();
        /// <summary>
        /// Allows one offload run at a time; OffloadDataFromQueueAsync waits on it with a zero
        /// timeout and returns at once when another run holds it.
        /// </summary>
        private readonly SemaphoreSlim _offloadSem = new (1, 1);
        private bool _disposed;
        /// <summary>
        /// At most one observer per client app id; RegisterObserverAsync replaces an existing
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<ClientAppId, IObserver<TransmissionStatus>> _observers = new ();
        /// <summary>
        /// Client identity used when asking the collection manager for system and operating system
        /// data.
        /// </summary>
        private ClientAppId _appId = new ClientAppId("{11f16b1d-d979-490c-9f0b-a118d6b58017}");
        private ITimeManager _timeManager = new TimeManager();
        private INetworkHelper _networkHelper = new NetworkHelper();
        /// <summary>
        /// Maps a transmission id to the client app ids that asked for its updates; filled by
        /// SubscribeToTransmissionUpdatesAsync and by restoring persisted subscribers.
        /// </summary>
        private ConcurrentDictionary<TransmissionId, ConcurrentHashSet<ClientAppId>> _subscribers = new ();

        /// <summary>
        /// Passes null network settings so InitializeAsync creates them with the default network
        /// helper.
        /// </summary>
        public TransmissionManager(IAgent agent)
            : this(agent, new ScheduledQueue<TransmissionDataUnit>(), new FileSystemUtility(), null)
        {
        }

        /// <summary>
        /// For testing only
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="scheduledQueue"></param>
        /// <param name="fileSystemUtility"></param>
        /// <param name="globalNetworkSettings"></param>
        internal TransmissionManager(
            IAgent agent,
            IScheduledQueue<TransmissionDataUnit> scheduledQueue, 
            FileSystemUtility fileSystemUtility, 
            GlobalNetworkSettings globalNetworkSettings)
        {
            // Fields are assigned before the condition list and event handlers below, since those
            // lambdas read them when they run.
            this._agent = agent;
            // The consent object is created here, but whether its dependency is resolved is only
            // checked by the fourth initialization condition.
            this._telemetryConsent = _agent.Create<ITelemetryConsent>();
            this._networkSettings = globalNetworkSettings;
            this._dataQueue = scheduledQueue;
            this._fileSystemUtility = fileSystemUtility;
            this._log = DtpLog.Create(LogId);
            this._transmissionSettings = new TransmissionSettings(new ConfigurationManager(), _log);
            // Either lookup may return null at construction time; the configuration handler is
            // looked up again in ConditionedSignalInitialization.
            this._configurationRequestHandler = agent.PluginManager.FindPluginByType<IConfigurationRequestHandler>();
            this._privacy = agent.PluginManager.FindPluginByType<IPrivacy>();
            _persistentStore = new PersistentStore(_log);

            // Initialization is signalled only when every condition returns true; the sixth
            // condition runs InitializeAsync itself, so evaluating the list can start the queue.
            _notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[]
            {
                () => _collectionManager != null,
                () => _dataManager != null,
                () => _configurationRequestHandler != null,
                () => {
                    try
                    {
                        // The returned task is neither awaited nor inspected, so only a
                        // synchronous throw from the call makes this condition false.
                        _telemetryConsent.GetTelemetryConsentAsync(); // throws exception if that dependency is not resolved
                        _log.Trace("Returning TRUE as no exception in _telemetryConsent.GetTelemetryConsentAsync()");
                        return true;
                    }
                    catch (Exception e)
                    {
                        _log.Trace(e, "Returning FALSE as exception while in _telemetryConsent.GetTelemetryConsentAsync() ");
                        return false;
                    }
                },
                () => _transmitters.Any(), 
                () =>
                {
                    // Keeps InitializeAsync from running before any transmitter has been
                    // discovered.
                    if (!_transmitters.Any())
                    {
                        return false;
                    }

                    // Transmitter shall be initialized before signaling this service initialized. Do it now (again).
                    _log.Trace("About to call InitializeAsync().Wait()");
                    // Blocks the evaluating thread until InitializeAsync finishes; after the first
                    // full run InitializeAsync returns early, so later evaluations only re-read
                    // the flag.
                    InitializeAsync().Wait();
                    _log.Trace("Successfully returned from InitializeAsync().Wait()");
                    // Stays false while the collection manager is missing, because
                    // TryInitializeTransmittersAsync then returns without setting the flag.
                    return _transmittersInitialized;
                },
                () => _dataQueue != null && _dataQueue.IsStarted
            });

            // Re-raises the support object's notifications through this class's public event.
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

            // When either watched dependency reports Initialized, the conditions are checked
            // again, since the two data-manager conditions may now hold.
            _pluginHelper = new PluginDependencyHelper(agent, _log, new[]
                                                                    {
                                                                        typeof(ICollectionManager),
                                                                        typeof(IDataManager)
                                                                    }, (e) =>
                                                                          {
                                                                              if (e.CurrentState == InitializationState.Initialized)
                                                                              {
                                                                                  ConditionedSignalInitialization();
                                                                              }
                                                                          });

            // Subscribed before the queue is started in InitializeAsync, so no due item is raised
            // without a handler.
            _dataQueue.QueueItemAvailable += OnQueueItemAvailableAsync;

            // Discovery goes through AgentInstance.Current rather than the agent argument; each
            // batch of started plugins is scanned for transmitters.
            AgentInstance.Current.PluginManager.PluginsStarted += (_, e) => FindTransmitters(e.ChangedPlugins);
        }

        /// <summary>
        /// Runs from plugin callbacks, so every exception is logged here instead of propagating to
        /// the caller. Checking the conditions can run InitializeAsync synchronously through the
        /// sixth condition.
        /// </summary>
        internal void ConditionedSignalInitialization()
        {
            try
            {
                if (_configurationRequestHandler == null)
                {
                    _configurationRequestHandler =
                        AgentInstance.Current.PluginManager.FindPluginByType<IConfigurationRequestHandler>();
                }

                if (_notificationSupport.InitializationConditionsMet())
                {
                    _notificationSupport.SignalInitialization();
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Failure during the Conditioned Initialization Signalization");
            }
        }

        /// <summary>
        /// Order matters: network settings must exist before transmission settings and transmitters
        /// are initialized, and the persisted queue is restored before monitoring starts so
        /// restored items are already present. Only the network step uses the ct argument; later
        /// steps use the class token.
        /// </summary>
        private async Task InitializeAsync(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            // The flag is checked without a lock, so concurrent callers may both pass this check
            // before either sets it.
            if (_initialized) { return; }

            // Keeps settings injected through the internal constructor; otherwise builds them from
            // the helpers held by this class.
            _networkSettings ??= new GlobalNetworkSettings(_networkHelper, _telemetryConsent, _persistentStore, _log, _agent);
            await _networkSettings.InitializeAsync(ct).ConfigureAwait(false);

            // Initialize settings after proper setting configuration preparation (i.e. network settings)
            _transmissionSettings.Initialize();
            // Lets a changed QueueInterval restart the queue monitor with the new value.
            _transmissionSettings.RuntimeConfigurationChanged += RuntimeConfigurationChangedHandler;

            await TryInitializeTransmittersAsync(_cts.Token).ConfigureAwait(false);
            await TryRestoreDataQueueAsync(_cts.Token).ConfigureAwait(false);
            
            try
            {
                _log.Info($"Starting data queue with interval: {_transmissionSettings.QueueInterval}!");
                // A failure to start is logged as fatal and not rethrown, and _initialized is
                // still set below, so this method does not try again.
                _dataQueue.StartMonitor(_transmissionSettings.QueueInterval, CheckNetworkAsync, _timeManager, false);
            }
            catch (Exception e)
            {
                _log.Fatal($"Failed to initialize configuration and start the queue: {e}");
            }

            _initialized = true;
        }
        
        /// <summary>
        /// Only a change to QueueInterval is acted on; any other setting name is ignored, and the
        /// handler returns false in every case.
        /// </summary>
        private bool RuntimeConfigurationChangedHandler(string name)
        {
            if (name == nameof(_transmissionSettings.QueueInterval))
            {
                _log.Info("Stopping data queue temporarily...");
                // The monitor is stopped before restarting because StartMonitor takes the interval
                // as an argument when it is started.
                _dataQueue.Stop(_cts.Token);
                _log.Info($"Restarting data queue with interval: {_transmissionSettings.QueueInterval}!");
                _dataQueue.StartMonitor(_transmissionSettings.QueueInterval, CheckNetworkAsync, _timeManager, false);
            }
            return false;
        }

        /// <summary>
        /// Uses the strategy from settings. An exception counts as network available, so a broken
        /// check does not hold back transmission and the transmitter reports the real failure.
        /// </summary>
        private async Task<bool> CheckNetworkAsync()
        {
            try
            {
                return await _networkHelper.IsNetworkAvailableAsync(_transmissionSettings.NetworkCheckStrategy);
            }
            catch (Exception e)
            {
                _log.Warning(e, "Failed to check the network. Passing the work to the transmitters");
                return true;
            }
        }
        
        /// <summary>
        /// Called by the queue when a unit's action time is due and by the offload loop. Only
        /// PriorityHigh skips the upload-hour check. For example, with allowed hours 8, 10 and 13,
        /// a normal unit due at 9:15 has hour 9, is not allowed, and is requeued from the current
        /// time instead of transmitted.
        /// </summary>
        private async Task OnQueueItemAvailableAsync(DateTimeOffset actionTime, TransmissionDataUnit item)
        {
            // A failure of single item should not prevent others from transmitting
            try
            {
                _log.Info($"{nameof(OnQueueItemAvailableAsync)}: new tdu added for TID: {item.Id} with action time {actionTime}");
                if (item.Configuration.Priority != Priority.PriorityHigh && !_transmissionSettings.AllowedUploadHours.Contains(actionTime.Hour))
                {
                    _log.Trace($"{nameof(OnQueueItemAvailableAsync)}: Requeue Data {item.Id}");
                    await RequeueDataAsync(item, DateTimeOffset.UtcNow, _cts.Token).ConfigureAwait(false);
                    return;
                }

                _log.Trace($"{nameof(OnQueueItemAvailableAsync)}: Transmitting {item.Id}");
                // Passes no token, so only the class token used inside TransmitAsync can stop the
                // attempts.
                await TransmitAsync(item, default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Warning($"Failed to transmit a data unit {item.Id}: {ex}");
            }
        }
        
        /// <summary>
        /// Selects transmitters by routing: a client with a configured transmitter goes only to the
        /// matching key, any other client only to keys matching Astra. The chosen transmitters run
        /// concurrently; if none match, the method completes and no transmitter sees the unit.
        /// </summary>
        private async Task TransmitAsync(TransmissionDataUnit item, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var tasks = _transmitters
                        .Where(kvp => _transmissionSettings.TransmitterRoutingConfiguration.TryGetValue(item.ClientInfo.ClientAppId, out Transmitter configuredTransmitter)
                            ? kvp.Key.Equals(configuredTransmitter)
                         // If this client is not configured as routed to any transmitter, default to Torritix.TechHub.Common.Transmitter.Astra
                         : kvp.Key is Astra)
                        .Select(kvp => TryTransmitAsync(kvp.Value, item, _cts.Token))
                        .ToList();

            await (tasks.Any() ? Task.WhenAll(tasks) : Task.CompletedTask).ConfigureAwait(false);
        }

        public Torritix.Client.Framework.Common.AgentPluginInfo GetAgentPluginInfo()
        {
            return AgentPluginInfo;
        }

        /// <summary>
        /// Left empty; startup is driven by the plugin-started event and the initialization
        /// conditions.
        /// </summary>
        public void OnStartPlugin()
        {
        }

        /// <summary>
        /// Stopping the plugin disposes it.
        /// </summary>
        public void OnStopPlugin()
        {
            Dispose();
        }
        
        /// <summary>
        /// Formats the measured time as hours, minutes, seconds and milliseconds, so 1.5 seconds
        /// logs as 00:00:01.500.
        /// </summary>
        private void Log(Performance p, string timedData)
        {
            _log.Trace($"{timedData} took : {p.ExecutionTimeSpan:hh\\:mm\\:ss\\.fff}");
        }

        /// <summary>
        /// Waits for initialization, schedules and persists a new unit, notifies subscribers that
        /// it is queued, and returns its new id. Realtime units are not put in the queue but are
        /// still persisted and are transmitted before this method returns, so the caller waits
        /// through every immediate retry.
        /// </summary>
        public async Task<TransmissionId> TransmitDataAsync(TransmissionData data, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            _log.Trace("TransmitDataAsync: start queueing data...");
            var now = _timeManager.GetCurrentUtcTime();
            // The schedule is an infinite lazy sequence; it is only enumerated by AddToQueue when
            // the unit goes into the queue.
            var expectedTransmissionTimes = ComputeTransmissionSchedule(data, now);
            var dataUnit = new TransmissionDataUnit(data, TransmissionId.New(), DateTimeOffset.UtcNow);
            
            // Closure only yields, so the rest of this method continues asynchronously.
            await Closure(data);

            // When privacy mode is on, the anonymized unit replaces the original for persistence,
            // notification and transmission; the schedule was already computed from the original
            // data.
            if (await _configurationRequestHandler.GetTransmissionPrivacyModeAsync(ct) == TransmissionPrivacyMode.On)
            {
                _log.Trace("Transmission privacy mode is enabled. Anonymizing data...");
                dataUnit = await _privacy.AnonymizeAsync(dataUnit).ConfigureAwait(false);
            }

            var actionTime = now;
            // Realtime units get the prefix Not, since they skip the local queue.
            _log.Info($"{(data.Configuration.Priority != Priority.PriorityRealtime ? "" : "Not ")}Adding TID \"{dataUnit.Id}\" to local queue as the priority is {data.Configuration.Priority}");
            if (data.Configuration.Priority != Priority.PriorityRealtime)
            {
                actionTime = AddToQueue(dataUnit, expectedTransmissionTimes);
            }

            try
            {
                // Persisting at the action time lets TryRestoreDataQueueAsync put the unit back at
                // the same schedule after a restart.
                await _dataManager.PersistQueueItemAsync(actionTime, dataUnit, ct);
            }
            catch (Exception e)
            {
                // Undoes the enqueue so the queue holds nothing that was not persisted, then
                // rethrows to the caller.
                _dataQueue.RemoveWhere(d => d.Id == dataUnit.Id);
                _log.Error($"Failed to persist data queue item: {e}");
                throw;
            }

            // Reaching HighWatermark starts offloading without awaiting it, so this call does not
            // wait for the queue to shrink.
            if (_dataQueue.Count() >= _transmissionSettings.HighWatermark )
            {
                // Do not await this
                OffloadDataFromQueueAsync().ConfigureAwait(false);
            }
            
            // Clients without a routing entry are reported against Transmitter.Astra; the same
            // lookup recurs wherever a status is built.
            var transmitter = _transmissionSettings.TransmitterRoutingConfiguration.TryGetValue(data.ClientInfo.ClientAppId, out Transmitter configuredTransmitter) 
                              ? configuredTransmitter 
                              : Transmitter.Astra;
            // Clients with no subscription for this id get the Queued state persisted instead of
            // delivered.
            await NotifyClientAsync(dataUnit, transmitter, TransmissionState.Queued, string.Empty, ct).ConfigureAwait(false);

            if (data.Configuration.Priority == Priority.PriorityRealtime)
            {
                _log.Trace($"Transmitting TDU with TID: {dataUnit.Id} immediately as the priority is: {data.Configuration.Priority}");
                // The caller's token only covers the check at the start of TransmitAsync; the
                // transmitters themselves get the class token.
                await TransmitAsync(dataUnit, ct).ConfigureAwait(false);
            }
            
            return dataUnit.Id;
        }

        /// <summary>
        /// Realtime and high priority use fixed-size buckets from now; normal, retry and any other
        /// priority use the allowed upload hours.
        /// </summary>
        private IEnumerable<DateTimeOffset> ComputeTransmissionSchedule(TransmissionData data, DateTimeOffset now)
        {
            return data.Configuration.Priority switch
            {
                Priority.PriorityNormal or Priority.PriorityRetry => ComputeNormalPriorityBuckets(now),
                Priority.PriorityRealtime or Priority.PriorityHigh => ComputeHighPriorityBuckets(now),
                _ => ComputeNormalPriorityBuckets(now)
            };
        }

        /// <summary>
        ///  Register the observer (subscriber) to be called back on state changes. 
        ///  Only one subscriber per client app ID is allowed. Already registered subscriber will be replaced.
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="observer"></param>
        /// <param name="ct"></param>
        public async Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct = default)
        {
            // Replaces an existing observer for the same client: when TryAdd fails, the old entry
            // is removed and the new observer stored.
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            if (!_observers.TryAdd(clientAppId, observer))
            {
                _log.Warning("Client is already subscribed - dropping old subscription");
                if (_observers.Remove(clientAppId, out _))
                {
                    _observers.AddOrUpdate(clientAppId, observer, (key, oldValue) => observer);
                }
            }
        }
        
        /// <summary>
        /// Request the data manager to persist the subscriber so that it can be notified after restart
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        public async Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            // A client must register an observer before subscribing, otherwise this only logs a
            // warning. The subscription is persisted first and then cached in memory.
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            if (!_observers.ContainsKey(clientAppId))
            {
                _log.Warning($"Client {clientAppId} is not subscribed for notifications");
                return;
            }

            await _dataManager.PersistSubscriberAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
            _subscribers.GetOrAdd(transmissionId, _ => new ConcurrentHashSet<ClientAppId>()).Add(clientAppId);

            var (state, message) = await _dataManager.GetCurrentNotificationStateAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
            var notifiedState = await _dataManager.GetNotifiedStateAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);

            // Toss the subscriber up to date if there is a finalized state (i.e. Transmitted or Failed) 
            // that the client never received due it being disconnected
            if (state.HasValue && (!notifiedState.HasValue || state > notifiedState))
            {
                var transmitter = _transmissionSettings.TransmitterRoutingConfiguration.TryGetValue(clientAppId, out Transmitter configuredTransmitter)
                                  ? configuredTransmitter
                                  : Transmitter.Astra;
                await NotifyClientInternalAsync(clientAppId, new TransmissionStatus(transmissionId, transmitter, state.Value, message), ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Remove subscriber for the particular transmission from the cache and tell the data manager to remove it from the store
        /// </summary>
        /// <param name="clientAppId"></param>
        /// <param name="transmissionId"></param>
        /// <param name="ct"></param>
        public async Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            // If the transmission id has no cached set, nothing is removed from the data manager
            // either. The id's set is dropped once no client remains in it.
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            if (_subscribers.TryGetValue(transmissionId, out var receivers))
            {
                receivers.Remove(clientAppId);
                await _dataManager.RemoveSubscriberAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
                if (!receivers.Contains(clientAppId) && !receivers.Any())
                {
                    _subscribers.TryRemove(transmissionId, out _);
                }
            }
        }

        /// <summary>
        /// Does not wait for initialization. Throws ArgumentException for an unknown client and
        /// InvalidOperationException if the entry disappears between the two checks. Subscriptions
        /// in _subscribers remain, and NotifyClientAsync skips clients without an observer.
        /// </summary>
        public async Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            if (!_observers.ContainsKey(clientAppId))
            {
                throw new ArgumentException($"Cannot unsubscribe {clientAppId} that has not subscribed");
            }

            if (!_observers.Remove(clientAppId, out _))
            {
                throw new InvalidOperationException($"Failed to remove {clientAppId} subscription");
            }

            await Task.Yield().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads only the in-memory cache, so states persisted before a restart are not included,
        /// and the returned statuses carry no message; the list is built inside the lock as a
        /// snapshot.
        /// </summary>
        public async Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            lock (_currentTransmissionState)
            {
                return _currentTransmissionState
                    .Where(kvp => kvp.Key.Item1 == clientAppId)
                    .Select(kvp =>
                    {
                        var transmitter = _transmissionSettings.TransmitterRoutingConfiguration.TryGetValue(clientAppId, out Transmitter configuredTransmitter)
                                          ? configuredTransmitter
                                          : Transmitter.Astra;
                        return new TransmissionStatus(kvp.Key.Item2, transmitter, kvp.Value);
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Prefers the in-memory state, which has an empty message, and falls back to the persisted
        /// state with its message; throws InvalidOperationException when neither exists.
        /// </summary>
        public async Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            var message = string.Empty;
            TransmissionState state;
            bool found;
            lock (_currentTransmissionState)
            {
                found = _currentTransmissionState.TryGetValue((clientAppId, transmissionId), out state);
            }
            if (!found)
            {
                var (newState, newMessage) = await _dataManager.GetCurrentNotificationStateAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
                if (!newState.HasValue)
                {
                    throw new InvalidOperationException($"Failed to get the current state for {transmissionId}");
                }

                state = newState.Value;
                message = newMessage;
            }

            var transmitter = _transmissionSettings.TransmitterRoutingConfiguration.TryGetValue(clientAppId, out Transmitter configuredTransmitter)
                              ? configuredTransmitter 
                              : Transmitter.Astra;
            return new TransmissionStatus(transmissionId, transmitter, state, message);
        }

        /// <summary>
        /// Event handler declared async void, so every exception is caught and logged here. Only
        /// plugins that are both ITransmitter and IAgentPlugin are taken, which lets
        /// TryInitializeTransmittersAsync cast to IAgentPlugin for its log message.
        /// </summary>
        private async void FindTransmitters(IReadOnlyCollection<IFrameworkPlugin> changedPlugins)
        {
            try
            {
                // Discover new transmitters, add to the list of plugins and reinitialize if necessary
                var transmitters = changedPlugins.Where(o => o is ITransmitter transmitter && transmitter is IAgentPlugin);
                if (!transmitters.Any()) { return; }

                _log.Info($"Found {transmitters.Count()} transmitters");
                foreach (var plugin in transmitters.Cast<ITransmitter>())
                {
                    try
                    {
                        // Keyed by TransmitterSupport; a duplicate throws ArgumentException, which
                        // is logged, and the first transmitter stays.
                        _transmitters.Add(plugin.TransmitterSupport, plugin);
                    }
                    catch (ArgumentException e)
                    {
                        var errorMessage = $"More than one transmitter supporting {plugin.TransmitterSupport} is not allowed";
                        _log.Error(e, errorMessage);
                    }
                }

                // Before InitializeAsync has run, transmitter setup is left to it; afterwards
                // TryInitializeTransmittersAsync is called, which does work only while the
                // transmitters are not yet marked initialized.
                if (_initialized)
                {
                    await TryInitializeTransmittersAsync(_cts.Token);
                }
                // New transmitters may satisfy the transmitter conditions, so initialization is
                // checked again.
                ConditionedSignalInitialization();
            }
            catch (Exception e)
            {
                _log.Error($"An exception occurred while finding transmitters: {e}");
            }
        }


        #region ITransmissionManager implementation
        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        public ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            return _notificationSupport.GetCurrentInitializationStateAsync();
        }

        public async Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);
            _log.Info($"{nameof(ApplyProxySettingsAsync)}: Received new proxy settings.. updating the global network settings.");
            // Settings are created in InitializeAsync, so the null check covers calls before that
            // has run.
            _networkSettings?.SaveAndUpdateProxySettings(proxySettings);
        }

        public async Task ResetProxySettingsAsync(CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);
            _log.Info($"{nameof(ResetProxySettingsAsync)}: Received request to reset proxy settings.. updating the global network settings.");
            _networkSettings?.ResetProxySettings();
        }
        #endregion

        #region IFrameworkPlugin implementation
        /// <summary>
        /// The flag makes repeated calls return early. The token is cancelled before the source is
        /// disposed so running loops can see cancellation; after disposal, reading _cts.Token
        /// throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) { return; }

            _transmissionSettings.RuntimeConfigurationChanged -= RuntimeConfigurationChangedHandler;
            _cts.Cancel();
            _cts.Dispose();

            _transmissionSettings.Dispose();
            _networkSettings?.Dispose();
            _disposed = true;
        }
        #endregion

        #region transmitter management
        /// <summary>
        /// Returns without setting the flag when there are no transmitters or no collection
        /// manager, so a later call tries again. A failure to collect either datatype propagates
        /// and also leaves the flag unset, while a single transmitter's failure is only logged and
        /// the flag is still set.
        /// </summary>
        private async Task TryInitializeTransmittersAsync(CancellationToken ct)
        {
            // Disposing the handle at the end of the method releases the semaphore.
            using var _ = await _initSync.DisposableWaitAsync(ct);
            if (_transmittersInitialized || !_transmitters.Any() || _collectionManager == null)
            {
                return; // Success (in definition of work at hand) is not final
            }

            _log.Info($"Initializing {_transmitters.Count} transmitters");

            var sysInfo = await GetCollectedDatatypeAsync<SystemInformation>(ct);
            var osInfo = await GetCollectedDatatypeAsync<OperatingSystemInfo>(ct);

            // All transmitters receive envelopes built from the same collected system and
            // operating system information.
            foreach (var (_, transmitter) in _transmitters)
            {
                try
                {
                    transmitter.Initialize(new SystemEnvelope(sysInfo, osInfo), _networkSettings);
                }
                catch (Exception e)
                {
                    _log.Warning($"Failed to initialize {((IAgentPlugin)transmitter).GetAgentPluginInfo().PluginName}: {e}");
                }
            }

            _transmittersInitialized = true;
        }

        /// <summary>
        /// Creates a blank T only to read its datatype id from metadata, collects all items with
        /// the default age, and deserializes the first result; throws DtpException when nothing
        /// comes back.
        /// </summary>
        private async Task<T> GetCollectedDatatypeAsync<T>(CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
        {
            var i = new T();
            var type = await _collectionManager!.CollectDatatypeUsingDefaultAgeAsync(_appId, i.Metadata.DatatypeId, ItemId.All, ct);
            return type.FirstOrDefault()?.SerializedBlob.Deserialize<T>()
                   ?? throw new DtpException($"Failed to collect {typeof(T).Name}");
        }
        #endregion

        #region persistent queue recovery

        /// <summary>
        /// Restored units go straight into their persisted buckets without the BucketMaxTduCount
        /// check in AddToQueue. Any failure is logged and leaves whatever was restored so far in
        /// place.
        /// </summary>
        private async Task TryRestoreDataQueueAsync(CancellationToken ct)
        {
            if (_dataManager == null) { return; }

            try
            {
                var persistedData = await _dataManager.ReadPersistedQueueAsync(ct).ConfigureAwait(false);
                foreach (var queueItem in persistedData)
                {
                    _log.Debug($"Restoring {queueItem.DataUnit.Id} for expected transmission time {queueItem.ActionTime}");
                    _dataQueue.Enqueue(queueItem.ActionTime, queueItem.DataUnit);
                }
                // Counts by flattening the queue's buckets, so the first number is every item now
                // in the queue, including any added before this restore.
                _log.Info($"Successfully restored {_dataQueue.SelectMany(kvp => kvp.Value).Count()} items out of {persistedData.Count()} to the queue");

                var subs = await _dataManager.GetSubscribersAsync(ct).ConfigureAwait(false);
                if (subs == null) { return; } // Data Manager is not supporting subscription which is a case AstraClientPlugin

                _log.Trace($"Found {subs.Count} subscriptions in DB!");

                foreach (var (clientAppId, transmissionId) in subs)
                {
                    _subscribers.GetOrAdd(transmissionId, _ => new ConcurrentHashSet<ClientAppId>()).Add(clientAppId);
                }
            }
            catch (Exception e)
            {
                _log.Warning($"Failed to restore the persisted data queue: {e}");
            }
        }

        #endregion

        #region transmission

        /// <summary>
        /// Runs up to the immediate retry count against one transmitter. Success or Ignore removes
        /// the unit, RetryImmediately waits and tries again, RetryLater or no network requeues it,
        /// and exhausting the attempts requeues it with no extra wait. Exceptions, including a null
        /// result, are logged and the loop moves to the next attempt.
        /// </summary>
        private async Task TryTransmitAsync(ITransmitter transmitter, TransmissionDataUnit tdu, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var retryCount = _transmissionSettings.ImmediateMaxRetryCount;
            // Caps the attempts at 100 whatever the configuration says.
            if (retryCount > 100)
            {
                _log.Warning($"The configuration specifies an excessively large immediate retry count of {retryCount}. Limiting to 100 retries.");
                retryCount = 100;
            }
            
            var interval = _transmissionSettings.ImmediateRetryInterval;
            // For example, QueueInterval 10 minutes, 5 retries and a 3-minute interval gives 15
            // minutes, more than 10, so the interval becomes 10 / 5 = 2 minutes.
            if (interval * retryCount > _transmissionSettings.QueueInterval)
            {
                // Exceeds the queue interval, which would invalidate internal queue/schedule logic. 
                // Limit pumber of retries or proportionally limit retry interval
                var newInterval = _transmissionSettings.QueueInterval/retryCount;
                _log.Warning($"Configuration specifies too large an immediate retry interval that would in poor performance. Using {newInterval}");
                interval = newInterval;
            }

            ITransmissionResultAction result = null;

            // We used to call transmitter asynchronously in TransmitAsync. TransmitAsync is wrapped in Task.Delay(x).ContinueWith()
            // Task.Delay adds an extra overhead to the threads calling TransmitAsync. Calling transmitter directly frees up more threads for more transmission
            TransmissionTaskMethod transmitTask = async () => await transmitter.TransmitDataAsync(tdu, ct).ConfigureAwait(false);

            // Stops once a result is Success or Ignore; the other branches leave through return.
            for (var i = 0; i < retryCount && result is not (TransmissionAction.Success or TransmissionAction.Ignore); ++i)
            {
                var performance = new Performance();
                try
                {
                    if (!await CheckNetworkAsync().ConfigureAwait(false))
                    {
                        // Builds a RetryLater only to use QueueInterval as the wait; the unit is
                        // requeued without calling the transmitter.
                        await HandleTransmissionFailureAsync(tdu,
                                                             transmitter,
                                                             new TransmissionAction.RetryLater { MinimumWaitTime = _transmissionSettings.QueueInterval }.MinimumWaitTime,
                                                             "No Network Access", 
                                                             ct).ConfigureAwait(false);
                        return;
                    }
                    // Measures only the transmitter call; the finally block logs the time for each
                    // attempt.
                    result = await performance.MeasureExecutionAsync(transmitTask).ConfigureAwait(false);
                    _log.Debug($"Transmission result for \"{tdu.Id}\" attempt {i + 1}/{retryCount} is {result}");

                    if (result == null)
                    {
                        throw new InvalidOperationException($"Transmitter supporting {transmitter.TransmitterSupport} returned null");
                    }

                    if (result is TransmissionAction.Success or TransmissionAction.Ignore)
                    {
                        // Just return on success of ignore. The loop will exit
                        _log.Trace($"Removing \"{tdu.Id}\" from local data queue.");
                        // Removed from the in-memory queue first, so it is not raised again while
                        // notification and persistence removal run.
                        _dataQueue.RemoveWhere(d => d.Id == tdu.Id);

                        // If notification fails, we still want to remove the TDU from persistent store so that
                        // it does not re-attempt transmission per RENLABEX-25880 by decoupling it from persistence removal
                        try
                        {
                            await NotifyClientAsync(tdu,
                                                    transmitter.TransmitterSupport,
                                                    result is TransmissionAction.Success
                                                        ? TransmissionState.Transmitted
                                                        : TransmissionState.Ignored,
                                                    result.Message,
                                                    ct).ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            _log.Warning(e, "Failed to notify client about the transmission result");
                        }

                        // The cached file associated with this TDU must be deleted if in step with persistence removal 
                        try
                        {
                            // The finally deletes cached files even when removing the persisted
                            // item throws; that exception then reaches the catch below and the
                            // loop runs another attempt.
                            await _dataManager.RemoveQueueItemAsync(tdu.Id, ct).ConfigureAwait(false);
                        }
                        finally
                        {
                            await DeleteAssociatedCachedFilesAsync(tdu, ct).ConfigureAwait(false);
                        }

                        return;
                    }

                    if (result is TransmissionAction.RetryImmediately retryImmediately)
                    {
                        // The transmitter may ask for the proxy to be refreshed before the next
                        // attempt.
                        if (retryImmediately.RefreshProxy)
                        {
                            _networkSettings.RefreshProxy();
                        }
                        await Task.Delay(interval, ct).ConfigureAwait(false);
                        continue;
                    }

                    if (result is TransmissionAction.RetryLater retryLater)
                    {
                        if (retryLater.RefreshProxy)
                        {
                            _networkSettings.RefreshProxy();
                        }
                        // Uses the transmitter's minimum wait; HandleTransmissionFailureAsync may
                        // lengthen it for normal priority.
                        await HandleTransmissionFailureAsync(tdu, transmitter, retryLater.MinimumWaitTime, result.Message, ct).ConfigureAwait(false);
                        return;
                    }

                    // Shall not be here but just to cover the case
                    _log.Error($"An invalid result type {result.GetType().Name} came back from {transmitter.TransmitterSupport}");
                    // An unknown result type counts as a failed attempt and waits the interval
                    // like an immediate retry.
                    await Task.Delay(interval, ct).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Warning(e, $"An unexpected exception occurred during transmission attempt {i + 1}/{retryCount}");
                }
                finally
                {
                    // Runs on every exit from the attempt, including return and exceptions.
                    Log(performance, $"Transmitting Data for {tdu}");
                }
            }

            // Tried transmission multiple times. Start the main loop again
            _log.Error($"Failed to transmit data after {retryCount} immediate retries... Adding back to queue");
            // Passes zero wait, so non-normal priorities are requeued from the current time and
            // normal priority one hour later.
            await HandleTransmissionFailureAsync(tdu, transmitter, TimeSpan.Zero, "Failed transmit after immediate retries", ct).ConfigureAwait(false);
        }

        /// <summary>
        /// With subscribers for the unit's id, each one that has a registered observer is notified
        /// concurrently. With none, the state is only persisted for the unit's own client app id so
        /// SubscribeToTransmissionUpdatesAsync can deliver it later.
        /// </summary>
        private async Task NotifyClientAsync(TransmissionDataUnit item, Transmitter transmitter, TransmissionState state, string message, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            if (_subscribers.TryGetValue(item.Id, out var siblings) && siblings?.Any() is true)
            {
                var tasks = new List<Task>();
                foreach (var clientId in siblings)
                {
                    if (_observers.TryGetValue(clientId, out _))
                    {
                        tasks.Add(NotifyClientInternalAsync(clientId, new TransmissionStatus(item.Id, transmitter, state, message), ct));
                    }
                    else 
                        _log.Trace($"{nameof(NotifyClientAsync)} Observer not found for clientId: {clientId}");
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            else
            {
                await _dataManager.PersistCurrentNotificationStateAsync(item.ClientInfo.ClientAppId, new TransmissionStatus(item.Id, transmitter, state, message), ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The state is cached before the observer check, so status queries see it even when no
        /// observer is registered. Persistence happens only after OnNext returns.
        /// </summary>
        private async Task NotifyClientInternalAsync(ClientAppId clientId, TransmissionStatus transmissionStatus, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Remember the current state. Replace if existed
            lock (_currentTransmissionState)
            {
                _currentTransmissionState[(clientId, transmissionStatus.Id)] = transmissionStatus.State;
            }

            if (!_observers.TryGetValue(clientId, out var observer))
            {
                return;
            }

            try
            {
                observer.OnNext(transmissionStatus);
                await _dataManager.PersistNotifiedStateAsync(clientId, transmissionStatus, ct).ConfigureAwait(false);
                await _dataManager.PersistCurrentNotificationStateAsync(clientId, transmissionStatus, ct).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                _log.Warning($"Remote Observer was disconnected by an external process. Unsubscribing it. Data unit: {transmissionStatus.Id}");
                _observers.Remove(clientId, out _);
            }
        }

        /// <summary>
        /// Removes the persisted copy, picks the first bucket with room from a schedule starting at
        /// startTime, and persists the unit again at that new time, so the persisted action time
        /// follows the unit's queue position.
        /// </summary>
        private async Task RequeueDataAsync(TransmissionDataUnit item, DateTimeOffset startTime, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // The concept of Requeue is we could not even try transmitting the data unit.
            // So we will remove it from the local queue and the persistent storage
            // and requeue it. This will guarantee that no content is lost.
            await _dataManager.RemoveQueueItemAsync(item.Id, ct).ConfigureAwait(false);

            // For failure handling startTime is the computed next attempt; for the upload-hour
            // check it is the current time.
            var expectedTransmissionTimes = ComputeTransmissionSchedule(item, startTime);
            var actionTime = AddToQueue(item, expectedTransmissionTimes);

            await _dataManager.PersistQueueItemAsync(actionTime, item, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Infinite sequence of bucket start times aligned to local midnight. For example, with
        /// 15-minute buckets and a local time of 10:07, 607 minutes / 15 truncates to 40, giving
        /// 10:00, then 10:15, 10:30 and so on; the first value can be earlier than now.
        /// </summary>
        private IEnumerable<DateTimeOffset> ComputeHighPriorityBuckets
            (DateTimeOffset now)
        {
            var bucketSize = _transmissionSettings.TimeSpanBucketSize;
            var localMidnight = now.ToDateOnly().ToLocalMidnight(_timeManager.GetTimeZoneOffset());
            // The cast truncates, so the current partial bucket is used rather than the next one.
            var localMidnightLoc = (int)((now - localMidnight).Ticks / (double)bucketSize.Ticks); // 12:00 AM + localMidnightLoc*15mins
            var startTime = localMidnight + localMidnightLoc * bucketSize;
            for (var i = 0; ; ++i)
            {
                yield return startTime.Add(bucketSize * i);
            }
        }

        /// <summary>
        /// Infinite sequence of bucket times inside the allowed hours, moving on to the next
        /// allowed hour and wrapping to the next day. With an empty hours list, Min throws
        /// InvalidOperationException when the sequence is first enumerated.
        /// </summary>
        private IEnumerable<DateTimeOffset> ComputeNormalPriorityBuckets(DateTimeOffset now)
        {
            var hours = _transmissionSettings.AllowedUploadHours;
            var hoursCount = hours.Length;
            var offset = _timeManager.GetTimeZoneOffset();
            var local = now.ToLocalTime();
            var availableHoursToday = hours.Select(h => new DateTimeOffset(local.Year, local.Month, local.Day, h, 0, 0, offset)).ToList(); // 8AM, 10AM, 1PM for example
            // For example, with hours 8, 10 and 13 and local time 9:20, the first hour at or after
            // 9 is 10:00; at 10:40 it is 10:00, which is earlier than now.
            var current = availableHoursToday.FirstOrDefault(d => d.Hour >= local.Hour); // 8AM if local if before 8AM, 10AM if before 10AM, otherwise keep going...
            // No allowed hour is left today, for example at 14:30 with hours 8, 10 and 13, so the
            // first allowed hour of the next day is used: 8:00 tomorrow.
            if (current == default)
            {
                current = availableHoursToday.Min();
                current = current.AddDays(1); // essentially polling next day's first hour
            }
            var currentIdx = availableHoursToday.FindIndex(d => d.Hour == current.Hour);
            while (true)
            {
                yield return current;
                // Stays within the same allowed hour while the next bucket keeps that hour, giving
                // 10:00, 10:15, 10:30 and 10:45 for 15-minute buckets.
                if (hours.Contains(current.Add(_transmissionSettings.TimeSpanBucketSize).Hour))
                {
                    current = current.Add(_transmissionSettings.TimeSpanBucketSize); // +15mins
                    continue;
                }
                // Steps from the start of the current allowed hour by the gap in hours to the next
                // allowed entry. The modulo makes the last entry wrap around to the first.
                currentIdx = availableHoursToday.FindIndex(d => d.Hour == current.Hour);
                // For example, with hours 8, 10 and 13: from 10:45 the next entry is 13, diff is
                // 3, and 10:00 plus 3 hours gives 13:00; from 13:45 the next entry wraps to 8,
                // diff is -5, and 13:00 plus 19 hours gives 8:00 the next day.
                var diff = availableHoursToday.ElementAt((currentIdx + 1) % hoursCount).Hour - availableHoursToday.ElementAt(currentIdx).Hour;
                current = current.AddTicks(-(current.Ticks % TimeSpan.TicksPerHour)).AddHours(diff > 0 ? diff : diff + 24); // +2 hours or +3 hours, or +1 day if the last bucket is passed
            }
        }

        /// <summary>
        /// Takes the first scheduled time whose bucket holds fewer than BucketMaxTduCount units.
        /// For example, with a maximum of 2, a full 10:00 bucket and an empty 10:15 bucket, the
        /// unit goes to 10:15. The schedules passed in are infinite, so First keeps looking until a
        /// bucket has room.
        /// </summary>
        private DateTimeOffset AddToQueue(TransmissionDataUnit dataUnit, IEnumerable<DateTimeOffset> allowedTransmissionTimes)
        {
            lock (_queueSync)
            {
                var transmissionTime = allowedTransmissionTimes.First(t => _dataQueue.CountBucket(t) < _transmissionSettings.BucketMaxTduCount);
                _dataQueue.Enqueue(transmissionTime, dataUnit);
                _log.Trace($"{nameof(AddToQueue)}: data queued successfully for transmission by {transmissionTime}: {dataUnit.Id}");
                return transmissionTime;
            }
        }

        /// <summary>
        /// Started without being awaited once the queue reaches HighWatermark. The first pass
        /// transmits units above LowWatermark in realtime, high, normal order; the second drops
        /// whatever still exceeds it, starting with normal priority. For example, 120 queued units
        /// and a low watermark of 80 allow up to 40 units per pass.
        /// </summary>
        private async Task OffloadDataFromQueueAsync()
        {
            if (!await _offloadSem.WaitAsync(TimeSpan.Zero))
            {
                return; // Offload is in progress
            }
            // Releases the semaphore when the method exits on any path.
            using var d = new Disposable(() => _offloadSem.Release());

            // Check if we still need to trigger offloading. If volume was low these needs are out to too many data units
            // for us to handle
            var transmittableItemsCount = _dataQueue.Count() - _transmissionSettings.LowWatermark;
            // Units go through OnQueueItemAvailableAsync with their scheduled time, so normal
            // units outside the allowed hours are requeued instead of sent and may still count in
            // the second pass.
            foreach (var i in Enumerable.Range(0, transmittableItemsCount))
            {
                try
                {
                    // Checked on each iteration because each one awaits a full transmission.
                    if (_cts.IsCancellationRequested) { break; } // Early return if cancellation was asked because O(n) below is so slow

                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityRealtime), out var realtime))
                    {
                        _log.Info($"Offloading realtime priority TDU {realtime.Item2.Id}");
                        await OnQueueItemAvailableAsync(realtime.Item1, realtime.Item2).ConfigureAwait(false);
                        continue;
                    }

                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityHigh), out var high))
                    {
                        _log.Info($"Offloading high priority TDU {high.Item2.Id}");
                        await OnQueueItemAvailableAsync(high.Item1, high.Item2).ConfigureAwait(false);
                        continue;
                    }

                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityNormal), out var normal))
                    {
                        _log.Info($"Offloading low priority TDU {normal.Item2.Id}");
                        await OnQueueItemAvailableAsync(normal.Item1, normal.Item2).ConfigureAwait(false);
                        continue;
                    }

                    break; // Queue is empty
                }
                catch (Exception e)
                {
                    _log.Warning($"Failed while offloading data at iteration {i}: {e}");
                }
            }

            // Check if we still need to trigger dropping. If volume was not enough to fit all into low priority, there are still too many
            transmittableItemsCount = _dataQueue.Count() - _transmissionSettings.LowWatermark;
            foreach (var i in Enumerable.Range(0, transmittableItemsCount))
            {
                try
                {
                    if (_cts.IsCancellationRequested) { return; }

                    // Dropped units are only popped and logged; this pass notifies neither
                    // transmitters nor clients.
                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityNormal), out var low))
                    {
                        _log.Info($"Dropping low priority TDU {low.Item2.Id}");
                        continue;
                    }

                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityHigh), out var normal))
                    {
                        _log.Info($"Dropping high priority TDU {normal.Item2.Id}");
                        continue;
                    }

                    if (_dataQueue.TryPopWhere(HasPriority(Priority.PriorityRealtime), out var high))
                    {
                        _log.Info($"Dropping realtime priority TDU {high.Item2.Id}");
                        continue;
                    }

                    return; // The queue is empty already
                }
                catch (Exception e)
                {
                    _log.Warning($"Failed while offloading data at iteration {i}: {e}");
                }
            }
        }

        /// <summary>
        /// Handle transmission failure and either drop or requeue the data unit.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="transmitter"></param>
        /// <param name="minimumWaitTime"></param>
        /// <param name="message"></param>
        /// <param name="ct"></param>
        private async Task HandleTransmissionFailureAsync(TransmissionDataUnit item, ITransmitter transmitter, TimeSpan minimumWaitTime, string message, CancellationToken ct)
        {
            // Computes the next attempt time and either drops the unit once it has been requeued
            // MaxRetryCount times or requeues it with an increased count. For example, with
            // MaxRetryCount 3, counts 0, 1 and 2 lead to requeues stored as 1, 2 and 3, and the
            // next failure drops the unit.
            ct.ThrowIfCancellationRequested();

            var nextTransmit = _timeManager.GetCurrentUtcTime();

            // Normal priority data waits at least one hour before the next attempt
            if (item.Configuration.Priority == Priority.PriorityNormal)
            {
                // For example, a normal unit with a 10-minute wait is retried in 1 hour and with a
                // 2-hour wait in 2 hours; other priorities use the wait as given, so 10 minutes
                // stays 10 minutes.
                nextTransmit = minimumWaitTime < TimeSpan.FromMinutes(60) ? nextTransmit.AddHours(1) : nextTransmit.Add(minimumWaitTime);
            }
            else
            {
                nextTransmit = nextTransmit.Add(minimumWaitTime);
            }

            // int.Parse throws FormatException for a stored value that is not a number.
            var requeueCount = int.Parse(item.CustomPayloadMetadata?.GetValueOrDefault(CustomPayloadMetadataKeys.RequeueCountKey, "0") ?? "0");
            if (requeueCount >= _transmissionSettings.MaxRetryCount)
            {
                // If transmit retry count has reached maximum we will stop transmission for this TDU
                message = $"Maximum retry count ({_transmissionSettings.MaxRetryCount}) reached. Data unit {item.Id} has been requeued {requeueCount} times and it will be dropped.";
                _log.Warning(message);
                // Removing the persisted copy first keeps the unit from being restored after a
                // restart; the finally below deletes cached files even when notification fails.
                await _dataManager.RemoveQueueItemAsync(item.Id, ct).ConfigureAwait(false);

                try
                {
                    await NotifyClientAsync(item, transmitter.TransmitterSupport, TransmissionState.Ignored, message, ct).ConfigureAwait(false);
                }
                finally
                {
                    await DeleteAssociatedCachedFilesAsync(item, ct).ConfigureAwait(false);
                }
            }
            else
            {
                // increase requeue retry count for this TDU
                if (item.CustomPayloadMetadata != null)
                {
                    item.CustomPayloadMetadata[CustomPayloadMetadataKeys.RequeueCountKey] = (++requeueCount).ToString();
                }
                // Requeued before clients are told Requeued, so the notification follows the new
                // schedule.
                await RequeueDataAsync(item, nextTransmit, ct).ConfigureAwait(false);
                await NotifyClientAsync(item, transmitter.TransmitterSupport, TransmissionState.Requeued, message, ct).ConfigureAwait(false);
            } 
        }

        /// <summary>
        /// Deletes every file whose path is stored under a metadata key starting with
        /// cachedfile_path_, compared without case; a failed deletion is logged and the remaining
        /// files are still tried.
        /// </summary>
        private async Task DeleteAssociatedCachedFilesAsync(TransmissionDataUnit item, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (item.CustomPayloadMetadata == null) { return; }

            // We should always purge the cached files from astra rest api request if they exist. Leaving orphan files due to issue after retrying will lead to dangling files on disk.
            var cachedFiles = item.CustomPayloadMetadata
                                  .Where(kvp => kvp.Key.StartsWith("cachedfile_path_", StringComparison.OrdinalIgnoreCase)).Select(x => x.Value);
            foreach (var file in cachedFiles)
            {
                try
                {
                    await _fileSystemUtility.FileDeleteAsync(file, ct).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Error($"Failed to delete cached file {file}: {e}");
                }
            }
        }

        private int GetDataQueueCount() => _dataQueue.Count();
        #endregion

        /// <summary>
        /// Only awaits Task.Yield; the argument is not read.
        /// </summary>
        internal static async Task Closure(TransmissionData dataUnit)
        {
            await Task.Yield();
        }

        /// <summary>
        /// Predicate factory used by the offload loops with TryPopWhere; those loops ask only for
        /// realtime, high and normal, so PriorityRetry units are never selected there.
        /// </summary>
        internal static Func<TransmissionDataUnit, bool> HasPriority(Priority p)
        {
            return unit => unit.Configuration.Priority == p;
        }
    }
}

/*
 * Seeds datatype states from the enabled configuration profiles, starts a datatype's collection
 * according to its metadata trigger, and gathers collectors from newly started and locally loaded
 * plugins, dropping duplicates by plugin id. The nested Scheduler keeps collection requests,
 * evaluation schedules, active requests, active operations and datatype states in concurrent
 * dictionaries, each paired with a keyed semaphore over datatype ids. Its Start launches the watch
 * loop as a stored task. Its Stop cancels the shared token and waits up to two seconds on an
 * auto-reset event. SubmitAsync first records a request and then updates its evaluation schedule,
 * both under a token linked to the scheduler's own.
 */
namespace Torritix.TechHub.Instrumentation.CollectionManager
{
    using Torritix.Client.Framework.Agent;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Common.Attributes;
    using Torritix.TechHub.Common.PluginInterfaces;
    using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
    using Torritix.TechHub.Common.Utilities;
    using Torritix.TechHub.Configuration;
    using Torritix.TechHub.Exceptions;
    using Torritix.TechHub.Instrumentation.Interfaces;
    using Torritix.TechHub.Metadata;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
    using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
    using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
    using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
    using Torritix.TechHub.Sdk.Common.Utilities.Logging;
    using Torritix.TechHub.Sdk.Metadata;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Plugin for handling asynchronous operations and requesting for Collectors.
    /// </summary>
    public sealed partial class CollectionManager : BaseMetadataAggregator<ICollector, ICollectionDatatypeMetadata>, ICollectionManager
    {
        /// <summary>
        /// The method the <see cref="CollectionManager"/> should use to initialize the state of the collections registered in the configuration profiles.
        /// </summary>
        private async Task ApplyConfigurationProfiles(Dictionary<DatatypeId, StateAndInfo> datatypeToStateCollection, CancellationToken ct)
        {
            // The outer catch logs and swallows any failure, such as a failed dependency check or
            // load, so the caller keeps whatever entries the dictionary already holds.
            try
            {
                // Runs before the load, so a failed check ends the method through the outer catch
                // without touching the dictionary.
                ValidateDataManagerDependency();

                // Only profiles in the Enabled state are kept; the filter is lazy and is evaluated
                // as the foreach below walks it.
                var profiles = (await _instrumentationDm.LoadConfigurationProfilesAsync(ct)
                                                       .ConfigureAwait(false))
                               .Where(p => p.State == ProfileState.Enabled);

                foreach (var profile in profiles)
                {
                    // This try is per profile, so one failing profile is logged and the remaining
                    // profiles are still processed.
                    try
                    {
                        // The profile id's string form becomes the client app id under which this
                        // profile's datatypes are recorded.
                        var profileAppId = new ClientAppId(profile.ProfileId.ToString());
                        // Selects datatypes that are absent from the dictionary or whose state is
                        // not Processing. For example, with A in Processing and B in Initializing,
                        // a profile listing A, B and C updates only B and C.
                        var unknownProfileDatatypes = profile.DatatypeIds.Where(id => !datatypeToStateCollection.TryGetValue(id, out var data) || data.State != DatatypeState.Processing);

                        foreach (var datatypeId in unknownProfileDatatypes)
                        {
                            // FirstOrDefault gives null metadata when no available metadata has
                            // this datatype id, and that null is stored as is.
                            var metadata = AvailableDatatypeMetadata.FirstOrDefault(m => m.DatatypeId == datatypeId);

                            // Existing non-Processing entries are overwritten. If two enabled
                            // profiles list the same datatype, the later one replaces the app id
                            // that the earlier one set.
                            datatypeToStateCollection[datatypeId] = new StateAndInfo(DatatypeState.Initializing, profileAppId, metadata);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The profile id is included so the failing profile can be identified.
                        _log.Error(ex, $"Processing the {profile.ProfileId} Legacy Profile");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Processing the Legacy Profiles");
            }
        }

        /// <summary>
        /// Starts the collection of a datatype according to the trigger in its metadata.
        /// </summary>
        private async Task InitializeDatatypeCollectionAsync(DatatypeId datatypeId, DatatypeState state, ClientAppId appId, ICollectionDatatypeMetadata metadata, CancellationToken ct)
        {
            // A trigger value other than the three cases below matches nothing, and the method
            // returns without doing anything.
            switch (metadata.Trigger)
            {
                case CollectionTrigger.Periodic:
                    // A periodic datatype gets one request covering all items, at the metadata's
                    // default interval and with an infinite timeout.
                    var requestData = new CollectionRequestData(appId, datatypeId, ItemId.All, metadata.DefaultCollectionInterval, Timeout.InfiniteTimeSpan);
                    // The request is registered with DatabaseBehavior.DoNotStore.
                    await RegisterCollectionRequestInternalAsync(requestData, DatabaseBehavior.DoNotStore, ct);
                    break;
                case CollectionTrigger.OnDemand:
                case CollectionTrigger.Event:
                    // On-demand and event datatypes are not scheduled here; only their state is
                    // set to Initializing, under the Plugin role.
                    await SetDatatypeStateInternalAsync(metadata.DatatypeId, DatatypeState.Initializing, UserRole.Plugin, ct);
                    break;
            }
        }

        /// <summary>
        /// Gets the collectors from the newly started plugins and from the plugins loaded in this sub-agent.
        /// Made internal to make testing easier.
        /// </summary>
        /// <param name="newlyStarted">A list of the newly started framework plugins.</param>
        internal static List<ICollector> GetCollectors(IEnumerable<IFrameworkPlugin> newlyStarted)
        {
            // Collectors loaded in this sub-agent, without the user process proxies
            var loadedCollectors =
                ((IPluginManagerExposer)AgentInstance.Current).PluginManager.FindPluginsByType(typeof(ICollector), PluginResolution.LoadedInThisSubAgentOnly)
                                                             .Where(p => (p is not IUserProcessProxy));

            // Plugins that most recently loaded (This Must Be Done So The "Any" Collectors Get Added!)
            var allCollectors = GetDistinctPlugins(newlyStarted.Concat(loadedCollectors).Cast<IAgentPlugin>());

            // ToList materializes the result, so the plugin lookup and the distinct pass run once,
            // inside this call.
            return allCollectors.Cast<ICollector>().ToList();
        }

        /// <summary>
        /// Removes the plugins that share a plugin id with a previous one.
        /// </summary>
        internal static IEnumerable<IAgentPlugin> GetDistinctPlugins(IEnumerable<IAgentPlugin> allPlugins)
        {
            // Distinct keeps the first plugin seen for each id, in input order. Because
            // GetCollectors concatenates the newly started plugins first, they win over loaded
            // ones with the same id.
            return allPlugins.Distinct(new PluginIdComparer());
        }

        #region CollectionManager::Nested(Classes/Records)
        /// <summary>
        /// As a record, two instances are equal when the app id, datatype id and item id are all
        /// equal.
        /// </summary>
        private record CollectionRequestArguments(ClientAppId ClientAppId, DatatypeId DatatypeId, ItemId itemId);

        /// <summary>
        /// Record type for tracking the status and info of a particular datatype
        /// </summary>
        record StateAndInfo(DatatypeState State, ClientAppId AppId, ICollectionDatatypeMetadata Metadata);
        #endregion

        /// <summary>
        /// Provides a mechanism for handling the scheduling of ongoing collection requests.
        /// </summary>
        private sealed partial class Scheduler : DebugExProperty, IScheduler, IDisposable
        {
            private readonly IDtpLog _log;
            /// <summary>
            /// Linked to the parent token in the constructor, so either the parent or Stop can
            /// cancel the scheduler's work.
            /// </summary>
            private CancellationTokenSource _tokenSource;
            private Task _scheduleEvaluator;
            /// <summary>
            /// Stop waits on this event. Being auto-reset, one signal releases a single wait and
            /// then resets.
            /// </summary>
            private AutoResetEvent _cancellationEvent;
            private readonly Action<DatatypeId, List<ICollectionDatatypeItem>> _updateDatatypeCache;
            private bool _disposed;

            public event EventHandler<WatchLoopCompletedEventArgs> WatchLoopCompleted;
            public event DatatypeRequestsExpiredCallback AllDatatypeRequestsExpired;

            /// <summary>
            /// Each key holds at most one request per client app id.
            /// </summary>
            private ConcurrentDictionary<RequestKey, Dictionary<ClientAppId, CollectionRequest>> _collectionRequests = new ConcurrentDictionary<RequestKey, Dictionary<ClientAppId, CollectionRequest>>();
            /// <summary>
            /// Only AnyDatatype is passed to this semaphore at construction; the other semaphores
            /// are created without keys.
            /// </summary>
            private KeyedSemaphore<DatatypeId> _collectionRequestsAccess = new KeyedSemaphore<DatatypeId>(new[] { AnyDatatype });
            /// <summary>
            /// The sorted set keeps each key's evaluation times in ascending order.
            /// </summary>
            private ConcurrentDictionary<RequestKey, SortedSet<DateTimeOffset>> _evaluationSchedule = new ConcurrentDictionary<RequestKey, SortedSet<DateTimeOffset>>();
            private KeyedSemaphore<DatatypeId> _evaluationScheduleAccess = new KeyedSemaphore<DatatypeId>();
            private ConcurrentDictionary<RequestKey, CollectionRequest> _activeCollectionRequests = new ConcurrentDictionary<RequestKey, CollectionRequest>();
            private KeyedSemaphore<DatatypeId> _activeCollectionRequestsAccess = new KeyedSemaphore<DatatypeId>();
            private ConcurrentDictionary<RequestKey, CollectionOperation> _activeCollectionOperations = new ConcurrentDictionary<RequestKey, CollectionOperation>();
            private KeyedSemaphore<DatatypeId> _activeCollectionOperationsAccess = new KeyedSemaphore<DatatypeId>();
            /// <summary>
            /// The state table starts with a single entry, AnyDatatype in Initializing.
            /// </summary>
            private readonly ConcurrentDictionary<DatatypeId, DatatypeState> _datatypeStates = new ConcurrentDictionary<DatatypeId, DatatypeState>(new[] { new KeyValuePair<DatatypeId, DatatypeState>(AnyDatatype, DatatypeState.Initializing) });
            private readonly KeyedSemaphore<DatatypeId> _datatypeStatesAccess = new KeyedSemaphore<DatatypeId>();

            public Scheduler(IDtpLog log, Action<DatatypeId, List<ICollectionDatatypeItem>> updateDatatypeCache, CancellationToken parentToken)
                : base(log)
            {
                // Validation runs before any field is assigned, so invalid arguments leave no
                // partial state behind.
                ValidateSchedulerParams(log, updateDatatypeCache, parentToken);
                _log = log;
                _updateDatatypeCache = updateDatatypeCache;
                // The default second token never cancels, so only the parent token or Stop can
                // cancel this source.
                _tokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentToken, default);
                // Created unsignalled.
                _cancellationEvent = new AutoResetEvent(false);
            }

            /// <summary>
            /// Starts watching the collection requests.
            /// </summary>
            public void Start()
            {
                // The loop's task is stored without being awaited, so Start returns immediately.
                _scheduleEvaluator = WatchCollectionRequests();
                _log.Info("Scheduler has started successfully.");
            }

            public bool IsStarted()
            {
                // Reports only whether a loop task is stored. It becomes false as soon as Stop
                // clears the task, whether or not the loop has finished.
                return _scheduleEvaluator != null;
            }

            /// <summary>
            /// Cancels the watch loop and waits for it to finish.
            /// </summary>
            public void Stop()
            {
                _tokenSource?.Cancel();
                // Cleared before the wait, so IsStarted returns false even when the wait below
                // times out.
                _scheduleEvaluator = null;

                // Waits at most 2000 ms. On timeout, an error is logged and Stop returns anyway.
                if (_cancellationEvent.WaitOne(2000))
                {
                    _log.Info("Scheduler has stopped successfully.");
                    return;
                }

                _log.Error("The scheduler failed to stop in time.");
            }

            /// <summary>
            /// Adds the collection request and updates its evaluation schedule.
            /// </summary>
            public async Task SubmitAsync(CollectionRequest request, CancellationToken cancellationToken)
            {
                _log.Verbose($"{nameof(SubmitAsync)}: Received notification of collection request {request.RequestId}...");

                // Either Stop or the caller's token cancels the updates. The linked source is
                // disposed when the method returns.
                using var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, cancellationToken);
                // The request is recorded before its schedule is updated, and each step is awaited
                // in turn.
                await UpdateCollectionRequests(request, tokenSource.Token);
                await UpdateEvaluationSchedule(request, tokenSource.Token);
            }

            public List<CollectionRequestId> GetActiveCollectionRequestIds(DatatypeId datatypeId)
            {
                // Scans every active request and returns a snapshot list, which is empty when none
                // match the datatype.
                return _activeCollectionRequests.Where(kvp => kvp.Key.DatatypeId == datatypeId)
                                                .Select(kvp => kvp.Value.RequestId)
                                                .ToList();
            }
        }
    }
}

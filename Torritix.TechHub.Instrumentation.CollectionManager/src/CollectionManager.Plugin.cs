using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

/// <summary>
/// The collection manager's state, start and stop, and the calls it publishes.
/// </summary>
public sealed partial class CollectionManager
{
    private const string LogId = "CollectionManager";
    /// <summary>How long an on-demand collection is waited for before the caller gets what is there.</summary>
    private const int WaitOnChangeMs = 30000;

    private readonly CancellationTokenSource _tokenSource = new();
    private readonly InitializationNotificationSupport _notificationSupport;
    private readonly Scheduler _scheduler;
    private readonly DatatypeCache _datatypeCache = new();
    private readonly Action<DatatypeId, List<ICollectionDatatypeItem>> _updateDatatypeCache;
    private readonly CollectionTaskManager _taskManager = new();
    private readonly KeyedSemaphore<DatatypeId> _datatypeStatesAccess = new();
    private readonly AsyncSpinLock _profilesSync = new();
    private readonly Lazy<List<(object, DatatypeValueChangedArg)>> _earlyDatatypeValueChangedEvents = new();
    private readonly ConcurrentDictionary<DatatypeId, bool> _defaultsSubmitted = new();
    private readonly ConcurrentDictionary<CollectionRequestArguments, DateTimeOffset> _collectionDateTimeMap = new();
    /// <summary>The app the default requests (default profile, start-triggered datatypes) are made for.</summary>
    private readonly ClientAppId _defaultAppId = new("{5c8d3b1e-7a42-4f6e-9d05-c1e2a3b4d5f6}");
    /// <summary>The app the collections raised by collector events are made for.</summary>
    private readonly ClientAppId _eventAppId = new("{9e0f1a2b-3c4d-4e5f-8a6b-7c8d9e0f1a2b}");
    private DatatypeCollectionRestrictions _datatypeCollectionRestrictions;
    private TimeSpan _retentionDuration;
    private readonly TimeSpan _filesystemRetentionDuration = Timeout.InfiniteTimeSpan;
    private bool _schedulerInitialized;
    private bool _profilesApplied;
    private int _dataManagerInitialized;

    public CollectionManager(IAgent agent) : base(agent, LogId, typeof(IDataManager))
    {
        _notificationSupport = new InitializationNotificationSupport(this, _log,
        [
            new InitializationNotificationCondition("Instrumentation data manager", () => _instrumentationDm != null),
            new InitializationNotificationCondition("Scheduler", () => _schedulerInitialized)
        ]);
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);
        _updateDatatypeCache = _datatypeCache.Update;
        _scheduler = new Scheduler(_log, _updateDatatypeCache, _tokenSource.Token);
    }

    private IDataManager _instrumentationDm => GetDependency<IDataManager>();

    private ISecureFileStorePlugin _secureFileStore => _agent.PluginManager.FindPluginByType<ISecureFileStorePlugin>();

    private ICommonPlatformServices _cps => _agent.PluginManager.FindPluginByType<ICommonPlatformServices>();

    public event EventHandler<DatatypeStateChangedEventArgs> DatatypeStateChanged;

    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

    public AgentPluginInfo GetAgentPluginInfo()
    {
        var attribute = GetType().GetPluginAttribute();
        return new AgentPluginInfo
        {
            PluginName = attribute.Name,
            PluginGuid = attribute.Id,
            PluginVersion = attribute.Version,
            PluginDescription = attribute.Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174",
        };
    }

    public void OnStartPlugin() => _ = FinalizeInitializationAsync();

    public void OnStopPlugin()
    {
        if (_scheduler.IsStarted())
        {
            _scheduler.Stop();
        }

        _tokenSource.Cancel();
    }

    /// <summary>
    /// The instrumentation data manager is initialized: the collectors, restrictions and scheduler are set up once.
    /// </summary>
    private void OnBaseInitialized(InitializationState state)
    {
        if (state != InitializationState.Initialized || Interlocked.Exchange(ref _dataManagerInitialized, 1) == 1)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                await OnInstrumentationDataManagerInitializedAsync();
            }
            catch (Exception e)
            {
                _log.Error(e, "Initializing the collection manager");
            }
        });
    }

    public async Task<List<ICollectionDatatypeItem>> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        return (await CollectDatatypeAsync(datatypeId, itemId, maximumAge, clientAppId, ct)).Data;
    }

    public async Task<List<ICollectionDatatypeItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        => await CollectDatatypeAsync(clientAppId, datatypeId, itemId, await GetDefaultCollectionCacheAgeAsync(datatypeId, ct), ct);

    public async Task<CollectionRequestId> RegisterCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        return await RegisterCollectionRequestInternalAsync(requestData, DatabaseBehavior.Store, ct);
    }

    /// <summary>A request that is kept elsewhere (a configuration profile's): scheduled, not stored.</summary>
    public async Task SubmitCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        await RegisterCollectionRequestInternalAsync(requestData, DatabaseBehavior.DoNotStore, ct);
    }

    public async Task CancelClientRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        ValidateDataManagerDependency();
        await _scheduler.RemoveRequestsAsync(clientAppId, datatypeId, itemId, ct);
        await _instrumentationDm.RemoveCollectionRequestsAsync(datatypeId, clientAppId, itemId, ct);
    }

    public async Task CancelAllClientRequestsAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        foreach (var request in _scheduler.GetAllClientRequests(clientAppId, ct))
        {
            await CancelClientRequestAsync(clientAppId, request.DatatypeId, request.ItemId, ct);
        }
    }

    /// <summary>A profile's requests are made for the app named after the profile.</summary>
    public async Task RemoveProfileRequestsAsync(IEnumerable<DatatypeId> datatypeIds, ProfileId profileId, CancellationToken ct)
    {
        var profileAppId = new ClientAppId(profileId.ToString());
        foreach (var datatypeId in datatypeIds)
        {
            await _scheduler.RemoveRequestsAsync(profileAppId, datatypeId, ItemId.All, ct);
        }
    }

    public async Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        await SetDatatypeStateInternalAsync(datatypeId, state, role, ct);
    }

    public Task<DatatypeState> GetDatatypeStateAsync(DatatypeId datatypeId, CancellationToken ct)
        => Task.FromResult(_scheduler.GetDatatypeState(datatypeId));

    public ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetDatatypeMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct)
        => ValueTask.FromResult<IEnumerable<ICollectionDatatypeMetadata>>(AvailableDatatypeMetadata.Where(m => m.Commodity == commodityType).ToList());

    /// <summary>
    /// Schedules an on-demand collection of the items for the client app; the job ends with the items collected.
    /// </summary>
    private Task<Guid> ScheduleCollectionAsync(DatatypeId datatypeId, IEnumerable<ItemId> itemIds, TimeSpan maximumAge, ClientAppId clientAppId, CancellationToken ct)
    {
        var requests = itemIds.Select(itemId => new CollectionRequest(this, new CollectionRequestData(clientAppId, datatypeId, itemId, CollectionReason.OnDemand))
        {
            GetRequestingAppIds = (_, _) => [clientAppId]
        }).ToList();

        return Task.FromResult(_taskManager.Start(async () =>
            (await Task.WhenAll(requests.Select(r => r.FulfillAsync(_tokenSource.Token)))).SelectMany(items => items).ToList()));
    }

    private sealed class AgentPluginSourceHelper(IDtpLog log, string wildcard) : CollectionPlugins<IAgentPlugin>(log, wildcard);

    /// <summary>Plugins are the same when their plugin ids are.</summary>
    private sealed class PluginIdComparer : IEqualityComparer<IAgentPlugin>
    {
        public bool Equals(IAgentPlugin x, IAgentPlugin y) => x?.GetAgentPluginInfo()?.PluginGuid == y?.GetAgentPluginInfo()?.PluginGuid;

        public int GetHashCode(IAgentPlugin obj) => obj.GetAgentPluginInfo()?.PluginGuid.GetHashCode() ?? 0;
    }

    /// <summary>How the items of an on-demand collection were had.</summary>
    private enum DatatypeCollectionMode { FromCache, Collected, TimedOut }

    /// <summary>The items of an on-demand collection, how they were had, and the job that collected them.</summary>
    private sealed class CollectionResponse<T>(T data, DatatypeCollectionMode mode)
    {
        public T Data { get; } = data;

        public DatatypeCollectionMode Mode { get; } = mode;

        public DatatypeId DatatypeId { get; private set; }

        public Guid JobId { get; private set; }

        public CollectionResponse<T> PopulateMetadata(DatatypeId datatypeId, Guid jobId)
        {
            DatatypeId = datatypeId;
            JobId = jobId;
            return this;
        }
    }

    /// <summary>The newest collected items of each datatype, by item.</summary>
    private sealed class DatatypeCache
    {
        private readonly ConcurrentDictionary<DatatypeId, List<ICollectionDatatypeItem>> _items = new();

        public void Update(DatatypeId datatypeId, List<ICollectionDatatypeItem> items)
            => _items.AddOrUpdate(datatypeId, items, (_, cached) => cached.Where(c => items.All(i => i.ItemId != c.ItemId)).Concat(items).ToList());

        /// <summary>The cached items no older than the maximum age, or null when the datatype has none cached.</summary>
        public List<ICollectionDatatypeItem> Get(DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge)
            => _items.TryGetValue(datatypeId, out var items)
                ? items.Where(i => (itemId.IsAll || i.ItemId == itemId) && DateTimeOffset.UtcNow - i.Timestamp <= maximumAge).ToList()
                : null;
    }

    /// <summary>The running on-demand collection jobs, each waited for once.</summary>
    private sealed class CollectionTaskManager
    {
        private readonly ConcurrentDictionary<Guid, Task<List<ICollectionDatatypeItem>>> _jobs = new();

        public Guid Start(Func<Task<List<ICollectionDatatypeItem>>> job)
        {
            var jobId = Guid.NewGuid();
            _jobs[jobId] = Task.Run(job);
            return jobId;
        }

        /// <summary>The job's items once it ends, or none when it outlasts the timeout (it goes on running).</summary>
        public async Task<(List<ICollectionDatatypeItem>, DatatypeCollectionMode)> WaitOnChangeAndOrTimeout(Guid jobId, int timeoutMs, CancellationToken ct)
        {
            if (!_jobs.TryRemove(jobId, out var job))
            {
                throw new KeyNotFoundException($"No collection job {jobId}");
            }

            if (await Task.WhenAny(job, Task.Delay(timeoutMs, ct)) != job)
            {
                return ([], DatatypeCollectionMode.TimedOut);
            }

            return (await job, DatatypeCollectionMode.Collected);
        }
    }
}

using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Client.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace TechHubClient.Tests;

/// <summary>A client app through the instrumentation client SDK (023), to the request handler (021) and the instrumentation data manager (123) in an in-process agent.</summary>
public class InstrumentationClientSdkTests
{
    [Fact]
    public async Task ClientRegistersCollectsADatatypeRetrievesItFromStorageAndGetsItsMetadata()
    {
        var (agent, sdk) = await StartAgentAsync();
        using var _ = agent;
        try
        {
            var ct = CancellationToken.None;
            var from = DateTimeOffset.UtcNow.AddMinutes(-1);

            var collected = Assert.Single(await sdk.CollectDatatypeAsync<OperatingSystemInfo>(new ItemId("OS"), ct).ToListAsync(ct));
            Assert.Equal("10.0.22631", collected.Value.Version);

            var stored = Assert.Single(await sdk.RetrieveClientDataAsync<OperatingSystemInfo>(new ItemId("OS"), from, DateTimeOffset.UtcNow.AddMinutes(1), ct).ToListAsync(ct));
            Assert.Equal("10.0.22631", stored.Value.Version);

            Assert.Equal(new OperatingSystemInfo().Metadata.DatatypeId, (await sdk.GetMetadataAsync<OperatingSystemInfo>(ct)).DatatypeId);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task DailyRetrievalReadsTheDayOfTheDatesOwnOffset()
    {
        var (agent, sdk) = await StartAgentAsync();
        using var _ = agent;
        try
        {
            var ct = CancellationToken.None;
            var collected = Assert.Single(await sdk.CollectDatatypeAsync<OperatingSystemInfo>(new ItemId("OS"), ct).ToListAsync(ct));

            // The collection time seen from an offset whose calendar day is not the UTC one.
            var date = collected.Timestamp.ToOffset(TimeSpan.FromHours(collected.Timestamp.UtcDateTime.Hour < 12 ? -12 : 12));

            var stored = Assert.Single(await sdk.RetrieveDailyClientDataAsync<OperatingSystemInfo>(new ItemId("OS"), date, ct).ToListAsync(ct));
            Assert.Equal("10.0.22631", stored.Value.Version);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task CancellingOneOfTheRequestsRetrievedForAllItemsCancelsOnlyItsOwnItem()
    {
        var (agent, sdk) = await StartAgentAsync();
        using var _ = agent;
        try
        {
            var requests = await sdk.RetrievePeriodicCollectionRequestAsync<OperatingSystemInfo>(ItemId.All, CancellationToken.None).ToListAsync();
            Assert.Equal(["OS", "Other"], requests.Select(r => r.ItemId.Value));

            await requests[0].CancelAsync();
            Assert.Equal(new ItemId("OS"), Assert.Single(agent.PluginManager.FindPluginByType<CollectionManager>().Cancelled));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task AnAppUnregisteredWhileTheRequestHandlerStopsHasItsRequestsCancelled()
    {
        var (agent, sdk) = await StartAgentAsync();
        using var _ = agent;
        try
        {
            var standIn = agent.PluginManager.FindPluginByType<CollectionManager>();
            // The agent stops the request handler while the registration is being removed.
            standIn.RemovingRegistration = () => agent.PluginManager.FindPluginByType<Torritix.TechHub.Instrumentation.ClientRequestHandler>().OnStopPlugin();

            Assert.True(await sdk.UnregisterAsync(CancellationToken.None));
            Assert.Equal(ApplicationContracts.ApplicationGuid("SupportAssist"), await standIn.AllRequestsCancelled.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            agent.StopThread();
        }
    }

    private static async Task<(Agent Agent, IInstrumentationClientSdk Sdk)> StartAgentAsync()
    {
        using var started = new ManualResetEventSlim();
        // The data store keeps its database between starts: each run starts on an empty one.
        foreach (var file in Directory.Exists(Torritix.TechHub.Common.KnownFolders.Database) ? Directory.GetFiles(Torritix.TechHub.Common.KnownFolders.Database, "DTPDB.DB*") : []) File.Delete(file);
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.DataManager.*.dll", "Torritix.TechHub.*.ClientRequestHandler.dll", "Torritix.TechHub.Client.Instrumentation.dll", "TechHubClient.Tests.dll"],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
#pragma warning disable CS0618 // the SDK class is the plugin the agent hosts
        IInstrumentationClientSdk sdk = agent.PluginManager.FindPluginByType<InstrumentationClientSdk>();
#pragma warning restore CS0618
        await sdk.InitializeAsync(ApplicationContracts.ApplicationGuid("SupportAssist"), TimeSpan.FromSeconds(20), CancellationToken.None);
        return (agent, sdk);
    }
}

/// <summary>
/// Stands for the collection manager (102) and the instrumentation data manager (123), whose chain Instrumentation.Tests
/// runs: collects an OperatingSystemInfo item now and keeps it for the client that asked.
/// </summary>
[Plugin("{a7036587-de7b-46a5-a946-647c1916408d}", "CollectionManager")]
public class CollectionManager : ICollectionManager, IDataManager
{
    private readonly List<(ClientAppId Client, ICollectionDatatypeItem Item)> _saved = [];

    public event EventHandler<DatatypeStateChangedEventArgs> DatatypeStateChanged { add { } remove { } }

    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification { add { } remove { } }

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);

    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(CollectionManager) };

    public void OnStartPlugin() { }

    public void OnStopPlugin() { }

    public Task<List<ICollectionDatatypeItem>> CollectDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan maximumAge, CancellationToken ct) => throw new NotSupportedException();

    public Task<List<ICollectionDatatypeItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        var item = new CollectionDatatypeItem<OperatingSystemInfo>(new OperatingSystemInfo { Version = "10.0.22631" }, itemId, DateTimeOffset.UtcNow);
        _saved.Add((clientAppId, item));
        return Task.FromResult(new List<ICollectionDatatypeItem> { item });
    }

    public async IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataForClientAsync(ClientAppId c, DatatypeId d, ItemId i, DateTimeOffset from, DateTimeOffset to, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        await Task.Yield();
        foreach (var saved in _saved.Where(s => s.Client == c && s.Item.Timestamp >= from && s.Item.Timestamp < to))
        {
            yield return saved.Item;
        }
    }

    public ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct) =>
        ValueTask.FromResult<ICollectionDatatypeMetadata>(new OperatingSystemInfo().Metadata);

    public ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken ct) =>
        ValueTask.FromResult<IEnumerable<(ClientAppId, string)>>([(ApplicationContracts.ApplicationGuid("SupportAssist"), "SupportAssist")]);
    public Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult("SupportAssist");
    public Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(true);
    public Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken ct) => Task.FromResult(true);
    public Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct) => Task.FromResult(new List<IConfigurationProfile>());

    public Task<CollectionRequestId> RegisterCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct) => throw new NotSupportedException();
    public Task SubmitCollectionRequestAsync(CollectionRequestData requestData, CancellationToken ct) => throw new NotSupportedException();
    /// <summary>The items whose periodic requests were cancelled.</summary>
    public List<ItemId> Cancelled { get; } = [];

    public Task CancelClientRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        Cancelled.Add(itemId);
        return Task.CompletedTask;
    }
    /// <summary>Set to the client whose requests were all cancelled.</summary>
    public TaskCompletionSource<ClientAppId> AllRequestsCancelled { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task CancelAllClientRequestsAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        AllRequestsCancelled.TrySetResult(clientAppId);
        return Task.CompletedTask;
    }
    public Task RemoveProfileRequestsAsync(IEnumerable<DatatypeId> datatypeIds, ProfileId profileId, CancellationToken ct) => throw new NotSupportedException();
    public Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct) => throw new NotSupportedException();
    public ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetAllDatatypeMetadataAsync(CancellationToken ct) => throw new NotSupportedException();
    public ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetDatatypeMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct) => throw new NotSupportedException();
    public Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct) => throw new NotSupportedException();
    /// <summary>The last subscriber; a test hands it items as a collection would.</summary>
    public IObserver<DatatypeStreamingArg> Subscriber { get; private set; }

    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken ct)
    {
        Subscriber = observer;
        return Task.FromResult<IMarshalableDisposable>(null);
    }
    /// <summary>Runs while a registration is being removed.</summary>
    public Action RemovingRegistration { get; set; }

    public Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        RemovingRegistration?.Invoke();
        return Task.FromResult(true);
    }
    public Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> UpdateConfigurationProfileStateAsync(ProfileId id, ProfileState state, CancellationToken ct) => throw new NotSupportedException();
    public Task<ProfileState> GetProfileStateAsync(ProfileId id, CancellationToken ct) => throw new NotSupportedException();
    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataAsync(DatatypeId d, ItemId i, DateTimeOffset from, DateTimeOffset to, CancellationToken ct) => throw new NotSupportedException();
    /// <summary>Two periodic requests of the client, one per item.</summary>
    public IAsyncEnumerable<CollectionRequestData> RetrieveCollectionRequestAsync(ClientAppId c, DatatypeId d, ItemId i, CancellationToken ct) =>
        new[] { "OS", "Other" }.Select(item => new CollectionRequestData(c, d, new ItemId(item), TimeSpan.FromMinutes(5), TimeSpan.FromHours(1))).ToAsyncEnumerable();
    public IAsyncEnumerable<CollectionRequestData> LoadCollectionRequestsAsync(CancellationToken ct) => throw new NotSupportedException();
    public Task SaveCollectionRequestAsync(CollectionRequestData request, CancellationToken ct) => throw new NotSupportedException();
    public Task RemoveCollectionRequestsAsync(DatatypeId d, ClientAppId c, ItemId i, CancellationToken ct) => throw new NotSupportedException();
    public Task SaveCollectionDatatypeAsync(DatatypeId d, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CollectionReason reason, CancellationToken ct) => throw new NotSupportedException();
    public Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId d, CancellationToken ct) => throw new NotSupportedException();
    public Task SaveIfNotFoundDatatypeStateAsync(DatatypeId d, string name, Version version, DatatypeState state, CancellationToken ct) => throw new NotSupportedException();
    public Task<bool> UpdateDatatypeStateAsync(DatatypeId d, DatatypeState state, CancellationToken ct) => throw new NotSupportedException();
    public ValueTask<TimeSpan> GetRetentionDurationAsync() => throw new NotSupportedException();
    public ValueTask<Torritix.TechHub.Common.SmiAction> GetSmiActionAsync(string modelName, string biosVersion, CancellationToken ct) => throw new NotSupportedException();
}

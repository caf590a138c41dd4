using System.Collections.Concurrent;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.UnifiedAgent.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Xunit;
using A = Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId;
using C = System.Threading.CancellationToken;
using D = Torritix.TechHub.Sdk.Common.Identifiers.DatatypeId;
using I = Torritix.TechHub.Sdk.Common.Identifiers.ItemId;
using T2 = System.DateTimeOffset;

namespace Analytics.Tests;

public class AlertManagerTests
{
    [Fact]
    public async Task ACustomRealtimeAlertRequestIsStoredOnceAndCancelledWithItsSubscriptions()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Plugins.CableAlerter.dll", "Torritix.TechHub.Analytics.AlertManager.dll", "Analytics.Tests.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var manager = agent.PluginManager.FindPluginByType<IAlertManager>();
            var dm = agent.PluginManager.FindPluginByType<DataManagerStandIn>();
            var client = ClientAppId.New();
            var alert = new CableStatusChangeAlert().Metadata.DatatypeId;
            var request = new CustomAlertRequestData(client, alert, ItemId.All, new CableStatusChangeAlertParameters(), TimeSpan.FromMinutes(5));
            using var cts = new CancellationTokenSource(10000);

            var id = await manager.RegisterCustomRealtimeAlertRequestAsync(request, cts.Token);
            Assert.True(dm.Requests.ContainsKey(id));
            await Assert.ThrowsAsync<DuplicateRequestException>(() => manager.RegisterCustomRealtimeAlertRequestAsync(
                new CustomAlertRequestData(client, alert, ItemId.All, new CableStatusChangeAlertParameters(), TimeSpan.FromMinutes(5)), cts.Token));
            await manager.SubscribeForDefaultAlertsAsync(client, alert, ItemId.All, new Observer(), cts.Token);
            await manager.SubscribeForCustomAlertsAsync(client, alert, new ItemId("USB-C"), new CableStatusChangeAlertParameters(), new Observer(), cts.Token);
            await manager.UnsubscribeClientAsync(client, cts.Token);
            await Assert.ThrowsAsync<KeyNotFoundException>(() => manager.UnsubscribeFromAlertsAsync(client, alert, ItemId.All, cts.Token));

            await manager.CancelAllClientRequestsAsync(client, cts.Token);
            Assert.Empty(dm.Requests);
            Assert.Equal(DatatypeState.Ready, await manager.GetDatatypeStateAsync(alert, cts.Token));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ARejectedOrCancelledRequestsExpiryLeavesTheClientsNextRequestForTheKey()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Plugins.CableAlerter.dll", "Torritix.TechHub.Analytics.AlertManager.dll", "Analytics.Tests.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var manager = agent.PluginManager.FindPluginByType<IAlertManager>();
            var dm = agent.PluginManager.FindPluginByType<DataManagerStandIn>();
            var client = ClientAppId.New();
            var alert = new CableStatusChangeAlert().Metadata.DatatypeId;
            CustomAlertRequestData Request(int ms) => new(client, alert, ItemId.All, new CableStatusChangeAlertParameters(), TimeSpan.FromMilliseconds(ms));
            using var cts = new CancellationTokenSource(10000);

            // A cancelled short request, then a duplicate short one that is rejected: neither may end the long request.
            await manager.RegisterCustomRealtimeAlertRequestAsync(Request(300), cts.Token);
            await manager.CancelCustomAlertRequestAsync(client, alert, ItemId.All, cts.Token);
            var id = await manager.RegisterCustomRealtimeAlertRequestAsync(Request(300000), cts.Token);
            await Assert.ThrowsAsync<DuplicateRequestException>(() => manager.RegisterCustomRealtimeAlertRequestAsync(Request(300), cts.Token));
            await Task.Delay(1000, cts.Token);

            Assert.Equal([id], dm.Requests.Keys);
            await manager.CancelAllClientRequestsAsync(client, cts.Token);
        }
        finally
        {
            agent.StopThread();
        }
    }

    private sealed class Observer : IObserver<IAlertDatatypeItem>
    {
        public void OnCompleted() { }
        public void OnError(Exception error) { }
        public void OnNext(IAlertDatatypeItem value) { }
    }
}

/// <summary>
/// Stands for the analytics and instrumentation data managers (020 and 123 reach Initialized on Windows only, HKLM) and the
/// secure file store: keeps registrations, collection samples, results, custom alert requests and states in memory.
/// </summary>
[Plugin("{0b8e5f2a-7c41-4d93-b6a2-5e1f9c3d7a80}", "DataManagerStandIn")]
public class DataManagerStandIn : Torritix.TechHub.Analytics.IDataManager, Torritix.TechHub.Instrumentation.Interfaces.IDataManager, ISecureFileStorePlugin
{
    public static readonly ClientAppId App = ClientAppId.New();
    public readonly ConcurrentDictionary<CustomAlertRequestId, CustomAlertRequestData> Requests = new();
    public readonly List<(D Id, ICollectionDatatypeItem Item)> Samples = [];
    private readonly List<(D Id, IAnalysisDatatypeItem Item, A App)> _analyses = [];
    private readonly List<(D Id, IAlertDatatypeItem Item, string Parameters, A App)> _alerts = [];
    private readonly ConcurrentDictionary<DatatypeId, DatatypeState> _states = new();
    private readonly HashSet<A> _registered = [];

    public void AddSample<T>(T data, T2 time, string item = "All") where T : Google.Protobuf.IMessage<T>, IMetadataProvider<IDatatypeMetadata>
        => Samples.Add((data.Metadata.DatatypeId, new CollectionDatatypeItem<T>(data, new ItemId(item), time)));

    public Task SaveCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken ct) => Task.FromResult(Requests[request.RequestId] = request);

    public Task RemoveCustomAlertRequestAsync(CustomAlertRequestId requestId, CancellationToken ct)
        => Requests.TryRemove(requestId, out _) ? Task.CompletedTask : throw new NoRecordsDeletedException($"{requestId}");

    public Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState state, CancellationToken ct) => Task.FromResult(_states.TryAdd(datatypeId, state));

    public Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, CancellationToken ct) => Task.FromResult(_states.TryGetValue(datatypeId, out var old) && _states.TryUpdate(datatypeId, state, old));

    public Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken ct) => Task.FromResult(_states[datatypeId]);

    public Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct) => Task.FromResult(new List<IConfigurationProfile>());

    public Task<bool> SaveClientRegistrationAsync(A a, C ct) => Task.FromResult(_registered.Add(a));
    public Task<bool> IsClientRegisteredAsync(A a, C ct) => Task.FromResult(_registered.Contains(a));
    public Task<bool> RemoveClientRegistrationAsync(A a, C ct) => Task.FromResult(_registered.Remove(a));
    public ValueTask<IEnumerable<(A Id, string Name)>> GetKnownApplicationsAsync(C ct) => ValueTask.FromResult<IEnumerable<(A, string)>>([(App, "Analytics.Tests")]);
    public Task<string> GetClientApplicationNameAsync(A a, C ct) => Task.FromResult("Analytics.Tests");
    public Task<List<A>> GetRegisteredAppsAsync(C ct) => Task.FromResult(_registered.ToList());

    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataAsync(D d, I i, T2 from, T2 to, C ct)
        => Samples.Where(s => s.Id == d && s.Item.Timestamp >= from && s.Item.Timestamp <= to).Select(s => s.Item).ToAsyncEnumerable();

    public Task SaveAnalysisDatatypeAsync(D d, IEnumerable<ItemAndAppIds<IAnalysisDatatypeItem>> items, C ct)
    {
        _analyses.AddRange(items.SelectMany(x => x.ClientAppIds.Select(a => (d, x.Item, a))));
        return Task.CompletedTask;
    }

    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataForClientAsync(A? a, D? d, I? i, T2 from, T2 to, C ct)
        => _analyses.Where(x => x.App == a && x.Id == d).Select(x => x.Item).ToAsyncEnumerable();

    public Task SaveAlertDatatypeAsync(D d, IEnumerable<(ItemAndAppIds<IAlertDatatypeItem>, IAlertParameters)> items, C ct)
    {
        _alerts.AddRange(items.SelectMany(x => x.Item1.ClientAppIds.Select(a => (d, x.Item1.Item, Newtonsoft.Json.JsonConvert.SerializeObject(x.Item2), a))));
        return Task.CompletedTask;
    }

    public IAsyncEnumerable<(IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataForClientAsync(A a, D d, I i, T2 from, T2 to, C ct)
        => _alerts.Where(x => x.App == a && x.Id == d).Select(x => (x.Item, x.Parameters)).ToAsyncEnumerable();

    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;
    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);
    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(DataManagerStandIn) };
    public void OnStartPlugin() { }
    public void OnStopPlugin() { }

    // Not called by these tests.
    private static NotSupportedException No => new();
    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(A a, D d, I i, IObserver<DatatypeStreamingArg> o, C ct) => throw No;
    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveSavedAnalysisDataAsync(D d, I i, T2 from, T2 to, C ct) => throw No;
    public IAsyncEnumerable<(long DdfId, IAlertDatatypeItem Item, string AlertResult)> RetrieveSavedAlertDataWithIdsAsync(D d, I i, T2 from, T2 to, C ct) => throw No;
    public IAsyncEnumerable<CustomAlertRequestData> RetrieveCustomAlertRequestsAsync(A a, D d, I i, C ct) => throw No;
    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataForClientAsync(A a, D d, I i, T2 from, T2 to, C ct) => throw No;
    public IAsyncEnumerable<CollectionRequestData> RetrieveCollectionRequestAsync(A a, D d, I i, C ct) => throw No;
    public Task<bool> UpdateConfigurationProfileStateAsync(ProfileId p, ProfileState s, C ct) => throw No;
    public Task<ProfileState> GetProfileStateAsync(ProfileId p, C ct) => throw No;
    public Task StoreFileAsync(SecureFileId f, string path, TimeSpan retention, C ct) => throw No;
    public Task<(string, string)> RetrieveFileAsync(SecureFileId f, A a, C ct) => throw No;
    public Task RemoveFileAsync(SecureFileId f, C ct) => throw No;
    public Task<bool> FileExistsAsync(SecureFileId f, C ct) => throw No;
    public IAsyncEnumerable<CollectionRequestData> LoadCollectionRequestsAsync(C ct) => throw No;
    public Task SaveCollectionRequestAsync(CollectionRequestData request, C ct) => throw No;
    public Task RemoveCollectionRequestsAsync(D d, A a, ItemId i, C ct) => throw No;
    public Task SaveCollectionDatatypeAsync(D d, IEnumerable<ItemAndAppIds<ICollectionDatatypeItem>> items, CollectionReason reason, C ct) => throw No;
    public ValueTask<TimeSpan> GetRetentionDurationAsync() => throw No;
    public ValueTask<Torritix.TechHub.Common.SmiAction> GetSmiActionAsync(string modelName, string biosVersion, C ct) => throw No;
}

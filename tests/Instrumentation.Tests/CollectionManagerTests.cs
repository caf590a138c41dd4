using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Instrumentation.Tests;

/// <summary>
/// The collection manager (102) between the instrumentation request handler (021), a collector (013's freefall
/// collector: no sensor here, so it reports NotPresent) and the instrumentation data manager (123) over the data store
/// (103), run as the DTP service runs them, in an in-process agent.
/// </summary>
public class CollectionManagerTests
{
    private static readonly DatatypeId SensorInfo = new FreefallSensorInfo().Metadata.DatatypeId;
    private static readonly ClientAppId App = new("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"); // SampleSubAgent, a known app

    private static async Task<Agent> StartAsync()
    {
        using var started = new ManualResetEventSlim();
        // The data store keeps its database between starts: each run starts on an empty one.
        foreach (var file in Directory.Exists(Torritix.TechHub.Common.KnownFolders.Database) ? Directory.GetFiles(Torritix.TechHub.Common.KnownFolders.Database, "DTPDB.DB*") : []) File.Delete(file);
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards =
            [
                "Torritix.TechHub.DataManager.DataStore.dll", "Torritix.TechHub.DataManager.SecureFileStore.dll", "Torritix.TechHub.DataManager.Instrumentation.dll",
                "Torritix.TechHub.Instrumentation.CollectionManager.dll", "Torritix.TechHub.Instrumentation.ClientRequestHandler.dll",
                "Torritix.TechHub.Plugins.CommonPlatformServices.dll", "Torritix.TechHub.Plugins.FreefallSensor.dll"
            ],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
        for (var i = 0; i < 300 && await handler.GetCurrentInitializationStateAsync() != InitializationState.Initialized; i++)
        {
            await Task.Delay(100);
        }

        return agent;
    }

    [Fact]
    public async Task AClientAppCollectsADatatypeThroughTheRequestHandlerAndFindsItStored()
    {
        using var agent = await StartAsync();
        try
        {
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var app = App;
            var ct = CancellationToken.None;
            await handler.RegisterAsync(app, ct);
            // The datatype's start-up collection is stored at start; the data manager keeps one row per datatype, item and second.
            await Task.Delay(1100);

            var item = Assert.Single(await handler.CollectDatatypeAsync(app, SensorInfo, ItemId.All, TimeSpan.Zero, ct).ToListAsync());
            Assert.Equal(FreefallSensorState.FreefallSensorStateNotPresent, ((CollectionDatatypeItem<FreefallSensorInfo>)item).Data.State);
            Assert.Equal(new Guid("5c165106-d19a-4957-8cb4-4937f693719b"), item.PluginId);

            var stored = Assert.Single(await handler.RetrieveClientDataAsync(app, SensorInfo, item.ItemId, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddMinutes(5), ct).ToListAsync());
            Assert.Equal(item.Id, stored.Id);
            Assert.Equal(item.SerializedBlob, stored.SerializedBlob);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task APeriodicRequestCollectsAtOnceForItsClientUntilCancelled()
    {
        using var agent = await StartAsync();
        try
        {
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var ct = CancellationToken.None;
            await handler.RegisterAsync(App, ct);
            await Task.Delay(1100);

            await handler.StartPeriodicCollectionRequestAsync(App, SensorInfo, ItemId.All, TimeSpan.FromSeconds(15), TimeSpan.FromMinutes(1), ct);
            Assert.Single(await handler.RetrievePeriodicCollectionRequestsAsync(App, SensorInfo, ItemId.All, ct).ToListAsync());
            List<ICollectionDatatypeItem> stored = [];
            for (var i = 0; i < 50 && stored.Count == 0; i++)
            {
                await Task.Delay(100);
                stored = await handler.RetrieveClientDataAsync(App, SensorInfo, new ItemId("FreefallSensorData"), DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddMinutes(5), ct).ToListAsync();
            }

            Assert.NotEmpty(stored);
            await handler.CancelPeriodicCollectionRequestAsync(App, SensorInfo, ItemId.All, ct);
            Assert.Empty(await handler.RetrievePeriodicCollectionRequestsAsync(App, SensorInfo, ItemId.All, ct).ToListAsync());
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task OneClientCancellingItsPeriodicRequestLeavesAnotherClientsRequestForTheSameDatatype()
    {
        var other = new ClientAppId("{0d215ac8-a3ed-4c31-8084-eb541d929f55}"); // TransmissionSampleSubAgent, a known app
        using var agent = await StartAsync();
        try
        {
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var ct = CancellationToken.None;
            foreach (var app in new[] { App, other })
            {
                await handler.RegisterAsync(app, ct);
                await handler.StartPeriodicCollectionRequestAsync(app, SensorInfo, ItemId.All, TimeSpan.FromSeconds(15), TimeSpan.FromMinutes(1), ct);
            }

            await handler.CancelPeriodicCollectionRequestAsync(App, SensorInfo, ItemId.All, ct);
            Assert.Empty(await handler.RetrievePeriodicCollectionRequestsAsync(App, SensorInfo, ItemId.All, ct).ToListAsync());
            Assert.Single(await handler.RetrievePeriodicCollectionRequestsAsync(other, SensorInfo, ItemId.All, ct).ToListAsync());

            // The other client's request is still scheduled, so cancelling all of its requests (as unregistering does) finds and removes it.
            await agent.PluginManager.FindPluginByType<ICollectionManager>().CancelAllClientRequestsAsync(other, ct);
            Assert.Empty(await handler.RetrievePeriodicCollectionRequestsAsync(other, SensorInfo, ItemId.All, ct).ToListAsync());
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task OneClientEndingItsStreamingSubscriptionLeavesAnotherClientsSubscriptionToTheSameDatatype()
    {
        using var agent = await StartAsync();
        try
        {
            var handler = agent.PluginManager.FindPluginByType<IClientRequestHandler>();
            var dataManager = agent.PluginManager.FindPluginByType<Torritix.TechHub.Instrumentation.Interfaces.IDataManager>();
            var ct = CancellationToken.None;
            await handler.RegisterAsync(App, ct);
            // The datatype's start-up collection is stored at start, before the subscriptions.
            await Task.Delay(1100);

            var streamed = new Observer();
            using var ended = await dataManager.SubscribeToDatatypeAsync(ClientAppId.New(), SensorInfo, ItemId.All, new Observer(), ct);
            using var kept = await dataManager.SubscribeToDatatypeAsync(ClientAppId.New(), SensorInfo, ItemId.All, streamed, ct);
            ended.Dispose();

            await handler.CollectDatatypeAsync(App, SensorInfo, ItemId.All, TimeSpan.Zero, ct).ToListAsync();
            Assert.True(streamed.Received.Wait(10000));
        }
        finally
        {
            agent.StopThread();
        }
    }

    private sealed class Observer : IObserver<DatatypeStreamingArg>
    {
        public ManualResetEventSlim Received { get; } = new();
        public void OnNext(DatatypeStreamingArg value) => Received.Set();
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    [Fact]
    public async Task RequestsShorterThanTheDatatypesShortestIntervalAndNonAdminDisablingAreRefused()
    {
        using var agent = await StartAsync();
        try
        {
            var manager = agent.PluginManager.FindPluginByType<ICollectionManager>();
            var ct = CancellationToken.None;
            await Assert.ThrowsAsync<DisallowedIntervalException>(() =>
                manager.RegisterCollectionRequestAsync(new CollectionRequestData(App, SensorInfo, ItemId.All, TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(1)), ct));
            await Assert.ThrowsAsync<ConfigurationException>(() => manager.SetDatatypeStateAsync(SensorInfo, DatatypeState.Disabled, UserRole.User, ct));
            Assert.Equal(DatatypeState.Active, await ((IDatatypeStateManagement)manager).GetDatatypeStateAsync(SensorInfo, ct));
        }
        finally
        {
            agent.StopThread();
        }
    }
}

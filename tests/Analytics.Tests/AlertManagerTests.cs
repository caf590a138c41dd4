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
using Xunit;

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
            var dm = agent.PluginManager.FindPluginByType<AnalyticsDataManagerStandIn>();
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

    private sealed class Observer : IObserver<IAlertDatatypeItem>
    {
        public void OnCompleted() { }
        public void OnError(Exception error) { }
        public void OnNext(IAlertDatatypeItem value) { }
    }
}

/// <summary>Stands for the analytics data manager (020 reaches Initialized on Windows only, HKLM): keeps requests and states in memory.</summary>
[Plugin("{0b8e5f2a-7c41-4d93-b6a2-5e1f9c3d7a80}", "AnalyticsDataManagerStandIn")]
public class AnalyticsDataManagerStandIn : Torritix.TechHub.Analytics.IDataManager
{
    public readonly ConcurrentDictionary<CustomAlertRequestId, CustomAlertRequestData> Requests = new();
    private readonly ConcurrentDictionary<DatatypeId, DatatypeState> _states = new();

    public Task SaveCustomAlertRequestAsync(CustomAlertRequestData request, CancellationToken ct) => Task.FromResult(Requests[request.RequestId] = request);

    public Task RemoveCustomAlertRequestAsync(CustomAlertRequestId requestId, CancellationToken ct)
        => Requests.TryRemove(requestId, out _) ? Task.CompletedTask : throw new NoRecordsDeletedException($"{requestId}");

    public Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState state, CancellationToken ct) => Task.FromResult(_states.TryAdd(datatypeId, state));

    public Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, CancellationToken ct) => Task.FromResult(_states.TryGetValue(datatypeId, out var old) && _states.TryUpdate(datatypeId, state, old));

    public Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken ct) => Task.FromResult(_states[datatypeId]);

    public Task<List<IConfigurationProfile>> LoadConfigurationProfilesAsync(CancellationToken ct) => Task.FromResult(new List<IConfigurationProfile>());

    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(AnalyticsDataManagerStandIn) };

    public void OnStartPlugin() { }

    public void OnStopPlugin() { }
}

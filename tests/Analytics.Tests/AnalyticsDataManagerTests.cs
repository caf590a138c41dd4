using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Analytics.DataManager;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.UnifiedAgent.Common;
using Xunit;

// The agents of these tests share process-wide state (AgentInstance.Current, the data store's folder): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Analytics.Tests;

/// <summary>The analytics data manager (020) on the data store (103), as the alert manager (109) and the DTP service run it.</summary>
public class AnalyticsDataManagerTests
{
    [Fact]
    public async Task TheAlertManagerStartsOnTheStoredStatesAndAnAnalysisResultIsReadBackForItsClient()
    {
        // The data store keeps its database between starts: each run starts on an empty one.
        foreach (var file in Directory.Exists(Torritix.TechHub.Common.KnownFolders.Database) ? Directory.GetFiles(Torritix.TechHub.Common.KnownFolders.Database, "DTPDB.DB*") : []) File.Delete(file);
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.DataManager.DataStore.dll", "Torritix.TechHub.DataManager.Analytics.dll",
                "Torritix.TechHub.Plugins.CableAlerter.dll", "Torritix.TechHub.Analytics.AlertManager.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var dm = agent.PluginManager.FindPluginByType<AnalyticsDataManager>();
            Assert.NotNull(dm);
            using var cts = new CancellationTokenSource(30000);
            var manager = agent.PluginManager.FindPluginByType<IAlertManager>();
            while (await ((IInitializationNotificationSupport)manager).GetCurrentInitializationStateAsync() != InitializationState.Initialized)
            {
                await Task.Delay(100, cts.Token);
            }

            var alert = new CableStatusChangeAlert().Metadata.DatatypeId;
            var client = ClientAppId.New();
            await manager.RegisterCustomRealtimeAlertRequestAsync(
                new CustomAlertRequestData(client, alert, ItemId.All, new CableStatusChangeAlertParameters(), TimeSpan.FromMinutes(5)), cts.Token);
            await manager.CancelAllClientRequestsAsync(client, cts.Token);
            Assert.Equal(DatatypeState.Ready, await manager.GetDatatypeStateAsync(alert, cts.Token));

            var analysis = DatatypeId.New();
            var item = new AnalysisDatatypeItem { AnalysisId = AnalysisId.New(), ItemId = new ItemId("SSD0"), Timestamp = DateTimeOffset.UtcNow, InputQuality = 0.5 };
            await dm.SaveAnalysisDatatypeAsync(analysis, [new ItemAndAppIds<IAnalysisDatatypeItem>(item, [client])], cts.Token);

            var read = await dm.RetrieveSavedAnalysisDataForClientAsync(client, analysis, item.ItemId, item.Timestamp.AddMinutes(-1), item.Timestamp.AddMinutes(1), cts.Token).ToListAsync(cts.Token);
            Assert.Equal((item.AnalysisId, item.ItemId, 0.5), (read.Single().AnalysisId, read.Single().ItemId, read.Single().InputQuality));
            Assert.Empty(await dm.RetrieveSavedAnalysisDataForClientAsync(ClientAppId.New(), analysis, item.ItemId, item.Timestamp.AddMinutes(-1), item.Timestamp.AddMinutes(1), cts.Token).ToListAsync(cts.Token));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task UpdatingClientLinksLinksEachAnalysisResultOnlyToItsOwnItemsClients()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.DataManager.DataStore.dll", "Torritix.TechHub.DataManager.Analytics.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var dm = agent.PluginManager.FindPluginByType<AnalyticsDataManager>();
            using var cts = new CancellationTokenSource(30000);
            var analysis = DatatypeId.New();
            var now = DateTimeOffset.UtcNow;
            var first = new AnalysisDatatypeItem { AnalysisId = AnalysisId.New(), ItemId = new ItemId("SSD0"), Timestamp = now, InputQuality = 0.5 };
            var second = new AnalysisDatatypeItem { AnalysisId = AnalysisId.New(), ItemId = new ItemId("SSD1"), Timestamp = now, InputQuality = 0.5 };
            await dm.SaveAnalysisDatatypeAsync(analysis, [new ItemAndAppIds<IAnalysisDatatypeItem>(first, []), new ItemAndAppIds<IAnalysisDatatypeItem>(second, [])], cts.Token);

            var client = ClientAppId.New();
            await dm.UpdateAnalysisWithClientAppIdAsync([new ItemAndAppIds<IAnalysisDatatypeItem>(first, [client]), new ItemAndAppIds<IAnalysisDatatypeItem>(second, [ClientAppId.New()])], cts.Token);

            var read = await dm.RetrieveSavedAnalysisDataForClientAsync(client, analysis, null, now.AddMinutes(-1), now.AddMinutes(1), cts.Token).ToListAsync(cts.Token);
            Assert.Equal(first.AnalysisId, read.Single().AnalysisId);
        }
        finally
        {
            agent.StopThread();
        }
    }
}

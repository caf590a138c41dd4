using RalveZa.DthProxy.Interfaces.DtpProxy;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Client.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;
using DtpProcessInformationSet = Torritix.TechHub.Datatypes.ProcessInformationSet;

// The tests of this assembly share the DTP data store folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TechHubClient.Tests;

/// <summary>The DTP proxy (134) over the instrumentation client SDK (023) and its request handler (021) in an in-process agent.</summary>
public class DtpProxyTests
{
    [Fact]
    public async Task ProxyCollectsRetrievesAndSubscribesInProxyTypesAndKeepsItsSubscriptions()
    {
        var dataDirectory = Directory.CreateTempSubdirectory().FullName;
        using var started = new ManualResetEventSlim();
        // The data store keeps its database between starts: each run starts on an empty one.
        foreach (var file in Directory.Exists(Torritix.TechHub.Common.KnownFolders.Database) ? Directory.GetFiles(Torritix.TechHub.Common.KnownFolders.Database, "DTPDB.DB*") : []) File.Delete(file);
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Proxy Tests",
            AgentDataDirectory = dataDirectory,
            PluginWildcards = ["Torritix.TechHub.DataManager.*.dll", "Torritix.TechHub.*.ClientRequestHandler.dll", "Torritix.TechHub.Client.*.dll", "DtpProxyPlugin.dll", "TechHubClient.Tests.dll"],
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            var ct = CancellationToken.None;
            var proxy = agent.PluginManager.FindPluginByType<IDtpProxy>();
            // The proxy finds the SDKs in its own PluginsStarted handler, which may run after the one above.
            Assert.True(SpinWait.SpinUntil(() => proxy.IsDtpAvailable().Result, 5000));
            // 021 raises no condition notification, so the SDK is initialized here in place of the proxy's availability handler.
#pragma warning disable CS0618
            await agent.PluginManager.FindPluginByType<InstrumentationClientSdk>().InitializeAsync(ApplicationContracts.ApplicationGuid("SupportAssist"), TimeSpan.FromSeconds(20), ct);
#pragma warning restore CS0618
            var from = DateTimeOffset.UtcNow.AddMinutes(-1);

            var collected = Assert.Single(await proxy.CollectDatatypeAsync(typeof(OperatingSystemInfo), "OS", ct));
            Assert.Equal("10.0.22631", Assert.IsType<OperatingSystemInfo>(collected.Value).Version);
            var stored = Assert.Single(await proxy.RetrieveClientDataAsync(typeof(OperatingSystemInfo), "OS", from, DateTimeOffset.UtcNow.AddMinutes(1), ct));
            Assert.Equal("10.0.22631", Assert.IsType<OperatingSystemInfo>(stored.Value).Version);

            // the set's list stands under another name in the message (ProcessInfoSet)
            Assert.True(await proxy.SubscribeAsync(typeof(ProcessInformationSet), "*", ct));
            var cfg = Path.Combine(dataDirectory, "Torritix", "RalveZa.DthProxy", "DtpProxy", "DtpProxy.cfg");
            Assert.Contains($"dataType=\"{typeof(ProcessInformationSet)}\" itemId=\"*\"", File.ReadAllText(cfg));
            var set = new DtpProcessInformationSet { ProcessInfoSet = { new Torritix.TechHub.Datatypes.ProcessInformation { Name = "explorer.exe", ProcessId = 42 } } };
            var item = new CollectionDatatypeItem<DtpProcessInformationSet>(set, new ItemId("*"), DateTimeOffset.UtcNow);
            agent.PluginManager.FindPluginByType<CollectionManager>().Subscriber.OnNext(new DatatypeStreamingArg(set.Metadata.DatatypeId, new ItemId("*"), [item]));
            var process = Assert.Single(Assert.IsType<ProcessInformationSet>(Assert.Single(SubscriptionBridge.Received).Value).ProcessInfoList);
            Assert.Equal(("explorer.exe", 42u), (process.Name, process.ProcessId));

            Assert.True(await proxy.UnsubscribeAsync(typeof(ProcessInformationSet), "*", ct));
            Assert.DoesNotContain("itemId", File.ReadAllText(cfg));

            Assert.Equal(TimeSpan.FromSeconds(15), await proxy.GetMinDataCollectionInterval(typeof(OperatingSystemInfo)));
            Assert.Equal([typeof(CpuDynamicData)], await proxy.GetAnalyticsDependencies(typeof(CpuAnalysis)));
        }
        finally
        {
            agent.StopThread();
        }
    }
}

/// <summary>Receives the items of the proxy's subscriptions, as the RalveZa agent's bridge does.</summary>
[Plugin("{3d0c8f52-7e1a-4b96-a2c4-5f8e9b1d6a07}", "SubscriptionBridge")]
public class SubscriptionBridge(IAgent agent) : BaseAgentPlugin(agent, nameof(SubscriptionBridge)), IDtpSubscriptionBridge
{
    public static List<StampedDatatypeItem> Received { get; } = [];

    public void ReceiveData(List<StampedDatatypeItem> items) => Received.AddRange(items);
}

using DT.Alerter.Storage;
using Torritix.Client.Framework.Agent;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Client.Analytics;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Analytics.Tests;

/// <summary>The Analytics Client SDK (024) over the analytics client request handler, the alert manager and the analytics plugins.</summary>
public class AnalyticsClientSdkTests
{
    private static async Task RunAsync(Func<IAnalyticsClientSdk, DataManagerStandIn, CancellationToken, Task> test)
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Client.Analytics.dll", "Torritix.TechHub.Analytics.ClientRequestHandler.dll", "Torritix.TechHub.Analytics.AlertManager.dll",
                "Torritix.TechHub.Plugins.ApplicationAnalyzer.dll", "Torritix.TechHub.Plugins.CableAlerter.dll", "Torritix.TechHub.Plugins.StorageAlerter.dll", "Analytics.Tests.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            using var cts = new CancellationTokenSource(10000);
            var sdk = agent.PluginManager.FindPluginByType<IAnalyticsClientSdk>();
            await sdk.InitializeAsync(DataManagerStandIn.App, cts.Token);
            await test(sdk, agent.PluginManager.FindPluginByType<DataManagerStandIn>(), cts.Token);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public Task AWeeklyAnalysisRunsOnTheWeeksSamplesAndIsKeptForTheClient() => RunAsync(async (sdk, dm, ct) =>
    {
        var week = new DateOnly(2026, 12, 7);
        var monday = new DateTimeOffset(week.ToDateTime(TimeOnly.MinValue), TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.Now));
        ProcessInformationSet Process(string name) => new() { ProcessInfoSet = { new ProcessInformation { ProductName = name, ProductVersion = "1.0", ModulePath = name, ProcessId = 7, ElapsedTimeInSeconds = 60, SamplingIntervalInSeconds = 60 } } };
        dm.AddSample(Process("Editor"), monday.AddDays(6));
        dm.AddSample(Process("Older"), monday.AddMinutes(-1));

        var items = await sdk.RunWeeklyAnalysisAsync<ApplicationAnalysis>(ItemId.All, week, ct).ToListAsync(ct);
        var kept = await sdk.RetrieveClientAnalysisDataAsync<ApplicationAnalysis>(ItemId.All, monday, monday.AddDays(7), ct).ToListAsync(ct);

        Assert.Equal("Editor", items.Single().Value.Name);
        Assert.Equal("Editor", kept.Single().Value.Name);
    });

    [Fact]
    public Task ACustomAlertFromTwoCableSamplesComesBackWithItsParameters() => RunAsync(async (sdk, dm, ct) =>
    {
        var now = DateTimeOffset.Now;
        dm.AddSample(new CableInfo { Name = "USB-C", CurrentState = CableState.Connected }, now.AddMinutes(-5));
        dm.AddSample(new CableInfo { Name = "USB-C", CurrentState = CableState.Disconnected }, now.AddMinutes(-1));

        var alert = (await sdk.RunCustomAlertAsync<CableStatusChangeAlert, CableStatusChangeAlertParameters>(ItemId.All, now.AddHours(-1), now, new(), ct).ToListAsync(ct)).Single();
        var kept = (await sdk.RetrieveClientAlertDataAsync(typeof(CableStatusChangeAlert), ItemId.All, now.AddHours(-1), now, ct).ToListAsync(ct)).Single();

        Assert.Equal((CableState.Connected, CableState.Disconnected), (alert.Value.PreviousState, alert.Value.CurrentState));
        Assert.Equal("USB-C", ((CableStatusChangeAlert)kept.Value).Name);
        Assert.IsType<CableStatusChangeAlertParameters>(kept.Parameters);
    });

    [Fact]
    public Task AnAlertOnTheNewestSamplesTakesEachDrivesNewestOne() => RunAsync(async (sdk, dm, ct) =>
    {
        var now = DateTimeOffset.Now;
        SmartDynamicInfo Drive(string name, uint normal) => new() { Name = name, SpinUpTime = new SmartAttributeDetail { Normal = normal, Threshold = 21 } };
        dm.AddSample(Drive("HDD0", 20), now.AddMinutes(-10), "HDD0");
        dm.AddSample(Drive("HDD0", 22), now.AddMinutes(-1), "HDD0");
        dm.AddSample(Drive("HDD1", 20), now.AddMinutes(-10), "HDD1");

        var alerts = await sdk.RunDefaultAlertAsync<StorageAlert, StorageAlertParameters>(ItemId.All, now.AddMinutes(-5), now, ct).ToListAsync(ct);

        Assert.Equal(new ItemId("HDD1"), alerts.Single().ItemId);
    });

    [Fact]
    public Task ACustomAlertRequestIsRegisteredWithItsParametersTypeAndCancelled() => RunAsync(async (sdk, dm, ct) =>
    {
        var alert = new CableStatusChangeAlert().Metadata.DatatypeId;
        await Assert.ThrowsAsync<ArgumentException>(() => sdk.RegisterCustomAlertParametersAsync(typeof(CableStatusChangeAlert), ItemId.All, new OtherParameters(), TimeSpan.FromHours(1), ct));
        Assert.Empty(dm.Requests);

        var request = await sdk.RegisterCustomAlertParametersAsync<CableStatusChangeAlert, CableStatusChangeAlertParameters>(ItemId.All, new(), TimeSpan.FromHours(1), ct);
        Assert.Equal((dm.Requests.Single().Key, alert), (request.RequestId, request.DatatypeId));
        await request.CancelAsync();
        Assert.Empty(dm.Requests);
    });

    private sealed class OtherParameters : IAlertParameters { }
}

using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Client.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.UnifiedAgent.Common;
using Xunit;
using A = Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId;
using C = System.Threading.CancellationToken;
using D = Torritix.TechHub.Sdk.Common.Identifiers.DatatypeId;
using I = Torritix.TechHub.Sdk.Common.Identifiers.ItemId;
using T = System.DateTimeOffset;
using Alerts = System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Torritix.TechHub.Common.PluginInterfaces.Analytics.IAlertDatatypeItem>>;
using Alr = System.Collections.Generic.IAsyncEnumerable<(Torritix.TechHub.Common.PluginInterfaces.Analytics.IAlertDatatypeItem, string)>;
using Ana = System.Collections.Generic.IAsyncEnumerable<Torritix.TechHub.Common.PluginInterfaces.Analytics.IAnalysisDatatypeItem>;

namespace Analytics.Tests;

public class AnalyticsClientSdkTests
{
    private static async Task RunAsync(Func<IAnalyticsClientSdk, AnalyticsRequestHandlerStandIn, CancellationToken, Task> test)
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = ["Torritix.TechHub.Client.Analytics.dll", "Analytics.Tests.dll"]
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        try
        {
            using var cts = new CancellationTokenSource(10000);
            var sdk = agent.PluginManager.FindPluginByType<IAnalyticsClientSdk>();
            await sdk.InitializeAsync(ClientAppId.New(), cts.Token);
            await test(sdk, agent.PluginManager.FindPluginByType<AnalyticsRequestHandlerStandIn>(), cts.Token);
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public Task AWeeklyAnalysisAsksForTheWeekFromItsLocalMidnightAndReturnsTypedItems() => RunAsync(async (sdk, handler, ct) =>
    {
        var week = new DateOnly(2026, 12, 7);
        var items = await sdk.RunWeeklyAnalysisAsync<ApplicationAnalysis>(ItemId.All, week, ct).ToListAsync(ct);

        Assert.Equal(new DateTimeOffset(week.ToDateTime(TimeOnly.MinValue), TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.Now)), handler.WeekStart);
        Assert.Equal("Editor", items.Single().Value.Name);
    });

    [Fact]
    public Task ACustomAlertRequestIsRegisteredWithItsParametersTypeAndCancelled() => RunAsync(async (sdk, handler, ct) =>
    {
        var alert = new CableStatusChangeAlert().Metadata.DatatypeId;
        await Assert.ThrowsAsync<ArgumentException>(() => sdk.RegisterCustomAlertParametersAsync(typeof(CableStatusChangeAlert), ItemId.All, new OtherParameters(), TimeSpan.FromHours(1), ct));
        Assert.Empty(handler.Requests);

        var request = await sdk.RegisterCustomAlertParametersAsync<CableStatusChangeAlert, CableStatusChangeAlertParameters>(ItemId.All, new(), TimeSpan.FromHours(1), ct);
        Assert.Equal((handler.Requests.Single().Key, alert), (request.RequestId, request.DatatypeId));
        await request.CancelAsync();
        Assert.Empty(handler.Requests);
    });

    [Fact]
    public Task StoredAlertsComeBackWithTheirParametersRead() => RunAsync(async (sdk, handler, ct) =>
    {
        var items = await sdk.RetrieveClientAlertDataAsync(typeof(CableStatusChangeAlert), ItemId.All, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now, ct).ToListAsync(ct);

        Assert.IsType<CableStatusChangeAlertParameters>(items.Single().Parameters);
        Assert.Equal("USB-C", ((CableStatusChangeAlert)items.Single().Value).Name);
    });

    private sealed class OtherParameters : IAlertParameters { }
}

/// <summary>Stands for the analytics client request handler (not in the tree): answers the calls the tests make.</summary>
[Plugin("{e42712de-b325-4513-961f-46d454d00e43}", "AnalyticsRequestHandlerStandIn")]
public class AnalyticsRequestHandlerStandIn : IClientRequestHandler
{
    public DateTimeOffset WeekStart;
    public readonly Dictionary<CustomAlertRequestId, DatatypeId> Requests = new();

    public async Ana RunWeeklyAnalysisAsync(A a, D d, I i, T week, [EnumeratorCancellation] C ct)
    {
        WeekStart = week;
        yield return new AnalysisDatatypeItem<ApplicationAnalysis>(new ApplicationAnalysis { Name = "Editor" }, i, week);
    }

    public Task<CustomAlertRequestId> RegisterCustomAlertRequestAsync(A a, D d, I i, IAlertParameters p, TimeSpan t, C ct)
    {
        var id = CustomAlertRequestId.New();
        Requests[id] = d;
        return Task.FromResult(id);
    }

    public Task CancelCustomAlertRequestAsync(A a, D d, I i, C ct)
        => Task.FromResult(Requests.Remove(Requests.Single(r => r.Value == d).Key));

    public async Alr RetrieveClientAlertDataAsync(A a, D d, I i, T f, T t, [EnumeratorCancellation] C ct)
    {
        yield return (new AlertDatatypeItem<CableStatusChangeAlert>(new CableStatusChangeAlert { Name = "USB-C" }, i, t), "{}");
    }

    public ValueTask<string?> GetAppNameAsync(A a, C ct) => ValueTask.FromResult<string?>("Analytics.Tests");
    public Task<bool> RegisterAsync(A a, C ct) => Task.FromResult(true);
    public Task<bool> UnregisterAsync(A a, C ct) => Task.FromResult(true);
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;
    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(InitializationState.Initialized);
    public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = nameof(AnalyticsRequestHandlerStandIn) };
    public void OnStartPlugin() { }
    public void OnStopPlugin() { }

    // Not called by these tests.
    private static NotSupportedException No => new();
    public IAsyncEnumerable<IDatatypeMetadata> GetCapabilitiesAsync(A a, C ct) => throw No;
    public IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAllAnalysisMetadataAsync(C ct) => throw No;
    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAllAlertMetadataAsync(C ct) => throw No;
    public IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisMetadataByCommodityAsync(CommodityType c, C ct) => throw No;
    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertMetadataByCommodityAsync(CommodityType c, C ct) => throw No;
    public Task<IAnalysisDatatypeMetadata> GetAnalysisDatatypeMetadataAsync(D d, C ct) => throw No;
    public Task<IAlertDatatypeMetadata> GetAlertDatatypeMetadataAsync(D d, C ct) => throw No;
    public Ana RunCustomAnalysisAsync(A a, D d, I i, T f, T t, C ct) => throw No;
    public Ana RunDailyAnalysisAsync(A a, D d, I i, T day, C ct) => throw No;
    public Alerts RunDefaultAlertAsync(A a, D d, I i, T f, T t, C ct) => throw No;
    public Alerts RunCustomAlertAsync(A a, D d, I i, T f, T t, IAlertParameters p, C ct) => throw No;
    public Alerts RunDefaultDailyAlertAsync(A a, D d, I i, T day, C ct) => throw No;
    public Alerts RunCustomDailyAlertAsync(A a, D d, I i, T day, IAlertParameters p, C ct) => throw No;
    public Ana RetrieveClientAnalysisDataAsync(A a, D d, I i, T f, T t, C ct) => throw No;
    public Ana RetrieveDailyClientAnalysisDataAsync(A a, D d, I i, T day, C ct) => throw No;
    public Ana RetrieveAnalysisDataAsync(A a, D d, I i, T f, T t, C ct) => throw No;
    public Ana RetrieveDailyAnalysisDataAsync(A a, D d, I i, T day, C ct) => throw No;
    public Alr RetrieveDailyClientAlertDataAsync(A a, D d, I i, T day, C ct) => throw No;
    public Alr RetrieveAlertDataAsync(A a, D d, I i, T f, T t, C ct) => throw No;
    public Alr RetrieveDailyAlertDataAsync(A a, D d, I i, T day, C ct) => throw No;
    public IAsyncEnumerable<CustomAlertRequestEntry> RetrieveCustomAlertRequestAsync<TParam>(A a, D d, I i, Func<string, TParam> convert, C ct) where TParam : IAlertParameters => throw No;
    public Task SubscribeForDefaultAlertsAsync(A a, D d, I i, IObserver<IAlertDatatypeItem> o, C ct) => throw No;
    public Task SubscribeForCustomAlertsAsync(A a, D d, I i, IAlertParameters p, IObserver<IAlertDatatypeItem> o, C ct) => throw No;
    public Task UnsubscribeFromAlertsAsync(A a, D d, I i, C ct) => throw No;
    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(A a, D d, I i, IObserver<DatatypeStreamingArg> o, C ct) => throw No;
    public Task<(string, string)> RetrieveFileAsync(A a, SecureFileId f, C ct) => throw No;
    public Task RemoveFileAsync(A a, SecureFileId f, C ct) => throw No;
    public Task<bool> FileExistsAsync(A a, SecureFileId f, C ct) => throw No;
}

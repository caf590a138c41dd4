using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Metadata;
using InstrumentationDataManager = Torritix.TechHub.Instrumentation.Interfaces.IDataManager;

namespace Torritix.TechHub.Analytics.ClientRequestHandler;

/// <summary>
/// Implements the analytics client request handler: runs the analyzers' and alerters' methods on the stored samples of the
/// datatypes they depend on, keeps the results with the analytics data manager, reads them back, and passes custom alert
/// requests and alert subscriptions to the alert manager.
/// </summary>
[DtpPlugin(PluginInformation.Analytics.ClientRequestHandler.Id, Name, Description)]
[DtpPublisher]
[PluginRequires(Id = SecureFileStorePluginId, Version = Version, AllowDynamicResolving = true)]
[PluginRequires(Id = PluginInformation.Analytics.DataManager.Id, Version = Version, AllowDynamicResolving = true)]
[PublishedInterface(typeof(IClientRequestHandler))]
[DependencyKnownTypes(typeof(IAlertManager), typeof(IDataManager))]
public class ClientRequestHandler : BaseClientRequestHandler<IDataManager>, IClientRequestHandler
{
    private const string Name = "Analytics Client Request Handler Plugin";
    private const string LogId = "ANA_CRH";
    private const string Version = "3.1.3.8174";
    private const string Description = "Server side client SDK for running and retrieving analyses and alerts.";

    private readonly InitializationNotificationSupport _notificationSupport;
    private bool _baseInitialized;

    public ClientRequestHandler(IAgent agent) : base(LogId)
    {
        // Client calls wait until the base (data manager and secure file store) is initialized.
        _notificationSupport = new InitializationNotificationSupport(this, _log, () => _baseInitialized);
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification?.Invoke(s, e);
        base.InitializationStateNotification += (_, e) => OnBaseInitialized(e.CurrentState);
        Task.Run(async () =>
        {
            if (await base.GetCurrentInitializationStateAsync() == InitializationState.Initialized)
            {
                OnBaseInitialized(InitializationState.Initialized);
            }
        });

        AppUnregistered += (_, e) => _ = ForgetClientAsync(e.ClientAppId);
    }

    private IAlertManager AlertManager => _agent.PluginManager.FindPluginByType<IAlertManager>()
        ?? throw new InsufficientAnalyticsDependenciesException(nameof(IAlertManager));

    private IEnumerable<IAnalysisDatatypeMetadata> AnalysisMetadata => Plugins<IAnalyzer>().SelectMany(a => a.GetDatatypeMetadata());

    private IEnumerable<IAlertDatatypeMetadata> AlertMetadata => Plugins<IAlerter>().SelectMany(a => a.GetDatatypeMetadata());

    public AgentPluginInfo GetAgentPluginInfo() => new()
    {
        PluginName = Name,
        PluginGuid = PluginInformation.Analytics.ClientRequestHandler.Guid,
        PluginVersion = Version,
        PluginDescription = Description,
        PluginEnabled = true,
        PluginApiVersion = Version
    };

    public void OnStartPlugin() => _log.Trace("Started ClientRequestHandler.");

    public void OnStopPlugin() => _tokenSource.Cancel();

    public new event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    public new ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

    public IAsyncEnumerable<IDatatypeMetadata> GetCapabilitiesAsync(ClientAppId clientAppId, CancellationToken ct)
        => ForClientAsync(clientAppId, _ => AnalysisMetadata.Concat<IDatatypeMetadata>(AlertMetadata).ToAsyncEnumerable(), ct);

    public IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAllAnalysisMetadataAsync(CancellationToken ct) => AfterStartAsync(() => AnalysisMetadata, ct);

    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAllAlertMetadataAsync(CancellationToken ct) => AfterStartAsync(() => AlertMetadata, ct);

    public IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct)
        => AfterStartAsync(() => AnalysisMetadata.Where(m => IsOfCommodity(m, commodityType)), ct);

    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct)
        => AfterStartAsync(() => AlertMetadata.Where(m => IsOfCommodity(m, commodityType)), ct);

    public async Task<IAnalysisDatatypeMetadata> GetAnalysisDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct)
        => await AfterStartAsync(() => AnalysisMetadata.Where(m => m.DatatypeId == datatypeId), ct).FirstOrDefaultAsync(ct)
           ?? throw new KeyNotFoundException($"No analyzer produces datatype {datatypeId}");

    public async Task<IAlertDatatypeMetadata> GetAlertDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct)
        => await AfterStartAsync(() => AlertMetadata.Where(m => m.DatatypeId == datatypeId), ct).FirstOrDefaultAsync(ct)
           ?? throw new KeyNotFoundException($"No alerter produces datatype {datatypeId}");

    public async IAsyncEnumerable<IAnalysisDatatypeItem> RunCustomAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        using var linkedTokenSource = LinkToken(ct);
        ct = linkedTokenSource.Token;

        var analyzer = Plugins<IAnalyzer>().FirstOrDefault(a => a.GetDatatypeMetadata().Any(m => m.DatatypeId == datatypeId))
            ?? throw new KeyNotFoundException($"No analyzer produces datatype {datatypeId}");
        var dependencies = await GetDependenciesAsync(analyzer.GetDatatypeMetadata().First(m => m.DatatypeId == datatypeId), fromTime, toTime, ct);
        var items = analyzer.RunAnalysis(datatypeId, itemId, fromTime, toTime, dependencies, ct).ToList();
        _log.Debug($"Analysis {datatypeId} from {fromTime} to {toTime} for client {clientAppId}: {items.Count} item(s)");

        if (items.Count > 0)
        {
            await DataManager!.SaveAnalysisDatatypeAsync(datatypeId, items.Select(i => new ItemAndAppIds<IAnalysisDatatypeItem>(i, [clientAppId])), ct);
        }

        foreach (var item in items)
        {
            yield return item;
        }
    }

    public IAsyncEnumerable<IAnalysisDatatypeItem> RunDailyAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct)
        => RunCustomAnalysisAsync(clientAppId, datatypeId, itemId, analysisDate, analysisDate.AddDays(1), ct);

    public IAsyncEnumerable<IAnalysisDatatypeItem> RunWeeklyAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset firstDayOfWeek, CancellationToken ct)
        => RunCustomAnalysisAsync(clientAppId, datatypeId, itemId, firstDayOfWeek, firstDayOfWeek.AddDays(7), ct);

    public Task<IEnumerable<IAlertDatatypeItem>> RunDefaultAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => RunAlertAsync(clientAppId, datatypeId, itemId, fromTime, toTime, null, ct);

    public Task<IEnumerable<IAlertDatatypeItem>> RunCustomAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters parameters, CancellationToken ct)
        => RunAlertAsync(clientAppId, datatypeId, itemId, fromTime, toTime, parameters, ct);

    public Task<IEnumerable<IAlertDatatypeItem>> RunDefaultDailyAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        => RunAlertAsync(clientAppId, datatypeId, itemId, alertDate, alertDate.AddDays(1), null, ct);

    public Task<IEnumerable<IAlertDatatypeItem>> RunCustomDailyAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, IAlertParameters parameters, CancellationToken ct)
        => RunAlertAsync(clientAppId, datatypeId, itemId, alertDate, alertDate.AddDays(1), parameters, ct);

    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveClientAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => ForClientAsync(clientAppId, t => DataManager!.RetrieveSavedAnalysisDataForClientAsync(clientAppId, datatypeId, itemId, fromTime, toTime, t), ct);

    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveDailyClientAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct)
        => RetrieveClientAnalysisDataAsync(clientAppId, datatypeId, itemId, analysisDate, analysisDate.AddDays(1), ct);

    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => ForClientAsync(clientAppId, t => DataManager!.RetrieveSavedAnalysisDataAsync(datatypeId, itemId, fromTime, toTime, t), ct);

    public IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveDailyAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct)
        => RetrieveAnalysisDataAsync(clientAppId, datatypeId, itemId, analysisDate, analysisDate.AddDays(1), ct);

    public IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveClientAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => ForClientAsync(clientAppId, t => DataManager!.RetrieveSavedAlertDataForClientAsync(clientAppId, datatypeId, itemId, fromTime, toTime, t).Select(r => (r.Item, r.AlertResult)), ct);

    public IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveDailyClientAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        => RetrieveClientAlertDataAsync(clientAppId, datatypeId, itemId, alertDate, alertDate.AddDays(1), ct);

    public IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => ForClientAsync(clientAppId, t => DataManager!.RetrieveSavedAlertDataWithIdsAsync(datatypeId, itemId, fromTime, toTime, t).Select(r => (r.Item, r.AlertResult)), ct);

    public IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveDailyAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        => RetrieveAlertDataAsync(clientAppId, datatypeId, itemId, alertDate, alertDate.AddDays(1), ct);

    public async Task<CustomAlertRequestId> RegisterCustomAlertRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, TimeSpan duration, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        return await AlertManager.RegisterCustomRealtimeAlertRequestAsync(new CustomAlertRequestData(clientAppId, datatypeId, itemId, parameters, duration), ct);
    }

    public IAsyncEnumerable<CustomAlertRequestEntry> RetrieveCustomAlertRequestAsync<TParam>(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, Func<string, TParam> parametersConverter, CancellationToken ct)
        where TParam : IAlertParameters
        => ForClientAsync(clientAppId, t => DataManager!.RetrieveCustomAlertRequestsAsync(clientAppId, datatypeId, itemId, t)
            .Select(r => new CustomAlertRequestEntry(r.RequestId, parametersConverter(r.ParametersString), r.Duration)), ct);

    public async Task CancelCustomAlertRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        await AlertManager.CancelCustomAlertRequestAsync(clientAppId, datatypeId, itemId, ct);
    }

    public async Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<IAlertDatatypeItem> observer, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        await AlertManager.SubscribeForDefaultAlertsAsync(clientAppId, datatypeId, itemId, observer, ct);
    }

    public async Task SubscribeForCustomAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, IObserver<IAlertDatatypeItem> observer, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        await AlertManager.SubscribeForCustomAlertsAsync(clientAppId, datatypeId, itemId, parameters, observer, ct);
    }

    public async Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        await AlertManager.UnsubscribeFromAlertsAsync(clientAppId, datatypeId, itemId, ct);
    }

    /// <summary>Runs the alerter of the datatype for the client's parameters (the default ones when none are given) and keeps what it raises.</summary>
    private async Task<IEnumerable<IAlertDatatypeItem>> RunAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters? parameters, CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        using var linkedTokenSource = LinkToken(ct);
        ct = linkedTokenSource.Token;

        var alerter = Plugins<IAlerter>().FirstOrDefault(a => a.GetDatatypeMetadata().Any(m => m.DatatypeId == datatypeId))
            ?? throw new KeyNotFoundException($"No alerter produces datatype {datatypeId}");
        var metadata = alerter.GetDatatypeMetadata().First(m => m.DatatypeId == datatypeId);
        parameters ??= metadata.DefaultAlertParameters;
        var dependencies = await GetDependenciesAsync(metadata, fromTime, toTime, ct);
        var results = alerter.RunAlert(datatypeId, itemId, new() { [clientAppId] = parameters }, dependencies, ct)[clientAppId].ToList();
        _log.Debug($"Alert {datatypeId} from {fromTime} to {toTime} for client {clientAppId}: {results.Count} item(s)");

        if (results.Count > 0)
        {
            await DataManager!.SaveAlertDatatypeAsync(datatypeId, results.Select(r => (new ItemAndAppIds<IAlertDatatypeItem>(r.Item2, [clientAppId]), r.Item1)), ct);
        }

        return results.Select(r => r.Item2).ToList();
    }

    /// <summary>
    /// The stored samples of each datatype an analysis or alert is computed from, as its rules pick them: Range the samples of
    /// the window, Newest each item's newest one up to the window's end, NewestAndNext each item's newest one before the window
    /// and those in it.
    /// </summary>
    private async Task<Dictionary<Type, IEnumerable<SampleData>>> GetDependenciesAsync(IDependencyRules metadata, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        var dependencies = new Dictionary<Type, IEnumerable<SampleData>>();
        foreach (var rule in metadata.DependencyRules.DistinctBy(r => r.DatatypeType))
        {
            var datatypeId = DependencyMetadata(rule.DatatypeType).DatatypeId;
            var from = rule.RetrievalOptions == RetrievalOptions.Range ? fromTime : DateTimeOffset.MinValue;
            IAsyncEnumerable<IDatatypeItem> stored = DatatypeMetadataVault.IsAnalysisDatatype(datatypeId)
                ? DataManager!.RetrieveSavedAnalysisDataAsync(datatypeId, ItemId.All, from, toTime, ct)
                : (_agent.PluginManager.FindPluginByType<InstrumentationDataManager>() ?? throw new InsufficientAnalyticsDependenciesException(nameof(InstrumentationDataManager)))
                    .RetrieveSavedCollectionDataAsync(datatypeId, ItemId.All, from, toTime, ct);
            var samples = (await stored.ToListAsync(ct)).OrderBy(s => s.Timestamp).ToList();
            dependencies[rule.DatatypeType] = (rule.RetrievalOptions switch
            {
                RetrievalOptions.Newest => Newest(samples),
                RetrievalOptions.NewestAndNext => Newest(samples.Where(s => s.Timestamp < fromTime)).Concat(samples.Where(s => s.Timestamp >= fromTime)),
                _ => samples
            }).Select(s => new SampleData(s, rule.RetrievalOptions)).ToList();
        }

        return dependencies;
    }

    /// <summary>The newest of each item's samples (the samples in time order).</summary>
    private static IEnumerable<IDatatypeItem> Newest(IEnumerable<IDatatypeItem> samples) => samples.GroupBy(s => s.ItemId).Select(g => g.Last());

    /// <summary>An analysis or alert has no commodity of its own: it belongs to those of the collected datatypes it is computed from.</summary>
    private static bool IsOfCommodity(IDependencyRules metadata, CommodityType commodityType)
        => metadata.DependencyRules.Any(r => DependencyMetadata(r.DatatypeType) is ICollectionDatatypeMetadata { } m && m.Commodity == commodityType);

    private static IDatatypeMetadata DependencyMetadata(Type datatypeType) => ((IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(datatypeType)!).Metadata;

    private IEnumerable<T> Plugins<T>() => _agent.PluginManager.FindPluginsByType<T>() ?? [];

    private async Task WaitForClientAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        await ValidateClientRegisteredAsync(clientAppId, ct);
    }

    private async IAsyncEnumerable<T> ForClientAsync<T>(ClientAppId clientAppId, Func<CancellationToken, IAsyncEnumerable<T>> read, [EnumeratorCancellation] CancellationToken ct)
    {
        await WaitForClientAsync(clientAppId, ct);
        using var linkedTokenSource = LinkToken(ct);
        await foreach (var item in read(linkedTokenSource.Token))
        {
            yield return item;
        }
    }

    private async IAsyncEnumerable<T> AfterStartAsync<T>(Func<IEnumerable<T>> read, [EnumeratorCancellation] CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        foreach (var item in read())
        {
            yield return item;
        }
    }

    private void OnBaseInitialized(InitializationState state)
    {
        _baseInitialized = state == InitializationState.Initialized;
        if (_notificationSupport.InitializationConditionsMet())
        {
            _notificationSupport.SignalInitialization();
        }
    }

    /// <summary>An unregistered client's custom alert requests and alert subscriptions go with it.</summary>
    private async Task ForgetClientAsync(ClientAppId clientAppId)
    {
        try
        {
            var aggregator = new ExceptionAggregator();
            await aggregator.ExecuteAsync(() => AlertManager.CancelAllClientRequestsAsync(clientAppId, _tokenSource.Token));
            await aggregator.ExecuteAsync(() => AlertManager.UnsubscribeClientAsync(clientAppId, _tokenSource.Token));
            aggregator.ThrowIfExceptionsPresent("Failures occurred while performing unregistration steps");
        }
        catch (Exception e)
        {
            _log.Error(e, $"Failed to perform unregistration actions for {clientAppId}");
        }
    }
}

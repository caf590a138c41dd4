using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;

namespace Torritix.TechHub.Analytics;

/// <summary>
/// The analytics client request handler: a client app's analysis and alert calls, as the Analytics Client SDK (024)
/// and the Orchestrator's AnalyticsExecutor (038) make them. Days and weeks are passed as the local midnight they start at.
/// </summary>
public interface IClientRequestHandler : IAgentPlugin, IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
{
    IAsyncEnumerable<IDatatypeMetadata> GetCapabilitiesAsync(ClientAppId clientAppId, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAllAnalysisMetadataAsync(CancellationToken ct);

    IAsyncEnumerable<IAlertDatatypeMetadata> GetAllAlertMetadataAsync(CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);

    IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);

    Task<IAnalysisDatatypeMetadata> GetAnalysisDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct);

    Task<IAlertDatatypeMetadata> GetAlertDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RunCustomAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RunDailyAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RunWeeklyAnalysisAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset firstDayOfWeek, CancellationToken ct);

    Task<IEnumerable<IAlertDatatypeItem>> RunDefaultAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    Task<IEnumerable<IAlertDatatypeItem>> RunCustomAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters parameters, CancellationToken ct);

    Task<IEnumerable<IAlertDatatypeItem>> RunDefaultDailyAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct);

    Task<IEnumerable<IAlertDatatypeItem>> RunCustomDailyAlertAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, IAlertParameters parameters, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveClientAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveDailyClientAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<IAnalysisDatatypeItem> RetrieveDailyAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct);

    /// <summary>Alert items with the parameters (JSON) they were raised with.</summary>
    IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveClientAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveDailyClientAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct);

    IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    IAsyncEnumerable<(IAlertDatatypeItem, string)> RetrieveDailyAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct);

    Task<CustomAlertRequestId> RegisterCustomAlertRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, TimeSpan duration, CancellationToken ct);

    /// <summary>The client's stored custom alert requests; their parameters are read back with the caller's converter.</summary>
    IAsyncEnumerable<CustomAlertRequestEntry> RetrieveCustomAlertRequestAsync<TParam>(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, Func<string, TParam> parametersConverter, CancellationToken ct)
        where TParam : IAlertParameters;

    Task CancelCustomAlertRequestAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<IAlertDatatypeItem> observer, CancellationToken ct);

    Task SubscribeForCustomAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, IObserver<IAlertDatatypeItem> observer, CancellationToken ct);

    Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);
}

#pragma warning disable RS1035
using DCF.Annotations;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Constants;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Models.Operation;
using Torritix.TechHub.Models.Sdk.Analytics;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Warning: This type is deprecated. Please use the IAnalyticsClientSdk interface.
/// Provides methods for operating the client SDK for TechHub Analytics
/// </summary>
public sealed partial class AnalyticsClientSdk
    : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    #region --- Datatype Enumeration ---

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>
        RetrieveClientAnalysisDataAsync<T>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new() =>
        RetrievalHelperAsync(ct => RequestHandler
            .RetrieveClientAnalysisDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct),
            (item, _) => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>
        RetrieveDailyClientAnalysisDataAsync<T>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset analysisDate,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new() =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyClientAnalysisDataAsync(ClientAppId, id, itemId, analysisDate, ct),
            (item, _) => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>
        RetrieveAnalysisDataAsync<T>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new() =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveAnalysisDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct),
            (item, _) => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>
        RetrieveDailyAnalysisDataAsync<T>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset analysisDate,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new() =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyAnalysisDataAsync(ClientAppId, id, itemId, analysisDate, ct),
            (item, _) => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveClientAnalysisDataAsync(
        DatatypeId id,
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        Type datatypeType,
        CancellationToken ct = default) =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveClientAnalysisDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyClientAnalysisDataAsync(
        DatatypeId id,
        ItemId itemId,
        DateTimeOffset analysisDate,
        Type datatypeType,
        CancellationToken ct = default) =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyClientAnalysisDataAsync(ClientAppId, id, itemId, analysisDate, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveAnalysisDataAsync(
        DatatypeId id,
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        Type datatypeType,
        CancellationToken ct = default) =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveAnalysisDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType),
            ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyAnalysisDataAsync(
        DatatypeId id,
        ItemId itemId,
        DateTimeOffset analysisDate,
        Type datatypeType,
        CancellationToken ct = default) =>
        RetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyAnalysisDataAsync(ClientAppId, id, itemId, analysisDate, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType),
            ct);

    #endregion Datatype Enumeration
    #region --- Alerts Enumeration ---

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        RetrieveClientAlertDataAsync<T, TParam>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters =>
        AlertRetrievalHelperAsync(ct => RequestHandler
                .RetrieveClientAlertDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct).Select(y
                    => (y.Item1, ConvertStringToParams<TParam>(y.Item2))),
            (data, param) => new StampedAlertDatatypeItem<T, TParam>(data, param), ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        RetrieveDailyClientAlertDataAsync<T, TParam>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset alertDate,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters =>
        AlertRetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyClientAlertDataAsync(ClientAppId, id, itemId, alertDate, ct).Select(y
                    => (y.Item1, ConvertStringToParams<TParam>(y.Item2))),
            (data, param) => new StampedAlertDatatypeItem<T, TParam>(data, param), ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        RetrieveAlertDataAsync<T, TParam>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters =>
        AlertRetrievalHelperAsync(ct => RequestHandler
                .RetrieveAlertDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct).Select(y
                    => (y.Item1, ConvertStringToParams<TParam>(y.Item2))),
            (data, param) => new StampedAlertDatatypeItem<T, TParam>(data, param), ct);

    /// <inheritdoc />
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        RetrieveDailyAlertDataAsync<T, TParam>(
            DatatypeId id,
            ItemId itemId,
            DateTimeOffset alertDate,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters =>
        AlertRetrievalHelperAsync(ct => RequestHandler
                .RetrieveDailyAlertDataAsync(ClientAppId, id, itemId, alertDate, ct).Select(y
                    => (y.Item1, ConvertStringToParams<TParam>(y.Item2))),
            (data, param) => new StampedAlertDatatypeItem<T, TParam>(data, param), ct);

    #endregion Alerts Enumeration
}

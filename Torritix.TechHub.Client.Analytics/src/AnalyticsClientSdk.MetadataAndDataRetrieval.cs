/*
 * Exposes the analytics client's metadata lookups and historical analysis and alert reads, each
 * forwarded to RequestHandler. Single lookups and data reads resolve a datatype id from either a
 * generic parameter T or a runtime Type through GetIdAndParser. They await EnsureReadinessAsync
 * before sending the request. Data reads are lazy async streams built by two private helpers:
 * analysis records are wrapped one to one into stamped items, while alert records arrive as
 * item/parameter pairs whose parameters are converted before stamping. Private unsubscribe and
 * deferred-cancel helpers, plus two observers that stamp pushed alert items for a caller's
 * callback, cover the live alert side.
 */
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Provides methods that manage system alert/analysis datatypes
/// </summary>
#pragma warning disable S1694 // An abstract class should have both abstract and concrete methods
#pragma warning disable S1200 // Classes should not be coupled to too many other classes
#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning restore CS0618 // Type or member is obsolete
{
    // enumerate all known alert metadata datatypes
    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAllAlertMetadataAsync(CancellationToken ct)
        => RetrieveMetadataAsync(RequestHandler.GetAllAlertMetadataAsync, ct);

    // get metadata for a known analysis datatype
    public async Task<IAnalysisDatatypeMetadata> GetAnalysisMetadataAsync<T>(CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new()
    {
        // The readiness step runs before the id lookup and the request, so nothing reaches the
        // request handler until it completes.
        await EnsureReadinessAsync(ct);

        // A metadata lookup needs only the id half of the tuple, so the parser is discarded.
        var (id, _) = GetIdAndParser<T>();
        return await RequestHandler.GetAnalysisDatatypeMetadataAsync(id, ct);
    }

    // get metadata for a known alert datatype
    public async Task<IAlertDatatypeMetadata> GetAlertMetadataAsync<T>(CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
    {
        // Same order as the analysis lookup: readiness first, then id resolution, then the alert
        // metadata request.
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser<T>();
        return await RequestHandler.GetAlertDatatypeMetadataAsync(id, ct);
    }

    // get metadata for a known analysis datatype
    public async Task<IAnalysisDatatypeMetadata> GetAnalysisMetadataAsync(Type datatypeType, CancellationToken ct)
    {
        // The Type overload has no compile-time constraint on datatypeType, so whether the type
        // maps to a datatype id is only settled at run time by GetIdAndParser.
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser(datatypeType);
        return await RequestHandler.GetAnalysisDatatypeMetadataAsync(id, ct);
    }

    // get metadata for a known alert datatype
    public async Task<IAlertDatatypeMetadata> GetAlertMetadataAsync(Type datatypeType, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser(datatypeType);
        return await RequestHandler.GetAlertDatatypeMetadataAsync(id, ct);
    }

    /// <summary>
    /// CommodityType.Unspecified acts as a wildcard. It selects the unfiltered
    /// GetAllAnalysisMetadataAsync, while any other value is captured in a lambda that queries by
    /// that commodity. For example, passing Unspecified hands RetrieveMetadataAsync exactly the
    /// same function as asking for all analysis metadata.
    /// </summary>
    public IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisMetadataByCommodityAsync(CommodityType commodityType,
        CancellationToken ct)
        => RetrieveMetadataAsync(
            commodityType == CommodityType.Unspecified
                ? RequestHandler.GetAllAnalysisMetadataAsync
                : ct => RequestHandler.GetAnalysisMetadataByCommodityAsync(commodityType, ct), ct);

    /// <summary>
    /// Same Unspecified-as-wildcard choice as the analysis variant, here between
    /// GetAllAlertMetadataAsync and the per-commodity alert query.
    /// </summary>
    public IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertMetadataByCommodityAsync(CommodityType commodityType,
        CancellationToken ct)
        => RetrieveMetadataAsync(
            commodityType == CommodityType.Unspecified
                ? RequestHandler.GetAllAlertMetadataAsync
                : ct => RequestHandler.GetAlertMetadataByCommodityAsync(commodityType, ct), ct);

    /// <summary>
    /// The lambda runs only when the stream is enumerated. GetIdAndParser&lt;T&gt;() and the
    /// request therefore both happen after the readiness check inside the helper, and each raw item
    /// is then wrapped as a StampedAnalysisDatatypeItem&lt;T&gt;.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveClientAnalysisDataAsync<T>(ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveClientAnalysisDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, fromTime, toTime, ct),
            item => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <summary>
    /// Daily variant: a single analysisDate replaces the fromTime/toTime range, and the id lookup,
    /// readiness and wrapping follow the same path.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveDailyClientAnalysisDataAsync<T>(ItemId itemId,
        DateTimeOffset analysisDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyClientAnalysisDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, analysisDate, ct),
            item => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <summary>
    /// This overload asks for the records of all apps, not only this one's.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveAnalysisDataAsync<T>(ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
        => AnalysisRetrievalHelperAsync(ct => RequestHandler.RetrieveAnalysisDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, fromTime, toTime, ct),
            item => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <summary>
    /// Daily counterpart of the generic RetrieveAnalysisDataAsync, with the same ClientAppId
    /// argument, id resolution and wrapping.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveDailyAnalysisDataAsync<T>(ItemId itemId,
        DateTimeOffset analysisDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyAnalysisDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, analysisDate, ct),
            item => new StampedAnalysisDatatypeItem<T>(item),
            ct);

    /// <summary>
    /// Records are limited to those stored under this app's ClientAppId. RetrieveAnalysisDataAsync
    /// with the same arguments reads every app's records.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveClientAnalysisDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveClientAnalysisDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, fromTime, toTime,
                ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType), ct);

    /// <summary>
    /// Non-generic daily read. Each item is stamped with datatypeType, so consumers can interpret
    /// the payload without a compile-time type argument.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyClientAnalysisDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct)
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyClientAnalysisDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, analysisDate,
                ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType), ct);

    /// <summary>
    /// Runtime-type range read; the id is resolved inside the lambda, so it is computed at
    /// enumeration time, not when this method returns.
    /// </summary>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveAnalysisDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveAnalysisDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, fromTime, toTime, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType), ct);

    public IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyAnalysisDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct)
        => AnalysisRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyAnalysisDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, analysisDate, ct),
            item => new StampedAnalysisDatatypeItem(item, datatypeType), ct);

    /// <summary>
    /// Alert reads stream (item, parameters) pairs. The converter turns each pair's second element
    /// into TParam through ConvertStringToParams&lt;TParam&gt; once per item, while the stream is
    /// being enumerated.
    /// </summary>
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveClientAlertDataAsync<T, TParam>(
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveClientAlertDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, fromTime, toTime, ct),
            (item, p) => new StampedAlertDatatypeItem<T, TParam>(item, ConvertStringToParams<TParam>(p)), ct);

    /// <summary>
    /// Daily alert variant keyed by alertDate; conversion and stamping match the range read.
    /// </summary>
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveDailyClientAlertDataAsync<T, TParam>(
        ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyClientAlertDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, alertDate, ct),
            (item, p) => new StampedAlertDatatypeItem<T, TParam>(item, ConvertStringToParams<TParam>(p)), ct);

    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveAlertDataAsync<T, TParam>(
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
        => AlertRetrievalHelperAsync(ct => RequestHandler.RetrieveAlertDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, fromTime, toTime, ct),
            (item, p) => new StampedAlertDatatypeItem<T, TParam>(item, ConvertStringToParams<TParam>(p)), ct);

    /// <summary>
    /// Daily counterpart of RetrieveAlertDataAsync&lt;T, TParam&gt;, passing alertDate instead of a
    /// time range.
    /// </summary>
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveDailyAlertDataAsync<T, TParam>(
        ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyAlertDataAsync(ClientAppId, GetIdAndParser<T>().Id, itemId, alertDate, ct),
            (item, p) => new StampedAlertDatatypeItem<T, TParam>(item, ConvertStringToParams<TParam>(p)), ct);

    /// <summary>
    /// With no TParam to name, AlertParametersType(datatypeType) picks the parameters type to
    /// convert into. That type is recomputed inside the converter for every item of the stream.
    /// </summary>
    public IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveClientAlertDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveClientAlertDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, fromTime, toTime, ct),
            (item, p) => new StampedAlertDatatypeItem(item, ConvertStringToParams(AlertParametersType(datatypeType), p), datatypeType), ct);

    public IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveDailyClientAlertDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyClientAlertDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, alertDate, ct),
            (item, p) => new StampedAlertDatatypeItem(item, ConvertStringToParams(AlertParametersType(datatypeType), p), datatypeType), ct);

    /// <summary>
    /// Same per-item parameter-type lookup as the client range read, sent through
    /// RetrieveAlertDataAsync instead.
    /// </summary>
    public IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveAlertDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveAlertDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, fromTime, toTime, ct),
            (item, p) => new StampedAlertDatatypeItem(item, ConvertStringToParams(AlertParametersType(datatypeType), p), datatypeType), ct);

    public IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveDailyAlertDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset alertDate, CancellationToken ct)
        => AlertRetrievalHelperAsync(
            ct => RequestHandler.RetrieveDailyAlertDataAsync(ClientAppId, GetIdAndParser(datatypeType).Id, itemId, alertDate, ct),
            (item, p) => new StampedAlertDatatypeItem(item, ConvertStringToParams(AlertParametersType(datatypeType), p), datatypeType), ct);

    /// <summary>
    /// Shared body of every analysis read. As an async iterator it does nothing until enumeration
    /// starts; it then awaits readiness, invokes retrieve with the same token and converts items
    /// one at a time as they arrive, so no full result is buffered. [EnumeratorCancellation]
    /// combines a token supplied through WithCancellation with ct, so either one can stop the
    /// stream.
    /// </summary>
    private async IAsyncEnumerable<TStamped> AnalysisRetrievalHelperAsync<TDatatype, TStamped>(
        Func<CancellationToken, IAsyncEnumerable<TDatatype>> retrieve,
        Func<TDatatype, TStamped> converter,
        [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        // retrieve is called only after readiness has been awaited, which is what delays the id
        // lookups captured in the callers' lambdas.
        await foreach (var item in retrieve(ct))
        {
            yield return converter(item);
        }
    }

    /// <summary>
    /// Alert counterpart of the analysis helper: the source yields tuples, and the converter
    /// receives both parts so callers can turn the raw parameters into a typed form.
    /// </summary>
    private async IAsyncEnumerable<TStamped> AlertRetrievalHelperAsync<TDatatype, TParam, TStamped>(
        Func<CancellationToken, IAsyncEnumerable<(TDatatype, TParam)>> retrieve,
        Func<TDatatype, TParam, TStamped> converter,
        [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        // Each tuple is deconstructed as it arrives; an empty source yields an empty stream once
        // the readiness check has passed.
        await foreach (var (item, param) in retrieve(ct))
        {
            yield return converter(item, param);
        }
    }

    /// <summary>
    /// Generic unsubscribe: after readiness it resolves the id from T, traces it, and sends an
    /// unsubscribe for this app, datatype and item. The constraint names the concrete
    /// AlertDatatypeMetadata class rather than the interface used by the read methods.
    /// </summary>
    private async Task UnsubscribeFromAlertsAsync<T>(ItemId itemId, CancellationToken ct)
        where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
    {
        await EnsureReadinessAsync(ct);

        //Create the type safe DatatypeId
        var (id, _) = GetIdAndParser<T>();
        Log.Trace($@"{nameof(UnsubscribeFromAlertsAsync)}: unsubscribing from alert {id}.");

        await RequestHandler.UnsubscribeFromAlertsAsync(ClientAppId, id, itemId, ct);
    }
    
    /// <summary>
    /// Runtime-type variant of the unsubscribe, with the same order of readiness, id lookup, trace
    /// and request.
    /// </summary>
    private async Task UnsubscribeFromAlertsAsync(Type type, ItemId itemId, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);

        //Create the type safe DatatypeId
        var (id, _) = GetIdAndParser(type);
        Log.Trace(id, $@"{nameof(UnsubscribeFromAlertsAsync)}: unsubscribing from alert {id}.");

        await RequestHandler.UnsubscribeFromAlertsAsync(ClientAppId, id, itemId, ct);
    }

    /// <summary>
    /// Builds a deferred cancel: no request is sent when the delegate is created, only each time it
    /// is invoked. Each invocation reads ClientAppId at that moment, sends a new
    /// CancelCustomAlertRequestAsync, and is governed by the ct captured here even if invoked much
    /// later.
    /// </summary>
    private CancelCustomAlertRequest CreateCancelRequestDelegate(DatatypeId datatypeId, ItemId itemId, CancellationToken ct) =>
        async () => await RequestHandler.CancelCustomAlertRequestAsync(ClientAppId, datatypeId, itemId, ct);


    // Provides an IObserver that when invoked calls the provided callback
    private class ActionObserver<T, TParam> : IObserver<IAlertDatatypeItem>
        where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
        where TParam : IAlertParameters
    {
        private readonly IDtpLog _log;
        /// <summary>
        /// The parameters are fixed at construction, so every item this observer receives is
        /// stamped with the same TParam value.
        /// </summary>
        private readonly TParam _parameters;
        private readonly Action<StampedAlertDatatypeItem<T, TParam>> _callback;

        public ActionObserver(Action<StampedAlertDatatypeItem<T, TParam>> callback, TParam p, IDtpLog log)
        {
            _callback = callback;
            _log = log;
            _parameters = p;
        }

        /// <summary>
        /// Only OnNext is handled; a source that signals completion through this observer gets a
        /// NotSupportedException thrown back at it.
        /// </summary>
        public void OnCompleted()
            => throw new NotSupportedException();

        /// <summary>
        /// Errors from the source are likewise refused with NotSupportedException rather than
        /// passed to the callback.
        /// </summary>
        public void OnError(Exception error)
            => throw new NotSupportedException();

        public void OnNext(IAlertDatatypeItem value)
        {
            // Exceptions from the caller's callback are caught and logged as warnings, so they do
            // not propagate into the source that called OnNext. The item is not retried.
            try
            {
                _callback(new StampedAlertDatatypeItem<T, TParam>(value, _parameters));
            }
            catch (Exception ex)
            {
                _log.Warning($"An exception was thrown by a client callback: {ex}");
            }
        }
    }

    // Provides an IObserver that when invoked calls the provided callback
    private class ActionObserver : IObserver<IAlertDatatypeItem>
    {
        /// <summary>
        /// The non-generic observer stores the alert Type, so each stamped item records which
        /// datatype it holds alongside the shared parameters.
        /// </summary>
        private readonly Type _alertType;
        private readonly Action<StampedAlertDatatypeItem> _callback;
        private readonly IDtpLog _log;
        private readonly IAlertParameters _parameters;

        public ActionObserver(Type type, Action<StampedAlertDatatypeItem> callback, 
            IAlertParameters p, IDtpLog log)
        {
            _alertType = type;
            _callback = callback;
            _log = log;
            _parameters = p;
        }

        /// <summary>
        /// As in the generic observer, completion and error signals are refused with
        /// NotSupportedException.
        /// </summary>
        public void OnCompleted()
            => throw new NotSupportedException();

        public void OnError(Exception error)
            => throw new NotSupportedException();

        public void OnNext(IAlertDatatypeItem value)
        {
            // Same containment as the generic observer: a throwing callback is logged through _log
            // and OnNext returns normally, so later items are still delivered.
            try
            {
                _callback(new StampedAlertDatatypeItem(value, _parameters, _alertType));
            }
            catch (Exception ex)
            {
                _log.Warning($"An exception was thrown by a client callback: {ex}");
            }
        }
    }
}

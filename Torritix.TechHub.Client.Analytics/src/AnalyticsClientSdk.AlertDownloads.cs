/*
 * Forwards alert download calls to RequestHandler, and every request carries this client's
 * ClientAppId. Each overload without an ItemId builds a new ItemId and hands off to the overload
 * that takes one, so only the full overloads reach the handler. Single-result methods await one
 * handler call that returns a string or a pair of strings. Streaming methods pass a handler
 * sequence through AlertRetrievalHelperAsync, which turns each item's parameter string into a
 * parameter object and wraps each item in a StampedAlertDatatypeItem.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Client.Analytics.Interfaces.ResultTypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Results;
using Torritix.TechHub.Common.Threading;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Metadata.Implementations.ParameterSets;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.DataFacades;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System.Runtime.CompilerServices;

namespace Torritix.TechHub.Client.Analytics
{
    /// <summary>
    /// Plugin of the SDK client that contains sdk dependent logic
    /// </summary>
    [DependencyKnownTypes(typeof(IClientRequestHandler))]
    [DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK", "DTP Analytics Software Development Kit")]
    [DtpPublisher]
    [PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
    [System.Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class")]
    public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
    {
        #region ClientData Downloads

        /// <inheritdoc/>
        public async Task<string?> GetLatestAlertAsync(DatatypeId id, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Uses a newly constructed ItemId, so this matches the item-specific overload below
            // called with that value.
            return await GetLatestAlertAsync(id, new ItemId(), searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<string?> GetLatestAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Returns whatever the handler returns, including null, with no change; the result
            // type allows null.
            return await RequestHandler.RetrieveLatestAlertAsync(ClientAppId, id, itemId, searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<(string?, string?)> GetLatestAlertAndParametersAsync(DatatypeId id, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Same hand-off as above, with a new ItemId.
            return await GetLatestAlertAndParametersAsync(id, new ItemId(), searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<(string?, string?)> GetLatestAlertAndParametersAsync(DatatypeId id, ItemId itemId, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // The handler returns an alert and its parameters as an untransformed pair of nullable
            // strings; unlike the streaming methods, no parameter conversion happens here.
            return await RequestHandler.RetrieveLatestAlertAndParametersAsync(ClientAppId, id, itemId, searchDate, ct);
        }

        /// <inheritdoc/>
        public Task<string?> GetLatestDailyAlertAsync(DatatypeId id, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Returns the forwarded task directly instead of awaiting it; the caller awaits the
            // same task the item-specific overload produced.
            return GetLatestDailyAlertAsync(id, new ItemId(), searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<string?> GetLatestDailyAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Daily variant of the latest-alert lookup; searchDate is passed through unchanged and
            // may be null.
            return await RequestHandler.RetrieveLatestDailyAlertAsync(ClientAppId, id, itemId, searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<(string?, string?)> GetLatestDailyAlertAndParametersAsync(DatatypeId id, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Hands off with a new ItemId, like the other short overloads.
            return await GetLatestDailyAlertAndParametersAsync(id, new ItemId(), searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<(string?, string?)> GetLatestDailyAlertAndParametersAsync(DatatypeId id, ItemId itemId, DateTimeOffset? searchDate, CancellationToken ct = default)
        {
            // Returns the handler's pair of nullable strings unchanged.
            return await RequestHandler.RetrieveLatestDailyAlertAndParametersAsync(ClientAppId, id, itemId, searchDate, ct);
        }

        /// <inheritdoc/>
        public async Task<string> GetClientAlertAsync(DatatypeId id, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Hands off with a new ItemId; fromTime and toTime are passed through without any
            // check on their order.
            return await GetClientAlertAsync(id, new ItemId(), fromTime, toTime, ct);
        }

        /// <inheritdoc />
        public async Task<string> GetClientAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Non-nullable string result, unlike the latest-alert methods; the time range goes
            // straight to the handler.
            return await RequestHandler.RetrieveClientAlertAsync(ClientAppId, id, itemId, fromTime, toTime, ct);
        }

        /// <inheritdoc/>
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetClientAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Lazy like the overload it calls, so nothing is requested until the returned sequence
            // is enumerated.
            return GetClientAlertsAsync(paramsType, datatypeType, id, new ItemId(), fromTime, toTime, ct);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetClientAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // For each pair from the handler, the first part is kept as the data and the second, a
            // string, goes through ConvertStringToParams with paramsType. The converter then wraps
            // data, parameters and datatypeType in a StampedAlertDatatypeItem. The lambda's ct is
            // the token the helper supplies at enumeration time, not necessarily the one passed
            // here.
            return AlertRetrievalHelperAsync(
                ct => from y in RequestHandler.RetrieveClientAlertDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct)
                      select (y.Item1, ConvertStringToParams(paramsType, y.Item2)),
                (data, param) => new StampedAlertDatatypeItem(data, param, datatypeType),
                ct
            );
        }

        /// <inheritdoc/>
        public async Task<string> GetClientDailyAlertAsync(DatatypeId id, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Hands off with a new ItemId for a single alertDate.
            return await GetClientDailyAlertAsync(id, new ItemId(), alertDate, ct);
        }

        /// <inheritdoc />
        public async Task<string> GetClientDailyAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // One handler request per call, keyed by a single date instead of a range.
            return await RequestHandler.RetrieveClientDailyAlertAsync(ClientAppId, id, itemId, alertDate, ct);
        }

        /// <inheritdoc/>
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetClientDailyAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Lazy hand-off; no request is made until the caller starts iterating.
            return GetClientDailyAlertsAsync(paramsType, datatypeType, id, new ItemId(), alertDate, ct);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetClientDailyAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Same per-item conversion as GetClientAlertsAsync, over the handler's daily client
            // alert data for one date.
            return AlertRetrievalHelperAsync(
                ct => from y in RequestHandler.RetrieveDailyClientAlertDataAsync(ClientAppId, id, itemId, alertDate, ct)
                      select (y.Item1, ConvertStringToParams(paramsType, y.Item2)),
                (data, param) => new StampedAlertDatatypeItem(data, param, datatypeType),
                ct
            );
        }

        /// <inheritdoc/>
        public async Task<string> GetAlertAsync(DatatypeId id, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Hands off with a new ItemId; the range is not validated here.
            return await GetAlertAsync(id, new ItemId(), fromTime, toTime, ct);
        }

        /// <inheritdoc />
        public async Task<string> GetAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Uses RetrieveAlertAsync rather than the client-specific RetrieveClientAlertAsync;
            // ClientAppId is still sent.
            return await RequestHandler.RetrieveAlertAsync(ClientAppId, id, itemId, fromTime, toTime, ct);
        }

        /// <inheritdoc/>
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Lazy hand-off with a new ItemId.
            return GetAlertsAsync(paramsType, datatypeType, id, new ItemId(), fromTime, toTime, ct);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct = default)
        {
            // Streams RetrieveAlertDataAsync results through the shared helper, converting each
            // item's parameter string with paramsType.
            return AlertRetrievalHelperAsync(
                ct => from y in RequestHandler.RetrieveAlertDataAsync(ClientAppId, id, itemId, fromTime, toTime, ct)
                      select (y.Item1, ConvertStringToParams(paramsType, y.Item2)),
                (data, param) => new StampedAlertDatatypeItem(data, param, datatypeType),
                ct
            );
        }

        /// <inheritdoc/>
        public async Task<string> GetDailyAlertAsync(DatatypeId id, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Hands off with a new ItemId for the given date.
            return await GetDailyAlertAsync(id, new ItemId(), alertDate, ct);
        }

        /// <inheritdoc />
        public async Task<string> GetDailyAlertAsync(DatatypeId id, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Single awaited request for one date's alert text.
            return await RequestHandler.RetrieveDailyAlertAsync(ClientAppId, id, itemId, alertDate, ct);
        }

        /// <inheritdoc/>
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetDailyAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Lazy hand-off; iterating twice sends two separate handler requests.
            return GetDailyAlertsAsync(paramsType, datatypeType, id, new ItemId(), alertDate, ct);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<StampedAlertDatatypeItem> GetDailyAlertsAsync(Type paramsType, Type datatypeType, DatatypeId id, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            // Daily counterpart of GetAlertsAsync, with the same per-item conversion.
            return AlertRetrievalHelperAsync(
                ct => from y in RequestHandler.RetrieveDailyAlertDataAsync(ClientAppId, id, itemId, alertDate, ct)
                      select (y.Item1, ConvertStringToParams(paramsType, y.Item2)),
                (data, param) => new StampedAlertDatatypeItem(data, param, datatypeType),
                ct
            );
        }

        #endregion

        /// <summary>
        /// Because this is an async iterator, none of its body runs, retrieve included, until the
        /// caller's first MoveNextAsync. Errors from the request therefore appear during
        /// enumeration, not when the public method returns. Each new enumeration calls retrieve
        /// again.
        /// </summary>
        private async IAsyncEnumerable<TStamped> AlertRetrievalHelperAsync<TDatatype, TParam, TStamped>(
            Func<CancellationToken, IAsyncEnumerable<(TDatatype datatype, TParam param)>> retrieve,
            Func<TDatatype, TParam, TStamped> converter,
            [EnumeratorCancellation] CancellationToken ct)
        {
            // EnumeratorCancellation means a token given through WithCancellation is combined with
            // ct, and the combined token reaches retrieve. Items arrive one at a time with no
            // buffering here.
            await foreach (var (datatype, param) in retrieve(ct))
            {
                // converter runs once per item, in arrival order. An exception from it, or from
                // ConvertStringToParams inside retrieve, ends the enumeration at that item.
                yield return converter(datatype, param);
            }
        }
    }
}

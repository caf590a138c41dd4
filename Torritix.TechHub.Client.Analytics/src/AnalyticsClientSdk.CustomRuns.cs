/*
 * Runs custom analyses and alerts for one item over a time range and streams the results back
 * wrapped in stamped items. Each method first awaits readiness, then resolves a datatype id,
 * either from T or from a runtime Type. It then passes the client app id, that datatype id, the
 * item and the time range to the request handler. Analysis results are consumed as an async
 * stream, while alert results are awaited as a whole and then enumerated.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{

    #region Async Operations Retrieving All

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunCustomAnalysisAsync<T>(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken ct
    ) where T : class, IMetadataProvider<AnalysisDatatypeMetadata>, IMessage<T>, new()
    {
        // Awaited first, so the request below is only issued after this completes.
        await EnsureReadinessAsync(ct);
        // Only the datatype id is needed here, so the parser half of the tuple is discarded.
        var (id, _) = GetIdAndParser<T>();
        Log.Trace($"{nameof(RunCustomAnalysisAsync)}: running analysis {id}.");
        var items = RequestHandler.RunCustomAnalysisAsync(ClientAppId, id, itemId, fromTime, toTime, ct);
        // The await using disposes the async enumerator even when the consumer stops early or
        // cancellation throws.
        await using var enumerator = items.GetAsyncEnumerator();
        while (await enumerator.MoveNextAsync())
        {
            var item = enumerator.Current;
            // Cancellation is checked after each item arrives, so an item that has already been
            // received is dropped rather than yielded.
            ct.ThrowIfCancellationRequested();

            yield return new StampedAnalysisDatatypeItem<T>(item);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunCustomAlertAsync<T, TParam>(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        TParam parameter,
        [EnumeratorCancellation] CancellationToken ct
    ) where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new() where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        // The full alert result is awaited before the first yield, and each item is then wrapped
        // together with the same parameter.
        using var itemEnumerator = (await RequestHandler.RunCustomAlertAsync(ClientAppId, id, itemId, fromTime, toTime, parameter, ct)).GetEnumerator();
        while (itemEnumerator.MoveNext())
        {
            var item = itemEnumerator.Current;
            ct.ThrowIfCancellationRequested();
            yield return new StampedAlertDatatypeItem<T, TParam>(item, parameter);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAlertDatatypeItem> RunCustomAlertAsync(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        IAlertParameters parameter,
        Type type,
        [EnumeratorCancellation] CancellationToken ct
    ) 
    {
        await EnsureReadinessAsync(ct);
        // Unlike the generic overload, the id is resolved from the runtime Type.
        var (id, _) = GetIdAndParser(type);
        using var itemEnumerator = (await RequestHandler.RunCustomAlertAsync(ClientAppId, id, itemId, fromTime, toTime, parameter, ct)).GetEnumerator();
        while (itemEnumerator.MoveNext())
        {
            var item = itemEnumerator.Current;
            ct.ThrowIfCancellationRequested();
            // The Type travels with each item in place of a generic argument.
            yield return new StampedAlertDatatypeItem(item, parameter, type);
        }
    }

    #endregion
}

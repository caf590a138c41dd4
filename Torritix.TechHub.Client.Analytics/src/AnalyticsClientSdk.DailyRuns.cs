using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// DTP Analytics AgentPlugin instance
/// </summary>
public sealed partial class AnalyticsClientSdk
    : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <summary>
    /// Gets a stream of daily alerts (open, close, reevaluate) for the specified parameter
    /// set.
    ///
    /// The sequence is not ordered.
    ///
    /// The sequence is also NOT UNIQUE, so duplicates are possible.
    /// </summary>
    /// <param name="type">
    /// The .NET type for the results to decode from metadata.
    /// </param>
    /// <param name="itemId">
    /// The item ID to retrieve, e.g. service tag, combination of service
    /// tag and BIOS version, etc., based on the registered Client ID.
    /// </param>
    /// <param name="alertDate">
    /// The start of the 24 hour period to retrieve the alerts for. The time will be AT LEAST
    /// midnight local time on that day, but could be later (e.g. if local round-tripping for
    /// daily UTC does not yield local midnight).
    /// </param>
    /// <param name="parameter">
    /// Parameters indicating alert configuration to use.
    /// </param>
    /// <param name="cancellationToken">
    /// The <see cref="CancellationToken"/> to observe for cancellation.
    /// </param>
    /// <returns>
    /// The asynchronous alert sets.
    /// </returns>
    public async IAsyncEnumerable<StampedAlertDatatypeItem>
        GetDailyAlertsListAsync(Type type,
            ItemId itemId,
            DateOnly alertDate,
            IAlertParameters parameter,
            [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // ensure metadata sync
        await EnsureReadinessAsync(cancellationToken);

        // get the DatatypeId for the requested type
        DatatypeId dataTypeId = GetIdAndParser(type).Item1;

        // run the analysis
        var results = await RequestHandler.RunCustomDailyAlertAsync(
                ClientAppId,
                dataTypeId,
                itemId,
                alertDate.ToLocalMidnight(new DateTimeOffset(alertDate.ToDateTime(TimeOnly.MinValue)).GetLocalUtcOffset()),
                parameter,
                cancellationToken);

        // The loop runs over results already gathered by the awaited call, so cancellation is only
        // observed between items, and no more than one item is stamped after the token fires.
        foreach (IAlertDatatypeItem alertItem in results)
        {
            // Checked before every yield so a consumer that cancels mid-stream stops receiving
            // items even though the collection itself ignores the token.
            cancellationToken.ThrowIfCancellationRequested();

            // Each alert is stamped with the same parameter set and requested type, so items
            // coming from different calls can still be told apart by their configuration.
            yield return new StampedAlertDatatypeItem(alertItem, parameter, type);
        }
    }

    /// <summary>
    /// Runs an analysis against a datatype for a given item for a particular day. A distinct set of
    /// key/value pairs is produced for each key ("analysis type") for every such analysis type computed
    /// during a given day for a given item that has had conformance events logged against it during
    /// that day (UTC time).
    ///
    /// You may call the method repeatedly as it is not an expensive call when nothing is returned (since it only
    /// reads from the local database, and caches the known analysis types).
    ///
    /// If you request an analysis date in the future, or a
    /// date where the TechHub Client clock has since been reset to prior to that requested date (e.g. by more than 24h)
    /// then you will never receive records for that period, because they have already been superseded or will never
    /// be.
    ///
    /// To ensure you don't miss the last hours of a day, you should wait at least until 4h (UTC) after midnight
    /// before requesting analytics (since the client will wait until then to compute if there
    /// are workloads that are not at a steady-state idle utilization, and so can avoid doing the work
    /// too frequently).
    ///
    /// The sequence is not ordered, and NOT UNIQUE, so duplicates are possible.
    /// </summary>
    /// <typeparam name="T">The type to produce as an analysis result.</typeparam>
    /// <param name="itemId">The item ID to retrieve.</param>
    /// <param name="analysisDate">
    /// The day to retrieve analysis for, in UTC.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token.
    /// </param>
    /// <returns>
    /// An asynchronous stream of non-null results, grouped by distinct analysis types.
    /// </returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>
        RunDailyAnalysisAsync<T>(
            ItemId itemId,
            DateOnly analysisDate,
            [EnumeratorCancellation]
            CancellationToken cancellationToken)
        where T : class, IMetadataProvider<AnalysisDatatypeMetadata>, IMessage<T>, new()
    {
        // ensure metadata sync
        await EnsureReadinessAsync(cancellationToken);

        // get the DatatypeId for the requested type
        DatatypeId dataTypeId = GetIdAndParser<T>().Item1;
        // The date is logged as requested, before the local-midnight conversion, so the trace
        // shows the caller's day rather than the computed start instant.
        Log.Trace($"{nameof(RunDailyAnalysisAsync)}: running analysis {dataTypeId} for date {analysisDate}.");

        // run the analysis consisting of events from (roughly) local midnight for the requested date
        var results = RequestHandler.RunDailyAnalysisAsync(
            ClientAppId,
            dataTypeId,
            itemId,
            analysisDate.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset()),
            cancellationToken);

        // return the results
        var enumerator = results.GetAsyncEnumerator();
        // The enumerator is driven by hand instead of with await foreach so that the try/finally
        // surrounds the yield; if the consumer stops early or throws, the finally still runs and
        // the underlying stream is disposed.
        try
        {
            // GetAsyncEnumerator is called without a token, so MoveNextAsync relies on the token
            // that was passed to the request handler, and on the explicit check below, to stop.
            while (await enumerator.MoveNextAsync())
            {
                // Current is read straight after a successful MoveNextAsync and before the
                // cancellation check, so an item that has already been fetched is discarded, not
                // yielded, once cancellation is requested.
                var item = enumerator.Current;

                // A cancelled token throws OperationCanceledException here; the finally block then
                // disposes the enumerator before the exception reaches the consumer.
                cancellationToken.ThrowIfCancellationRequested();

                // The generic stamp takes no type argument because T already fixes the decode type
                // at compile time.
                yield return new StampedAnalysisDatatypeItem<T>(item);
            }
        }
        finally
        {
            // ReSharper disable once UseAwaitUsing
            await enumerator.DisposeAsync();
        }
    }

    /// <summary>
    /// Runs an analysis against a datatype for a given item for a particular day. A distinct set of
    /// key/value pairs is produced for each key ("analysis type") for every such analysis type computed
    /// during a given day for a given item that has had conformance events logged against it during
    /// that day (UTC time).
    ///
    /// You may call the method repeatedly as it is not an expensive call when nothing is returned (since it only
    /// reads from the local database, and caches the known analysis types).
    ///
    /// If you request an analysis date in the future, or a
    /// date where the TechHub Client clock has since been reset to prior to that requested date (e.g. by more than 24h)
    /// then you will never receive records for that period, because they have already been superseded or will never
    /// be.
    ///
    /// To ensure you don't miss the last hours of a day, you should wait at least until 4h (UTC) after midnight
    /// before requesting analytics (since the client will wait until then to compute if there
    /// are workloads that are not at a steady-state idle utilization, and so can avoid doing the work
    /// too frequently).
    ///
    /// The sequence is not ordered, and NOT UNIQUE, so duplicates are possible.
    /// </summary>
    /// <param name="type">The .NET type for the results to decode from metadata.</param>
    /// <param name="itemId">The item ID to retrieve.</param>
    /// <param name="analysisDate">
    /// The day to retrieve analysis for, in UTC.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token.
    /// </param>
    /// <returns>
    /// An asynchronous stream of non-null results, grouped by distinct analysis types.
    /// </returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem>
        RunDailyAnalysisAsync(
            Type type,
            ItemId itemId,
            DateOnly analysisDate,
            [EnumeratorCancellation]
            CancellationToken cancellationToken)
    {
        // ensure metadata sync
        await EnsureReadinessAsync(cancellationToken);

        // get the DatatypeId for the requested type
        DatatypeId dataTypeId = GetIdAndParser(type).Item1;
        // The same trace text is used as in the generic overload, so log entries from both
        // overloads look alike and can only be told apart by the datatype id.
        Log.Trace($"{nameof(RunDailyAnalysisAsync)}: running analysis {dataTypeId} for date {analysisDate}.");

        // run the analysis consisting of events from (roughly) local midnight for the requested date
        var results = RequestHandler.RunDailyAnalysisAsync(
            ClientAppId,
            dataTypeId,
            itemId,
            analysisDate.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset()),
            cancellationToken);

        // return the results
        // ReSharper disable once UseAwaitUsing
        var enumerator = results.GetAsyncEnumerator();
        // Same pattern as the generic overload: the try/finally has to enclose the yield, so that
        // the enumerator is disposed when the consumer breaks out of the loop, disposes its own
        // enumerator, or cancels.
        try
        {
            // The loop ends normally when the handler's stream is exhausted; an empty stream
            // yields nothing and only the disposal runs.
            while (await enumerator.MoveNextAsync())
            {
                var item = enumerator.Current;

                // Checked after the fetch and before the yield, so no item is handed out once
                // cancellation is requested.
                cancellationToken.ThrowIfCancellationRequested();

                // The runtime type is passed with every item so the stamped record can decode the
                // payload without a generic parameter.
                yield return new StampedAnalysisDatatypeItem(item, type);
            }
        }
        finally
        {
            // Disposal is awaited in every case, including after an exception from MoveNextAsync,
            // so that resources held by the request handler's stream are released.
            await enumerator.DisposeAsync();
        }
    }
}

/*
 * The class's custom-run methods run custom analyses and daily alerts through the request handler
 * and hand each result back to the caller as a stamped, typed item. Each method awaits readiness,
 * resolves the datatype id from the requested type, calls the handler, then wraps items one by one
 * and checks the cancellation token before each yield. The analysis methods read an asynchronous
 * stream and dispose its enumerator in a finally block. The alert method awaits a whole collection
 * first and walks it synchronously.
 */
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Analytics;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Common.Utilities.Extensions;
using Torritix.GalveVex.Metadata.Interfaces;
using Torritix.GalveVex.Sdk.BaseClientSdk;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.GalveVex.Client.Analytics;

/// <summary>
/// GalveVex Software Development Kit (SDK) for analytics
/// </summary>
/// <remarks>
/// This class will be installed to the local plugs, and it will auto-resolve all dependencies at run-time (in process.)
/// </remarks>
#pragma warning disable CS0618 // This class itself and the plugin resolver are obsolete and will be replaced by IAnalyticsClientSdk
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>,IAnalyticsClientSdk
#pragma warning restore CS0618
{
    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunCustomAnalysisAsync<T>(ItemId itemId,
                                                                                            DateTimeOffset fromTime,
                                                                                            DateTimeOffset toTime,
                                                                                            [EnumeratorCancellation]
                                                                                            CancellationToken
                                                                                                cancellationToken)
        where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new()
    {
        // Being inside an async iterator, this and every later step run only once the caller
        // starts enumerating, and readiness is awaited before the handler is called.
        await EnsureReadinessAsync(cancellationToken);

        (DatatypeId id, _) = GetIdAndParser<T>();

        Log.Trace($"RunCustomAnalysisAsync: running analysis {id}.");

        // The token goes to the handler here, but the enumerator below is obtained without it, so
        // the loop also checks the token itself.
        IAsyncEnumerable<IAnalysisDatatypeItem> analysisItems = RequestHandler.RunCustomAnalysisAsync(ClientAppId,
            id,
            itemId,
            fromTime,
            toTime,
            cancellationToken);

        // No using() because until IAsyncDisposable
#pragma warning disable IDISP007
        IAsyncEnumerator<IAnalysisDatatypeItem> enumerator = analysisItems.GetAsyncEnumerator();
#pragma warning restore IDISP007
        try
        {
            while(await enumerator.MoveNextAsync())
            {
                IAnalysisDatatypeItem item = enumerator.Current;

                // This check comes after an item has arrived, so an item fetched after
                // cancellation is dropped instead of yielded, and the exception leaves through the
                // finally block.
                cancellationToken.ThrowIfCancellationRequested();

                yield return new StampedAnalysisDatatypeItem<T>(item);
            }
        }
        finally
        {
            // The finally block runs on normal completion, on an exception, and when the consumer
            // stops enumerating early and disposes this iterator, so the handler's stream is
            // always disposed.
            await enumerator.DisposeAsync();
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunCustomAnalysisAsync(Type type,
                                                                                      ItemId itemId,
                                                                                      DateTimeOffset fromTime,
                                                                                      DateTimeOffset toTime,
                                                                                      [EnumeratorCancellation]
                                                                                          CancellationToken
                                                                                              cancellationToken)
    {
        await EnsureReadinessAsync(cancellationToken);
        (DatatypeId id, _) = GetIdAndParser(type);

        // Unlike the generic overload, the id is resolved from a runtime Type, so no compile-time
        // message constraints are checked.
        Log.Trace($"{ nameof(RunCustomAnalysisAsync) }: running analysis {id}.");

        IAsyncEnumerable<IAnalysisDatatypeItem> analysisItems = RequestHandler.RunCustomAnalysisAsync(ClientAppId,
            id,
            itemId,
            fromTime,
            toTime,
            cancellationToken);

        // No using() because until IAsyncDisposable
#pragma warning disable IDISP007
        IAsyncEnumerator<IAnalysisDatatypeItem> enumerator = analysisItems.GetAsyncEnumerator();
#pragma warning restore IDISP007
        try
        {
            while(await enumerator.MoveNextAsync())
            {
                IAnalysisDatatypeItem item = enumerator.Current;

                cancellationToken.ThrowIfCancellationRequested();

                // The runtime type is passed with the raw item, so the caller can interpret it
                // without a generic argument.
                yield return new StampedAnalysisDatatypeItem(item,type);
            }
        }
        finally
        {
            await enumerator.DisposeAsync();
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDailyCustomAlertAsync
        <T, TParam>(ItemId itemId,
                    DateOnly alertDate,
                    TParam parameter,
                    [EnumeratorCancellation]
                        CancellationToken cancellationToken)
        where T : class, IMessage<T>,
                IMetadataProvider<AlertDatatypeMetadata>,
                new() where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(cancellationToken);

        (DatatypeId id, _) = GetIdAndParser<T>();

        // ToDateTime(TimeOnly.MinValue) gives midnight of alertDate with unspecified kind, so the
        // DateTimeOffset constructor assigns the local zone's offset for that date rather than for
        // today. For example, a date on the far side of a daylight-saving change gets that day's
        // offset.
        IEnumerable<IAlertDatatypeItem> alertItems =
            await RequestHandler.RunCustomDailyAlertAsync(ClientAppId,
                id,
                itemId,
                alertDate.ToLocalMidnight(new DateTimeOffset(alertDate.ToDateTime(TimeOnly.MinValue)).GetLocalUtcOffset()),
                parameter,
                cancellationToken);

        using IEnumerator<IAlertDatatypeItem> alertDatatypeItemEnumerator = alertItems.GetEnumerator();

        // The handler's result is already fully awaited, so cancellation here only stops further
        // yields. The using declaration disposes the enumerator on completion or when the caller
        // stops early.
        while(alertDatatypeItemEnumerator.MoveNext())
        {
            IAlertDatatypeItem item = alertDatatypeItemEnumerator.Current;

            cancellationToken.ThrowIfCancellationRequested();

            // Every item is stamped with the same parameter instance that was sent with the
            // request.
            yield return new StampedAlertDatatypeItem<T, TParam>(item, parameter);
        }
    }
}

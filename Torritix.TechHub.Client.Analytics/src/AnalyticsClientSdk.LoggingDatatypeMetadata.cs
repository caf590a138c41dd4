/*
 * Exposes logging datatype metadata as async streams. Each public method waits for client
 * readiness, fetches the whole collection from the request handler's alert datatype calls, and
 * then yields the items one by one. A private helper wraps a delegate-produced async stream,
 * converts each item and disposes the source enumerator.
 */
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.Logger;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Interfaces;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// The Analytics Sdk client for Client Application
/// </summary>
/// <inheritdoc cref="BaseClientSdk{IClientRequestHandler}"/>
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <inheritdoc cref="BaseClientSdk{IClientRequestHandler}.GetAlertDatatypeMetadataByCommodity(CommodityType, CancellationToken)"/>
    public async IAsyncEnumerable<IAlertDatatypeMetadata> GetLoggingDatatypeMetadataByCommodity(CommodityType commodityType, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Because this is an async iterator, readiness is awaited only when the caller starts
        // enumerating, not when the method is called, and always before RequestHandler is used.
        await EnsureReadinessAsync(ct);

        // The full result set arrives in one call before the first item is yielded, so the stream
        // adds no paging or incremental fetching.
        IEnumerable<IAlertDatatypeMetadata> results = await RequestHandler.GetAlertDatatypeMetadataByCommodityAsync(commodityType, ct);

        foreach (IAlertDatatypeMetadata result in results)
        {
            yield return result;
        }
    }

    /// <summary>
    /// Retrieves the metadata of all logging datatypes.
    /// </summary>
    public async IAsyncEnumerable<IAlertDatatypeMetadata> GetAllLoggingDatatypeMetadata([EnumeratorCancellation] CancellationToken ct = default)
    {
        await EnsureReadinessAsync(ct);

        // This follows the same pattern as the commodity query, without a filter.
        IEnumerable<IAlertDatatypeMetadata> results = await RequestHandler.GetAllAlertDatatypeMetadataAsync(ct);

        foreach (IAlertDatatypeMetadata result in results)
        {
            yield return result;
        }
    }

    private static async IAsyncEnumerable<TStamped> RetrieveFromServiceAsync<TDatatype, TStamped>(
        Func<CancellationToken, IAsyncEnumerable<TDatatype>> retrieve,
        Func<TDatatype, TStamped> converter,
        [EnumeratorCancellationAttribute] CancellationToken ct = default)
    {
        // ct is passed to retrieve, so cancellation reaches the source stream through the delegate
        // rather than through GetAsyncEnumerator.
        IAsyncEnumerator<TDatatype> retrieveEnumerator = retrieve(ct).GetAsyncEnumerator();

        try
        {
            while (await retrieveEnumerator.MoveNextAsync())
            {
                TDatatype current = retrieveEnumerator.Current;
                // Each item is converted lazily, only as the consumer pulls it.
                yield return converter(current);
            }
        }
        finally
        {
            if (retrieveEnumerator is not null)
            {
                // The finally block disposes the source enumerator even when the consumer stops
                // early or converter throws.
                await retrieveEnumerator.DisposeAsync();
            }
        }

        yield break;
    }
}

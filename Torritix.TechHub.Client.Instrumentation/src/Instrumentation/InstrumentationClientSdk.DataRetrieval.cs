/*
 * Streams stored collection-datatype items back to a plugin through three async enumerators: one
 * over a time range for a generic type, and two for a single day for this client app, by runtime
 * Type or by generic type. Each waits for readiness, resolves the datatype id, forwards the query
 * to the request handler and wraps each returned item as it arrives.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Google.Protobuf;

using static System.Linq.Enumerable;

namespace Torritix.TechHub.Client.Instrumentation;

#pragma warning disable IDE0056
#pragma warning disable IDE0057

/// <summary>
/// Represents the SDK for instrumentation in client plugins.
/// </summary>
public sealed partial class InstrumentationClientSdk
        : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
{

    /// <inheritdoc/>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDataAsync<T>(
            ItemId? itemId, DateTimeOffset from, DateTimeOffset to,
            [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        // In an async iterator this runs on the first MoveNextAsync, not when the method is
        // called.
        await EnsureReadinessAsync(ct);
        // Only the id is needed here, so the parser is discarded.
        var (datatypeId, _) = GetIdAndParser<T>();

        // Items are yielded one at a time and not collected first, and a token given through
        // WithCancellation reaches the handler via the attribute on ct.
        await foreach (var item in RequestHandler.RetrieveCollectionDatatypeAsync(datatypeId, itemId, from, to, ct))
            yield return new(item);
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDailyClientDataAsync(
        Type datatypeType, ItemId? itemId, DateTimeOffset date,
        [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        // The runtime Type is kept so the untyped wrapper below can record its datatype.
        var (datatypeId, _) = GetIdAndParser(datatypeType);

        // The client's app id is sent along with the datatype id.
        await foreach (var item in RequestHandler.RetrieveDailyClientDataAsync(ClientAppId, datatypeId, itemId, date, ct))
            yield return new(item, datatypeType);
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDailyClientDataAsync<T>(
            ItemId? itemId, DateTimeOffset date,
            [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);
        var (datatypeId, _) = GetIdAndParser<T>();

        // The handler call matches the non-generic overload; only the wrapper differs, typing each
        // item as T.
        await foreach (var item in RequestHandler.RetrieveDailyClientDataAsync(ClientAppId, datatypeId, itemId, date, ct))
            yield return new(item);
    }
}

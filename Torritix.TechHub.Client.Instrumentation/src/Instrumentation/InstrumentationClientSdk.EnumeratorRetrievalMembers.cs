#nullable enable

namespace Torritix.TechHub.Client.Instrumentation;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The instrumentation client SDK.
/// </summary>
[DtpPlugin("{8b6c68f2-2ea7-4081-9747-6f58b486cd52}", "DTP Instrumentation Client SDK", "DTP Instrumentation Software Development Kit")]
[DtpPublisher]
[PluginRequires(Id = "{8328a7f0-21b0-41cd-85bf-7e019afd273d}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
#pragma warning disable CA1506
#pragma warning disable CS0612

[Obsolete( "Please use the IInstrumentationClientSdk interface instead of the InstrumentationClientSdk class")]
public sealed partial class InstrumentationClientSdk
    : Sdk.BaseClientSdk.BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
{
    /// <inheritdoc />
    public async Task<(string FilePath, string MimeType)> RetrieveFileAsync(SecureFileId fileId, CancellationToken ct)
    {
        // This only forwards to the shared base implementation to satisfy the interface. Readiness
        // and cancellation handling are whatever the base does.
        return await base.RetrieveFileAsync(fileId, ct);
    }

    /// <inheritdoc />
    public IAsyncEnumerator<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync<T>(ItemId itemId, CancellationToken cancellationToken = default)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        async IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync(ItemId itemId, CancellationTokenSource? linkedSource, [EnumeratorCancellation] CancellationToken ct)
        {
            // The linked source, if one was made, is released when the iteration ends.
            using var _ = linkedSource;
            // Readiness is awaited inside the iterator, so nothing waits or runs until the first
            // MoveNextAsync. Calling the outer method only builds the enumerator.
            await this.EnsureReadinessAsync(ct);
            // Only the datatype id is needed for the request, so the parser is discarded.
            var (id, _) = this.GetIdAndParser<T>();

            // IsAll selects wording only. The itemId itself is passed on unchanged either way.
            this.Log.Trace($"{nameof(RetrievePeriodicCollectionRequestAsync)}: Retrieving periodic collection requests for datatype {id} with {(itemId.IsAll ? "all items" : $"item {itemId}")}.");

            await foreach (var collectionRequest in this.RequestHandler.RetrievePeriodicCollectionRequestsAsync(this.ClientAppId, id, itemId, ct))
            {
                // A canceller is built for each received request. It captures this datatype id,
                // the request's own item id and the iteration token, so cancelling one request
                // targets only that request's item.
                var canceller = this.CreateCancelRequestDelegate(id, collectionRequest.ItemId, ct);
                yield return new PeriodicCollectionRequest(collectionRequest, canceller);
            }
        }

        // If the input cancellation token has been cancelled, LinkedCancellationToken will already be cancelled
        // Otherwise, if either cancellation token is cancelled, LinkedCancellationToken will get cancelled but neither input token will be cancelled
        var linkedCancellationTokenSource = cancellationToken.Equals(this.ShutdownCancellationToken)
                                            || cancellationToken.Equals(CancellationToken.None)
                                                ? null
                                                : CancellationTokenSource.CreateLinkedTokenSource(this.ShutdownCancellationToken, cancellationToken);

        // When the caller passes the shutdown token or CancellationToken.None, no linked source is
        // created and the caller's token is used unchanged. For example, passing None makes ct
        // None.
        CancellationToken ct = linkedCancellationTokenSource?.Token ?? cancellationToken;

        // This is an enumerator that supports multiple concurrent iterations, so it is paramount that the enumerators are the only shared resources
        var enumerator = new AsyncEnumerable<PeriodicCollectionRequest>(async _ => RetrievePeriodicCollectionRequestAsync(itemId, linkedCancellationTokenSource, ct));

        // The same token goes to both the enumerator and the local iterator. Cancelling it ends
        // iteration at the next await in the iterator or the handler stream.
        return enumerator.GetAsyncEnumerator(ct);
    }

    /// <inheritdoc />
    public IAsyncEnumerator<StampedCollectionDatatypeItem<T>> RetrieveStampedCollectionDatatypeItemAsync<T>(ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default) 
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveAsync(ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationTokenSource? linkedSource, [EnumeratorCancellation] CancellationToken ct)
        {
            using var _ = linkedSource;
            await this.EnsureReadinessAsync(ct);
            var (id, _) = this.GetIdAndParser<T>();
            
            // From and to are passed to the handler as given. How the range is interpreted,
            // including when from is later than to, is left to the handler.
            await foreach (var datatypeItem in this.RequestHandler.RetrieveCollectionDatatypeAsync(id, itemId, from, to, ct))
            {
                // The cast assumes the handler returns instances of T for the id resolved from T.
                // An item of another type would throw InvalidCastException during enumeration.
                yield return new StampedCollectionDatatypeItem<T>((T)datatypeItem, datatypeItem.TimeStamp, datatypeItem.ItemId);
            }
        }

        // If the input cancellation token has been cancelled, LinkedCancellationToken will already be cancelled
        // Otherwise, if either cancellation token is cancelled, LinkedCancellationToken will get cancelled but neither input token will be cancelled
        var linkedCancellationTokenSource = cancellationToken.Equals(this.ShutdownCancellationToken)
                                        || cancellationToken.Equals(CancellationToken.None)
                                            ? null
                                            : CancellationTokenSource.CreateLinkedTokenSource(this.ShutdownCancellationToken, cancellationToken);

        // As in the periodic request method, the shutdown token or None is used directly without
        // linking. Only other tokens get a linked source that observes both shutdown and the
        // caller.
        CancellationToken ct = linkedCancellationTokenSource?.Token ?? cancellationToken;

        // This is an enumerator that supports multiple concurrent iterations, so it is paramount that the enumerators are the only shared resources
        var enumerator = new AsyncEnumerable<StampedCollectionDatatypeItem<T>>(async _ => RetrieveAsync(itemId, from, to, linkedCancellationTokenSource, ct));

        return enumerator.GetAsyncEnumerator(ct);
    }

    /// <inheritdoc />
    public IAsyncEnumerator<StampedCollectionDatatypeItem> RetrieveStampedCollectionDatatypeItemAsync(Type datatypeType, ItemId itemId, DateTimeOffset from, DateTimeOffset to,
        CancellationToken cancellationToken = default)
    {
        async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveAsync(Type datatypeType, ItemId itemId, DateTimeOffset from, DateTimeOffset to,
            CancellationTokenSource? linkedSource, [EnumeratorCancellation] CancellationToken ct)
        {
            using var _ = linkedSource;
            await this.EnsureReadinessAsync(ct);
            // The id is resolved from the runtime Type after readiness. Any failure resolving
            // datatypeType therefore surfaces on the first MoveNextAsync, not when this method is
            // called.
            var id = this.GetIdAndParser(datatypeType).Id;
            
            await foreach (var datatypeItem in this.RequestHandler.RetrieveCollectionDatatypeAsync(id, itemId, from, to, ct))
            {
                // The item is paired with the requested datatypeType so untyped consumers can
                // interpret it without a generic parameter.
                yield return new StampedCollectionDatatypeItem(datatypeItem, datatypeType);
            }
        }

        // If the input cancellation token has been cancelled, LinkedCancellationToken will already be cancelled
        // Otherwise, if either cancellation token is cancelled, LinkedCancellationToken will get cancelled but neither input token will be cancelled
        var linkedCancellationTokenSource = cancellationToken.Equals(this.ShutdownCancellationToken)
                                            || cancellationToken.Equals(CancellationToken.None)
                                                ? null
                                                : CancellationTokenSource.CreateLinkedTokenSource(this.ShutdownCancellationToken, cancellationToken);

        // Same token selection as the typed overload. The caller's token is kept when it is None
        // or the shutdown token.
        CancellationToken ct = linkedCancellationTokenSource?.Token ?? cancellationToken;
        
        // This is an enumerator that supports multiple concurrent iterations, so it is paramount that the enumerators are the only shared resources
        var enumerator = new AsyncEnumerable<StampedCollectionDatatypeItem>(async _ => RetrieveAsync(datatypeType, itemId, from, to, linkedCancellationTokenSource, ct));
        
        return enumerator.GetAsyncEnumerator(ct);
    }
}
#pragma warning restore CA1506
#pragma warning restore CS0612

using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Client.Common;
using Torritix.TechHub.Client.Request;
using Torritix.TechHub.Client.Request.Exceptions;
using Torritix.TechHub.Client.Request.Interfaces;
using Torritix.TechHub.Client.Request.Metadata.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Exceptions;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Instrumentation.Common;
using Torritix.TechHub.Metadata;
using DCF.Exceptions;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Client.Instrumentation;

/// <summary> Provides <see cref="InstrumentationClientSdk"/> Class </summary>
public sealed partial class InstrumentationClientSdk : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
{
    #region Stream functions for an IEnumerable of messages

    /// <summary> Stream datatypeItems for a predefined datatype type of an item given <paramref name="itemId"/> Optionally only stream datatype items that fall within the specified TTL time span. </summary>
    /// <typeparam name="T">Datatype type. Must be a ICollectionDatatype type which implements the collection type specific interface.</typeparam>
    /// <param name="itemId">The itemId for the datatype type in the request.</param>
    /// <param name="maximumAge">The time window for the maximum age of the cached metric data. If set to TimeSpan.Zero, no cached value should be returned, in which case the caller would want to use Get instead. Optional</param>
    /// <param name="ct">Cancellation token. Optional</param>
    /// <returns>IAsyncEnumerable of alert datatypeItems, a stamped collection datatype item, as a specific type e.g. <see cref="IHardwareCollectionDatatypeItem"/></returns>
    /// <exception cref="DTPArgumentNullException">The input request was null</exception>
    /// <exception cref="TimeoutException">Timeout waiting for Response</exception>
    /// <exception cref="CommandException{TRequest}">Error executing the request</exception>
    /// <exception cref="ArgumentException"><paramref name="itemId"/>.DatatypeItemType was not derived from <see cref="IDatatypeItem"/>!</exception>
    /// <exception cref="DTPOperationCanceledException">cancellationToken was signaled</exception>
    /// <exception cref="DTPException"><paramref name="itemId"/> does not belong to a ICollectionDatatype</exception>
    /// <exception cref="DTPArgumentException"><paramref name="itemId"/> is missing a previously-persisted ResourceKey</exception>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> StreamDatatypeTypeAsync<T>(ItemId itemId, TimeSpan maximumAge, [EnumeratorCancellation] CancellationToken ct = default) where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        // This runs on the first MoveNextAsync, not when the method is called, because the method
        // is an async iterator. Readiness failures and cancellation therefore surface on the first
        // iteration. The ct seen here is linked with any token passed through WithCancellation,
        // since the parameter carries EnumeratorCancellation.
        await EnsureReadinessAsync(ct);
        // The same linked token is passed down, so cancelling either the caller's token or the
        // enumerator's token stops the inner stream as well as the readiness wait. The stream is
        // iterated here rather than returned directly, so that the readiness wait always happens
        // before any item is requested.
        await foreach (var datatypeItem in CollectDatatypeAsync(typeof(T), itemId, maximumAge, ct))
        {
            // Each untyped item gets a new typed wrapper as T. No filtering happens here, so an
            // empty inner stream yields an empty result and every inner item appears exactly once,
            // in order.
            yield return new StampedCollectionDatatypeItem<T>(datatypeItem);
        }
    }


    /// <summary> Stream datatypeItems for a predefined datatype type of an item given <paramref name="itemId"/>. </summary>
    /// <typeparam name="T">Datatype type. Must be a ICollectionDatatype type which implements the collection type specific interface.</typeparam>
    /// <param name="itemId">The itemId for the datatype type in the request.</param>
    /// <param name="ct">Cancellation token. Optional</param>
    /// <returns>IAsyncEnumerable of alert datatypeItems, a stamped collection datatype item, as a specific type e.g. <see cref="IHardwareCollectionDatatypeItem"/></returns>
    /// <exception cref="DTPArgumentNullException">The input request was null</exception>
    /// <exception cref="TimeoutException">Timeout waiting for Response</exception>
    /// <exception cref="CommandException{TRequest}">Error executing the request</exception>
    /// <exception cref="ArgumentException"><paramref name="itemId"/>.DatatypeItemType was not derived from <see cref="IDatatypeItem"/>!</exception>
    /// <exception cref="DTPOperationCanceledException">cancellationToken was signaled</exception>
    /// <exception cref="DTPException"><paramref name="itemId"/> does not belong to a ICollectionDatatype</exception>
    /// <exception cref="DTPArgumentException"><paramref name="itemId"/> is missing a previously-persisted ResourceKey</exception>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> StreamDatatypeTypeAsync<T>(ItemId itemId, [EnumeratorCancellation] CancellationToken ct = default) where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        // Same deferred readiness wait as the overload that takes a maximum age. Nothing runs
        // until enumeration starts, and cancellation of either token is seen here.
        await EnsureReadinessAsync(ct);
        // This calls the CollectDatatypeAsync overload without a maximum age, so no age limit is
        // applied by this method.
        await foreach (var datatypeItem in CollectDatatypeAsync(typeof(T), itemId, ct))
        {
            // One typed wrapper is created per inner item, keeping the inner order and count.
            yield return new StampedCollectionDatatypeItem<T>(datatypeItem);
        }
    }


    /// <summary> Stream datatypeItems for a plugin-defined datatype type of an item given <paramref name="itemId"/> Optionally only stream datatype items that fall within the specified TTL time span. </summary>
    /// <param name="datatypeType">Datatype type implementing ICollectionDatatype</param>
    /// <param name="itemId">Identifies the data to be collected, noting that its namespace identifies the collection plugin to be used</param>
    /// <param name="maximumAge">The time window for the maximum age of the cached metric data. If set to TimeSpan.Zero, no cached value should be returned, in which case the caller would want to use Get instead. Optional</param>
    /// <param name="ct">Cancellation token. Optional</param>
    /// <returns>IAsyncEnumerable of alert datatypeItems, a stamped collection datatype item, as the datatypeType</returns>
    /// <exception cref="DTPArgumentNullException">The input request was null</exception>
    /// <exception cref="TimeoutException">Timeout waiting for Response</exception>
    /// <exception cref="CommandException{TRequest}">Error executing the request</exception>
    /// <exception cref="ArgumentException"><paramref name="itemId"/>.DatatypeItemType was not derived from <see cref="IDatatypeItem"/>!</exception>
    /// <exception cref="DTPOperationCanceledException">cancellationToken was signaled</exception>
    /// <exception cref="DTPException"><paramref name="itemId"/> does not belong to a ICollectionDatatype</exception>
    /// <exception cref="DTPArgumentException"><paramref name="itemId"/> is missing a previously-persisted ResourceKey</exception>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem> StreamDatatypeHelperAsync(Type datatypeType, ItemId itemId, TimeSpan maximumAge, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The readiness wait is deferred to the first MoveNextAsync, like the generic overloads.
        // datatypeType is not checked here and is passed straight through to CollectDatatypeAsync.
        await EnsureReadinessAsync(ct);
        // datatypeType is a runtime Type rather than a generic argument. Any check that it matches
        // the item's datatype is left to CollectDatatypeAsync and shows up as the documented
        // exceptions.
        await foreach (var datatypeItem in CollectDatatypeAsync(datatypeType, itemId, maximumAge, ct))
        {
            // Items are yielded as the untyped StampedCollectionDatatypeItem without wrapping.
            // Callers must cast or inspect them against datatypeType themselves.
            yield return datatypeItem;
        }
    }


    /// <summary> Stream datatypeItems for a plugin-defined datatype type of an item given <paramref name="itemId"/>. </summary>
    /// <param name="datatypeType">Datatype type implementing ICollectionDatatype</param>
    /// <param name="itemId">Identifies the data to be collected, noting that its namespace identifies the collection plugin to be used</param>
    /// <param name="ct">Cancellation token. Optional</param>
    /// <returns>IAsyncEnumerable of alert datatypeItems, a stamped collection datatype item, as the datatypeType</returns>
    /// <exception cref="DTPArgumentNullException">The input request was null</exception>
    /// <exception cref="TimeoutException">Timeout waiting for Response</exception>
    /// <exception cref="CommandException{TRequest}">Error executing the request</exception>
    /// <exception cref="ArgumentException"><paramref name="itemId"/>.DatatypeItemType was not derived from <see cref="IDatatypeItem"/>!</exception>
    /// <exception cref="DTPOperationCanceledException">cancellationToken was signaled</exception>
    /// <exception cref="DTPException"><paramref name="itemId"/> does not belong to a ICollectionDatatype</exception>
    /// <exception cref="DTPArgumentException"><paramref name="itemId"/> is missing a previously-persisted ResourceKey</exception>
    public async IAsyncEnumerable<StampedCollectionDatatypeItem> StreamDatatypeHelperAsync(Type datatypeType, ItemId itemId, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The readiness wait comes before the null check, so a null datatypeType is reported only
        // after the service is ready. It also surfaces on the first MoveNextAsync rather than at
        // the call.
        await EnsureReadinessAsync(ct);
        // This is the only overload that checks datatypeType for null itself; the overload with a
        // maximum age passes it through unchecked.
        if (datatypeType is null)
        {
            throw new ArgumentNullException(nameof(datatypeType));
        }

        // This overload goes through CollectDatatypeHelperAsync with an explicit null argument,
        // unlike the other three, which call CollectDatatypeAsync. The linked token is passed
        // along, so cancellation reaches the inner stream.
        await foreach (var datatypeItem in CollectDatatypeHelperAsync(datatypeType, itemId, null, ct))
        {
            yield return datatypeItem;
        }
    }

    #endregion Stream functions for an IEnumerable of messages
}

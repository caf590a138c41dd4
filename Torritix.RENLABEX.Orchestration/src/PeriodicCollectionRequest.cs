/*
 * Wraps a collection request's data together with a cancel callback, exposing the request's fields
 * read-only. Identity rests solely on RequestId: Equals, GetHashCode and both operators route
 * through it, so two wrappers around different data objects with the same id compare equal and
 * hash alike.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Instrumentation.Interfaces;

namespace Torritix.TechHub.Client;

public class PeriodicCollectionRequest : ICollectionRequest, IEquatable<PeriodicCollectionRequest>
{
    private readonly CollectionRequestData _request;
    private CancelPeriodicCollectionRequest _cancel { get; init; }

    public DateTimeOffset Received => _request.Received;
    public DateTimeOffset Expires => _request.Expires;
    public ClientAppId ClientAppId => _request.ClientAppId;
    public DatatypeId DatatypeId => _request.DatatypeId;
    public ItemId ItemId => _request.ItemId;
    public CollectionRequestId RequestId => _request.RequestId;
    public TimeSpan Interval => _request.Interval;
    public TimeSpan Duration => _request.Duration;
    public CollectionReason Reason => _request.Reason;

    /// <summary>
    /// Strictly greater-than, so a request is still live at exactly its Expires instant.
    /// </summary>
    public bool IsExpired() => DateTimeOffset.UtcNow > Expires;

    internal PeriodicCollectionRequest(CollectionRequestData request, CancelPeriodicCollectionRequest cancel)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(cancel);
        _cancel = cancel;
        _request = request;
    }

    /// <summary>
    /// Cancellation is delegated entirely to the callback supplied at construction; this wrapper
    /// keeps no cancelled state of its own.
    /// </summary>
    public async Task CancelAsync() => await _cancel.Invoke();

    #region Equality methods (from ICollectionRequest)

    [SuppressMessage("ReSharper", "BaseObjEqualsIsObjectEquals")]
    public override bool Equals(object? obj)
    {
        // The exact runtime-type check makes a derived-type instance unequal to a base instance
        // even when their RequestIds match.
        return obj is not null && GetType().Equals(obj.GetType()) && Equals(obj as PeriodicCollectionRequest);
    }

    public bool Equals(PeriodicCollectionRequest? periodicCollectionRequest) => 
        periodicCollectionRequest is not null && RequestId == periodicCollectionRequest.RequestId;

    /// <summary>
    /// Consistent with Equals because both use only RequestId.
    /// </summary>
    [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
    public override int GetHashCode() => RequestId.GetHashCode();

    public static bool operator ==(PeriodicCollectionRequest? lhs, PeriodicCollectionRequest? rhs)
    {
        // Two nulls are equal; null against a non-null instance is not.
        if (lhs is null)
        {
            return rhs is null;
        }

        return lhs.Equals(rhs);
    }

    public static bool operator !=(PeriodicCollectionRequest? lhs, PeriodicCollectionRequest? rhs)
    {
        return !(lhs == rhs);
    }

    #endregion
}

/*
 * Wraps a Custom Alert request record received by the client. Its fields are exposed read-only,
 * and a cancel callback is supplied by whoever creates it. The generic subclass checks at
 * construction that the parameters are a TParam, so its typed Parameters property can cast without
 * failing. Equality and hashing depend on RequestId alone, and Equals(object) also requires the
 * same runtime type.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Metadata.Interfaces;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
///     Cancel callback for Custom Alert requests.
/// </summary>
public delegate Task CancelCustomAlertRequest();

/// <summary>
///     Client-side Custom Alert request with optional typed parameters.
/// </summary>
/// <typeparam name="TParam">The parameter model for the requested Custom Alert.</typeparam>
public class CustomAlertRequest<TParam> : CustomAlertRequest where TParam : IAlertParameters
{
    internal CustomAlertRequest(CustomAlertRequestData request, CancelCustomAlertRequest cancel) :
        base(request, cancel)
    {
        // This runs after the base constructor has null-checked and stored request. A null
        // Parameters also fails this test, so a typed request is only built around parameters of
        // the requested model.
        if (base.Parameters is not TParam)
        {
            throw new ArgumentException(
                "Cannot coerce request parameters " + request.Parameters.GetType().Name + " to " +
                typeof(TParam).Name);
        }
    }

    /// <summary>
    ///     The parameters obtained from this request.
    /// </summary>
    public new TParam Parameters => (TParam)base.Parameters;
}

/// <summary>
///     Client-side Custom Alert request.
/// </summary>
public class CustomAlertRequest : ICustomAlertRequest, IEquatable<CustomAlertRequest>
{
    private readonly CustomAlertRequestData _request;
    /// <summary>
    /// This is the callback CancelAsync invokes. It is init-only and set once in the constructor.
    /// </summary>
    private CancelCustomAlertRequest _cancel { get; init; }

    internal CustomAlertRequest(CustomAlertRequestData request, CancelCustomAlertRequest cancel)
    {
        // Both arguments are rejected when null, so every property read and CancelAsync can
        // dereference them without further checks.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(cancel);
        _cancel = cancel;
        _request = request;
    }

    /// <inheritdoc cref="ICustomAlertRequest.ClientAppId" />
    public ClientAppId ClientAppId => _request.ClientAppId;

    /// <inheritdoc cref="ICustomAlertRequest.DatatypeId" />
    public DatatypeId DatatypeId => _request.DatatypeId;

    /// <inheritdoc cref="ICustomAlertRequest.ItemId" />
    public ItemId ItemId => _request.ItemId;

    /// <inheritdoc cref="ICustomAlertRequest.RequestId" />
    public CustomAlertRequestId RequestId => _request.RequestId;

    /// <inheritdoc cref="ICustomAlertRequest.Received" />
    public DateTimeOffset Received => _request.Received;

    /// <inheritdoc cref="ICustomAlertRequest.Expires" />
    public DateTimeOffset Expires => _request.Expires;

    /// <inheritdoc cref="ICustomAlertRequest.Duration" />
    public TimeSpan Duration => _request.Duration;

    /// <inheritdoc cref="ICustomAlertRequest.Parameters" />
    public IAlertParameters? Parameters => _request.Parameters;

    /// <inheritdoc cref="ICustomAlertRequest.IsExpired" />
    public bool IsExpired() => DateTimeOffset.UtcNow > Expires;

    /// <inheritdoc cref="ICustomAlertRequest.CancelAsync" />
    public async Task CancelAsync()
    {
        // Any exception from the callback propagates to the caller of CancelAsync.
        await _cancel();
    }

    public override bool Equals(object? obj)
    {
        var customAlertRequest = obj as CustomAlertRequest;
        // The runtime types must match exactly here. A CustomAlertRequest<TParam> is therefore
        // never equal, through this overload, to a plain CustomAlertRequest with the same
        // RequestId.
        return customAlertRequest is not null && GetType().Equals(obj!.GetType()) &&
               Equals(customAlertRequest);
    }

    /// <summary>
    /// This overload and the operators compare RequestId only, whatever the runtime types are.
    /// </summary>
    public bool Equals(CustomAlertRequest? other)
    {
        return other is not null && RequestId == other.RequestId;
    }

    public override int GetHashCode()
    {
        // Hashing uses RequestId alone. Objects equal under either Equals share a RequestId, so
        // they also share a hash.
        return RequestId.GetHashCode();
    }

    public static bool operator ==(CustomAlertRequest? lhs, CustomAlertRequest? rhs)
    {
        // Two nulls are equal, and null against a non-null is unequal. Otherwise the comparison
        // goes through the RequestId-only overload.
        return lhs is null ? rhs is null : lhs.Equals(rhs);
    }

    public static bool operator !=(CustomAlertRequest? lhs, CustomAlertRequest? rhs)
    {
        return !(lhs == rhs);
    }
}

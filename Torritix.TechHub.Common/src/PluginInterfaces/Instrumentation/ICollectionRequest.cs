using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Defines a collection request object that is passed between the client code and the Instrumentation Manager.</summary>
public interface ICollectionRequest
{
    /// <summary>Gets the ClientAppId for the client that submitted the request.</summary>
    ClientAppId ClientAppId { get; }

    /// <summary>Gets the DatatypeId that identifies the requested datatype.</summary>
    DatatypeId DatatypeId { get; }

    /// <summary>Gets the ItemId that identifies the item of interest for above datatype.</summary>
    ItemId ItemId { get; }

    /// <summary>Gets the RequestId that is assigned to this request.</summary>
    CollectionRequestId RequestId { get; }

    /// <summary>Gets a time indicating when the request was received.</summary>
    DateTimeOffset Received { get; }

    /// <summary>Gets a time indicating when the request will expire.</summary>
    DateTimeOffset Expires { get; }

    /// <summary>Gets the collection interval.</summary>
    TimeSpan Interval { get; }

    /// <summary>Gets the duration of the collection.</summary>
    TimeSpan Duration { get; }

    /// <summary>Gets the reason for the collection.</summary>
    CollectionReason Reason { get; }
}

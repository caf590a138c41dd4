using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>Defines an alert request object that is passed between the client code (ClientRequestHandler) and the Analytix Manager.</summary>
public interface ICustomAlertRequest 
{
    /// <summary>Gets The ClientId for the client that submitted the request.</summary>
    ClientAppId ClientAppId { get; }

    /// <summary>Gets The DatatypeId that identifies the requested datatype.</summary>
    DatatypeId DatatypeId { get; }

    /// <summary>Gets The ItemId that identifies the item of interest for above datatype.</summary>
    ItemId ItemId { get; }

    /// <summary>Gets The RequestId that is assigned to this request.</summary>
    CustomAlertRequestId RequestId { get; }

    /// <summary>Gets A time indicating when the request was received by the Analytix Manager.</summary>
    DateTimeOffset Received { get; }

    /// <summary>Gets A time indicating when the request will expire.</summary>
    DateTimeOffset Expires { get; }

    /// <summary>Gets The duration that the AlertManger should run the alert against incoming events for this client. Same value as provided on the Client interface and cached by the ClientRequestHandler.</summary>
    TimeSpan Duration { get; }

    /// <summary>Gets The Threshold values that the Manager will use to test against the inbound event(s) for the defined input paramaters. If null then the values provided in metadta will be used.</summary>
    IAlertParameters? Parameters { get; }
}

using Newtonsoft.Json;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>A client's custom alert request as the alert manager, the data manager and the client SDK pass it.</summary>
public class CustomAlertRequestData : ICustomAlertRequest
{
    /// <summary>A new request, received now.</summary>
    public CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters? parameters, TimeSpan duration)
        : this(clientAppId, datatypeId, itemId, parameters, CustomAlertRequestId.New(), DateTimeOffset.UtcNow, duration)
    {
    }

    private CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters? parameters, CustomAlertRequestId requestId, DateTimeOffset received, TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        Parameters = parameters;
        RequestId = requestId;
        Received = received;
        Duration = duration;
    }

    /// <summary>A request that already has its id and received time.</summary>
    public static CustomAlertRequestData Create(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters? parameters, CustomAlertRequestId requestId, DateTimeOffset received, TimeSpan duration)
        => new(clientAppId, datatypeId, itemId, parameters, requestId, received, duration);

    public ClientAppId ClientAppId { get; }

    public DatatypeId DatatypeId { get; }

    public ItemId ItemId { get; }

    public CustomAlertRequestId RequestId { get; }

    public DateTimeOffset Received { get; }

    /// <summary>An infinite duration never expires.</summary>
    public DateTimeOffset Expires => Duration == Timeout.InfiniteTimeSpan ? DateTimeOffset.MaxValue : Received + Duration;

    public TimeSpan Duration { get; }

    public IAlertParameters? Parameters { get; }

    /// <summary>The parameters as JSON, as they are stored.</summary>
    public string ParametersString => JsonConvert.SerializeObject(Parameters);
}

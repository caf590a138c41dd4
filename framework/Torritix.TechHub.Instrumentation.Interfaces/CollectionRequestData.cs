using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>A client app's request to collect a datatype: periodically for a duration (infinite: until cancelled), or once for a reason.</summary>
public class CollectionRequestData
{
    public CollectionRequestData(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, TimeSpan interval, TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        Interval = interval;
        Duration = duration;
        Reason = CollectionReason.Periodic;
    }

    public CollectionRequestData(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CollectionReason reason)
        : this(clientAppId, datatypeId, itemId, TimeSpan.Zero, TimeSpan.Zero)
        => Reason = reason;

    public CollectionRequestId RequestId { get; init; } = CollectionRequestId.New();

    public ClientAppId ClientAppId { get; }

    public DatatypeId DatatypeId { get; }

    public ItemId ItemId { get; }

    public TimeSpan Interval { get; }

    public TimeSpan Duration { get; }

    public CollectionReason Reason { get; }

    public DateTimeOffset Received { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>When the request ends: never for an infinite duration.</summary>
    public DateTimeOffset Expires => Duration == Timeout.InfiniteTimeSpan || Duration >= DateTimeOffset.MaxValue - Received ? DateTimeOffset.MaxValue : Received + Duration;
}

using Google.Protobuf;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Sdk.BaseClientSdk;

/// <summary>DTP's availability as a client SDK sees it.</summary>
public enum DtpStatus
{
    Unknown,
    Available,
    Unavailable
}

/// <summary>Raised when DTP's availability changes.</summary>
public class DtpAvailabilityEventArgs : EventArgs
{
    public DtpAvailabilityEventArgs(DtpStatus status) => Status = status;

    public DtpStatus Status { get; }
}

/// <summary>Ends a subscription; true when it was ended.</summary>
public delegate Task<bool> CancelSubscription();

/// <summary>Called with the items streamed for a subscription.</summary>
public delegate void SubscriptionCallback<in TStamped>(Subscription subscription, IEnumerable<TStamped> data);

/// <summary>Called with the typed items streamed for a subscription.</summary>
public delegate void SubscriptionCallback<T, in TStamped>(Subscription subscription, IEnumerable<TStamped> data);

/// <summary>
/// A client's subscription to a datatype: the observer that receives the items and the way to end it.
/// </summary>
public class Subscription
{
    private readonly CancelSubscription _cancel;

    public Subscription(IObserver<DatatypeStreamingArg> observer, CancelSubscription cancel)
    {
        Observer = observer;
        _cancel = cancel;
    }

    public Subscription(CancelSubscription cancel)
        : this(null, cancel)
    {
    }

    public IObserver<DatatypeStreamingArg> Observer { get; }

    public Task<bool> CancelAsync() => _cancel();
}

/// <summary>
/// A datatype item as a client receives it: the message, which item it describes and when it was made.
/// </summary>
public abstract class StampedDatatypeItem
{
    protected StampedDatatypeItem(IDatatypeItem item, Type datatypeType)
        : this(item.ItemId, item.Timestamp)
        => Value = ((IMessage)Activator.CreateInstance(datatypeType)!).Descriptor.Parser.ParseFrom(item.SerializedBlob);

    protected StampedDatatypeItem(ItemId itemId, DateTimeOffset timestamp)
    {
        ItemId = itemId;
        Timestamp = timestamp;
    }

    public ItemId ItemId { get; }

    public DateTimeOffset Timestamp { get; }

    public IMessage Value { get; protected init; }
}

/// <summary>
/// A typed datatype item as a client receives it.
/// </summary>
public abstract class StampedDatatypeItem<T> : StampedDatatypeItem where T : class, IMessage<T>, new()
{
    protected StampedDatatypeItem(IDatatypeItem item)
        : this(item.SerializedBlob.Deserialize<T>(), item.Timestamp, item.ItemId)
    {
    }

    protected StampedDatatypeItem(T value, DateTimeOffset timestamp, ItemId itemId)
        : base(itemId, timestamp)
        => Value = value;

    public new T Value
    {
        get => (T)base.Value;
        private init => base.Value = value;
    }
}

/// <summary>
/// What every client SDK offers over its request handler.
/// </summary>
public interface IBaseClientSdk<TRequestHandler>
{
    event EventHandler<DtpAvailabilityEventArgs> DtpAvailabilityChanged;

    Task InitializeAsync(ClientAppId appId, CancellationToken ct);

    Task InitializeAsync(ClientAppId appId, TimeSpan timeout, CancellationToken ct);

    Task<DtpStatus> GetDtpStatusAsync();

    Task<bool> UnregisterAsync(CancellationToken cancellationToken);
}

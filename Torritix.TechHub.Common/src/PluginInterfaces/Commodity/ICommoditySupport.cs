using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Commodity;

/// <summary>Defines the interface that all commodity drivers must implement form the Commodity Plugin.</summary>
public interface ICommoditySupport
{
    /// <summary>Gets a list of the supported commodity interfaces.</summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The interfaces.</returns>
    ValueTask<IEnumerable<CommodityInterfaceId>> GetCommodityInterfacesAsync(CancellationToken ct);

    /// <summary>Gets a list of instance items for the specified interface.</summary>
    /// <param name="interfaceId">Id of interface to return list of instances.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The instances.</returns>
    Task<IEnumerable<ItemId>> GetItemsAsync(CommodityInterfaceId interfaceId, CancellationToken ct);

    /// <summary>Determines if an operation for an item and member is supported.</summary>
    /// <param name="interfaceId">The interface the item is based on.</param>
    /// <param name="item">The item.</param>
    /// <param name="member">The member of the item.  For example, the polling property or event.</param>
    /// <param name="operation">The requested operation.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>True if the operation is supported.</returns>
    ValueTask<bool> IsOperationSupportedAsync(CommodityInterfaceId interfaceId, ItemId item, string member, CommodityOperation operation, CancellationToken ct);

    /// <summary>Gets a property from an item.</summary>
    /// <param name="interfaceId">The interface the item is based on.</param>
    /// <param name="item">The item.</param>
    /// <param name="property">The property on the item.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The value of the property.</returns>
    Task<object> GetPropertyAsync(CommodityInterfaceId interfaceId, ItemId item, string property, CancellationToken ct);

    /// <summary>Sets a property from an item.</summary>
    /// <param name="interfaceId">The interface the item is based on.</param>
    /// <param name="item">The item.</param>
    /// <param name="property">The property on the item.</param>
    /// <param name="value">The value to set.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task indicating the success or failure of the set operation.</returns>
    Task SetPropertyAsync(CommodityInterfaceId interfaceId, ItemId item, string property, object value, CancellationToken ct);

    /// <summary>Subscribes to events on the specified interface/item/event.</summary>
    /// <param name="interfaceId">The specified interface.</param>
    /// <param name="item">The specified item.</param>
    /// <param name="event">The specified event.</param>
    /// <param name="observer">The callback to be executed when the event occurs.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Subscription identifier and task that indicates operation success or failure.</returns>
    Task<CommodityEventSubscriptionId> SubscribeAsync(CommodityInterfaceId interfaceId, ItemId item, string @event, IObserver<EventArgs> observer, CancellationToken ct);

    /// <summary>Unsubscribes from events on the specified interface/item/event.</summary>
    /// <param name="interfaceId"> The specified interface.</param>
    /// <param name="item">The specified item.</param>
    /// <param name="subscription">The specified event subscription.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that indicates the operation success or failure.</returns>
    Task UnsubscribeAsync(CommodityInterfaceId interfaceId, ItemId item, CommodityEventSubscriptionId subscription, CancellationToken ct);
}

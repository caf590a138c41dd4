using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Commodity;

/// <summary>The commodity client request handler (106): a client app's commodity calls, as its SDK (051) makes them.</summary>
public interface IClientRequestHandler : IAgentPlugin, IAppRegistration, IStreamingSupport, IDataStreaming, IInitializationNotificationSupport, ISecureFileStoreClient
{
    ValueTask<IEnumerable<CommodityInterfaceId>> GetCommodityInterfacesAsync(ClientAppId clientApp, CancellationToken ct);

    Task<IEnumerable<ItemId>> GetItemsAsync(ClientAppId clientApp, CommodityInterfaceId @interface, CancellationToken ct);

    ValueTask<bool> IsOperationSupportedAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, CommodityOperation operation, string member, CancellationToken ct);

    Task<object> GetPropertyAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string property, CancellationToken ct);

    Task SetPropertyAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string property, object? value, CancellationToken ct);

    Task<CommodityEventSubscriptionId> SubscribeAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string eventName, IObserver<EventArgs> observer, CancellationToken ct);

    Task UnsubscribeAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, CommodityEventSubscriptionId subscription, CancellationToken ct);
}

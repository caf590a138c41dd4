using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Commodity;

/// <summary>
/// Routes each commodity request to the started <see cref="ICommoditySupport"/> plugin that supports its commodity interface.
/// </summary>
[DtpPlugin(PluginInformation.Commodity.CommodityManager.Id, Name, Description)]
[DtpPublisher]
[PublishedInterface(typeof(ICommodityManager))]
public sealed class CommodityManager : IAgentPlugin, ICommodityManager, IInitializationNotificationSupport
{
    private const string Name = "Commodity Manager Plugin";
    private const string Description = "Routes commodity requests to the plugins that support each commodity interface.";

    private readonly IAgent _agent;
    private readonly IDtpLog _log = DtpLog.Create("CdtyMgr");
    private readonly Dictionary<CommodityInterfaceId, ICommoditySupport> _suppliers = new();
    private readonly InitializationNotificationSupport _notificationSupport;
    private bool _suppliersKnown;

    public CommodityManager(IAgent agent)
    {
        _agent = agent;
        _notificationSupport = new InitializationNotificationSupport(this, _log, [new InitializationNotificationCondition("Commodity suppliers known", () => _suppliersKnown)]);
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification?.Invoke(s, e);
        _agent.PluginManager.PluginsStarted += (_, e) => _ = AddSuppliersAsync(e.ChangedPlugins.OfType<ICommoditySupport>());
    }

    private async Task AddSuppliersAsync(IEnumerable<ICommoditySupport> suppliers)
    {
        foreach (var supplier in suppliers)
        {
            try
            {
                foreach (var id in await supplier.GetCommodityInterfacesAsync(CancellationToken.None))
                {
                    lock (_suppliers)
                    {
                        _suppliers[id] = supplier;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to read the commodity interfaces of {supplier.GetType()}").Debug(e);
            }
        }

        _suppliersKnown = true;
        if (_notificationSupport.InitializationConditionsMet())
        {
            _notificationSupport.SignalInitialization();
        }
    }

    private async Task<ICommoditySupport> SupplierAsync(CommodityInterfaceId @interface, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        lock (_suppliers)
        {
            return _suppliers.TryGetValue(@interface, out var supplier) ? supplier : throw new DtpException($"No plugin supports the commodity interface {@interface}");
        }
    }

    public async ValueTask<IEnumerable<CommodityInterfaceId>> GetCommodityInterfacesAsync(ClientAppId clientApp, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        lock (_suppliers)
        {
            return _suppliers.Keys.ToList();
        }
    }

    public async Task<IEnumerable<ItemId>> GetItemsAsync(ClientAppId clientApp, CommodityInterfaceId @interface, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).GetItemsAsync(@interface, ct);

    public async ValueTask<bool> IsOperationSupportedAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string member, CommodityOperation operation, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).IsOperationSupportedAsync(@interface, item, member, operation, ct);

    public async Task<object> GetPropertyAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string property, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).GetPropertyAsync(@interface, item, property, ct);

    public async Task SetPropertyAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string property, object? value, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).SetPropertyAsync(@interface, item, property, value, ct);

    public async Task<CommodityEventSubscriptionId> SubscribeAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, string eventName, IObserver<EventArgs> observer, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).SubscribeAsync(@interface, item, eventName, observer, ct);

    public async Task UnsubscribeAsync(ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item, CommodityEventSubscriptionId subscription, CancellationToken ct)
        => await (await SupplierAsync(@interface, ct)).UnsubscribeAsync(@interface, item, subscription, ct);

    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

    public AgentPluginInfo GetAgentPluginInfo() => new()
    {
        PluginName = Name,
        PluginGuid = PluginInformation.Commodity.CommodityManager.Guid,
        PluginVersion = "3.1.3.8174",
        PluginDescription = Description,
        PluginEnabled = true,
        PluginApiVersion = "3.1.3.8174"
    };

    public void OnStartPlugin() => _log.Trace("OnStartPlugin");

    public void OnStopPlugin() => _log.Trace("OnStopPlugin");
}

/*
 * Exposes commodity operations to clients by passing each request to a commodity manager plugin
 * once this handler is ready. Readiness depends on three conditions: the base request handler
 * reporting Initialized, the dependency helper's callback having fired, and the manager being
 * resolvable. The constructor connects both sources of change to the notification support. That
 * support signals initialization once all conditions hold, and its state events are re-raised as
 * this class's own event. Every client method first awaits WaitForStartAsync with the caller's
 * token, then forwards its arguments to the manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using DtpPlugins = Torritix.TechHub.Common.PluginInformation;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Commodity;

[DtpPlugin("{b958ae4e-12bd-4135-afe3-6c4843a093c7}", "Commodity Client Request Handler Plugin",
    "Server side client SDK for Commodity interactions.")]
[DtpPublisher]
[PluginRequires(Id = "{f76b9737-7e3a-482d-9b95-4c6d517bb8b7}", Version = "3.1.3.8174",
    AllowDynamicResolving = true)]
[PluginRequires(Id = "{a9071903-ac2d-4051-9a8f-9e213a3dce96}", Version = "3.1.3.8174",
    AllowDynamicResolving = true)]
[PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}", Version = "3.1.3.8174",
    AllowDynamicResolving = true)]
[PublishedUnelevatedInterface(typeof(IClientRequestHandler))]
[DependencyKnownTypes(typeof(ICommodityManager), typeof(IDataManager))]
public class ClientRequestHandler : BaseClientRequestHandler<IDataManager>, IClientRequestHandler
{
    private const string Name = "Commodity Client Request Handler Plugin";
    private const string LogId = "CdtyCrh";
    private const string Description = "Server side client SDK for Commodity interactions.";

    private bool _baseInitialized;
    private bool _commodityManagerInitialized;
    private readonly InitializationNotificationSupport _notificationSupport;
    private readonly PluginDependencyHelper _pluginHelper;
    /// <summary>
    /// The manager is fetched through the helper on every access rather than cached, so the "ready"
    /// condition and each request see whatever the helper currently returns.
    /// </summary>
    private ICommodityManager _commodityManager => _pluginHelper.GetPlugin<ICommodityManager>();

    public ClientRequestHandler(IAgent agent) : base(LogId)
    {
        // The callback ignores its argument; it only records that the manager dependency
        // initialized, then re-checks all conditions so it can be the last one to complete.
        _pluginHelper = new PluginDependencyHelper(agent, _log, [typeof(ICommodityManager)],
            e =>
            {
                _commodityManagerInitialized = true;
                if (_notificationSupport.InitializationConditionsMet())
                {
                    _notificationSupport.SignalInitialization();
                }
            });

        // Each condition is a lambda, so every check reads the fields' current values rather than
        // values captured at construction.
        _notificationSupport = new InitializationNotificationSupport(this, _log,[
            new InitializationNotificationCondition("Base Class initialized", () => _baseInitialized),
            new InitializationNotificationCondition("Commodity Manager initialized", () => _commodityManagerInitialized),
            new InitializationNotificationCondition("Commodity Manager ready", () => _commodityManager is not null)
        ]);
        // Re-raises the support's state events through this class's public event, keeping the
        // original sender and arguments.
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s,e);

        // Runs on a background task tied to the base token source, so stopping the plugin can
        // cancel it.
        Task.Run(async () =>
        {
            // The base qualifier subscribes to the base class's event, which the event declared
            // further down hides. Subscribing before reading the state means a later transition is
            // still handled.
            base.InitializationStateNotification += (s, e) => OnBaseInitialized(e.CurrentState);

            // If the base was already initialized before the subscription, no event would arrive,
            // so the current state is applied explicitly.
            var state=await base.GetCurrentInitializationStateAsync();
            if (state == InitializationState.Initialized)
            {
                OnBaseInitialized(InitializationState.Initialized);
            }
        }, _tokenSource.Token);
    }

    private void OnBaseInitialized(InitializationState state)
    {
        // Any state other than Initialized clears the flag, so a later base
        // notification can withdraw readiness for future checks.
        _baseInitialized = (state == InitializationState.Initialized);
        // Either this path or the dependency callback may satisfy the last condition, so both
        // perform the same check-then-signal step.
        if (_notificationSupport.InitializationConditionsMet())
        {
            _notificationSupport.SignalInitialization();
        }
    }



    #region IAgentPlugin Implementation

    /// <summary>
    /// The version strings match the versions named in the PluginRequires attributes.
    /// </summary>
    AgentPluginInfo IAgentPlugin.GetAgentPluginInfo()
    {
        return new AgentPluginInfo()
        {
            PluginName = Name,
            PluginGuid = DtpPlugins.Commodity.ClientRequestHandler.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };
    }

    void IAgentPlugin.OnStartPlugin()
    {
        _log.Trace("Starting ClientRequestHandler...");
        // The Disposable's action runs when d leaves scope at the end of the method, logging
        // "Started" after the start trace.
        using var d = new Disposable(() => { _log.Trace("Started ClientRequestHandler."); }, _log);
    }

    void IAgentPlugin.OnStopPlugin()
    {
        _log.Trace("Stopping ClientRequestHandler...");
        using var d = new Disposable(() => { _log.Trace("Stopped ClientRequestHandler."); }, _log);

        // Null-conditional calls make repeated stops harmless after the field is cleared.
        // Cancelling before disposing lets tasks holding the token observe cancellation.
        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;
    }

    #endregion

    #region IInitializationNotificationSupport Implementation
    /// <summary>
    /// Declared with the base event's name and hidden from it; raised only through the notification
    /// support.
    /// </summary>
    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>await _notificationSupport.GetCurrentInitializationStateAsync();

    #endregion

    #region ICommodityClientRequestHandler Implementation

    public async ValueTask<IEnumerable<CommodityInterfaceId>> GetCommodityInterfacesAsync(ClientAppId clientApp,
        CancellationToken ct)
    {
        // Holds the request until the notification support reports start; the caller's token can
        // abort the wait.
        await _notificationSupport.WaitForStartAsync(ct);

        return await _commodityManager.GetCommodityInterfacesAsync(clientApp, ct);
    }


    public async Task<IEnumerable<ItemId>> GetItemsAsync(ClientAppId clientApp,
        CommodityInterfaceId @interface, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        return await _commodityManager.GetItemsAsync(clientApp, @interface, ct);
    }

    public async ValueTask<bool> IsOperationSupportedAsync(
        ClientAppId clientApp, CommodityInterfaceId @interface, ItemId item,
        CommodityOperation operation, string member, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The manager takes member before operation, the reverse of this method's parameter order.
        return await _commodityManager.IsOperationSupportedAsync(clientApp, @interface, item, member, operation, ct);
    }

    public async Task<object> GetPropertyAsync(ClientAppId clientApp,
        CommodityInterfaceId @interface, ItemId item, string property, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        return await _commodityManager.GetPropertyAsync(clientApp, @interface, item, property, ct);
    }

    public async Task SetPropertyAsync(ClientAppId clientApp,
        CommodityInterfaceId @interface, ItemId item, string property, object? value, CancellationToken ct)
    {
        // value may be null and is passed through unchanged.
        await _notificationSupport.WaitForStartAsync(ct);

        await _commodityManager.SetPropertyAsync(clientApp, @interface, item, property, value, ct);
    }

    public async Task<CommodityEventSubscriptionId>
        SubscribeAsync(ClientAppId clientApp, CommodityInterfaceId @interface,
            ItemId item, string eventName, IObserver<EventArgs> observer, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The returned subscription id is the value UnsubscribeAsync expects for the same client,
        // interface and item.
        return await _commodityManager.SubscribeAsync(clientApp, @interface, item, eventName, observer, ct);
    }

    public async Task UnsubscribeAsync(ClientAppId clientApp,
        CommodityInterfaceId @interface, ItemId item, CommodityEventSubscriptionId subscription, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        await _commodityManager.UnsubscribeAsync(clientApp, @interface, item, subscription, ct);
    }



    #endregion
}

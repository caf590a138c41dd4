using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Analytics.AlertManager;

/// <summary>The Alert Manager plugin: its start, its request and subscription stores.</summary>
[DtpPlugin(PluginInformation.Analytics.AlertManager.Id, Name, Description)]
[DtpPublisher]
[PublishedInterface(typeof(IAlertManager))]
public partial class AlertManager
{
    private const string Name = "Alert Manager Plugin";
    private const string Description = "Runs the alerters for the clients' default and custom alerts";

    private enum DatabaseBehavior { Store = 1, DoNotStore }

    private readonly ConcurrentDictionary<SubscriptionKey, List<CustomAlertRequest>> _customAlertRequests = new();
    private readonly KeyedSemaphore<SubscriptionKey> _customAlertRequestsAccess = new();
    private readonly ConcurrentDictionary<SubscriptionKey, Dictionary<ClientAppId, ObserverAndParameters>> _subscriptions = new();

    public AlertManager(IAgent agent)
        : base(agent, "AlertMgr", new ClientAppId(PluginInformation.Analytics.AlertManager.Guid))
    {
    }

    public override AgentPluginInfo GetAgentPluginInfo() => new()
    {
        PluginName = Name,
        PluginGuid = PluginInformation.Analytics.AlertManager.Guid,
        PluginVersion = "3.1.3.8174",
        PluginDescription = Description,
        PluginEnabled = true,
        PluginApiVersion = "3.1.3.8174"
    };

    /// <summary>Applies the default and legacy configuration profiles once the data manager is there.</summary>
    protected override async Task OnDependenciesReadyAsync(CancellationToken ct)
    {
        var datatypeToStateCollection = await ApplyConfigurationProfilesExtension(ct);
        await ApplyConfigurationProfiles(datatypeToStateCollection, ct);
        foreach (var (datatypeId, info) in datatypeToStateCollection.Where(d => d.Value.Metadata != null && d.Value.State is DatatypeState.Enabled or DatatypeState.Running))
        {
            try
            {
                await ApplyConfigurationProfiles(datatypeId, info.State, info.AppId, info.Metadata, ct);
            }
            catch (Exception e)
            {
                _log.Error(e, $"Applying the configuration of datatype {datatypeId}");
            }
        }
    }

    /// <inheritdoc/>
    public async Task<CustomAlertRequestId> RegisterCustomRealtimeAlertRequestAsync(CustomAlertRequestData customAlertRequest, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        return await RegisterCustomRealtimeAlertRequestInternalAsync(customAlertRequest, DatabaseBehavior.Store, ct);
    }

    /// <summary>Cancels the client's request with this id (under its datatype and item).</summary>
    private async Task RemoveCustomAlertRequestAsync(ClientAppId clientAppId, CustomAlertRequestId requestId, CancellationToken ct)
    {
        var request = _customAlertRequests.Values.SelectMany(r => r.ToList()).First(r => r.RequestId == requestId);
        await CancelCustomAlertRequestAsync(clientAppId, request.DatatypeId, request.ItemId, ct);
    }

    private Task SubscribeForAlertsInternalAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IAlertParameters parameters, IObserver<IAlertDatatypeItem> observer, CancellationToken ct)
    {
        var metadata = GetMetadata(datatypeId);
        ThrowIfDisabledDatatype(datatypeId, GetDatatypeStateInternal(datatypeId));
        var observers = _subscriptions.GetOrAdd(new SubscriptionKey(datatypeId, itemId), _ => new());
        lock (observers)
        {
            observers[clientAppId] = new ObserverAndParameters(observer, parameters);
        }

        _log.Info($"Client {clientAppId} subscribed to {metadata.Name} alerts");
        return Task.CompletedTask;
    }

    private Task UnsubscribeFromAlertsInternalAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        if (!_subscriptions.TryGetValue(new SubscriptionKey(datatypeId, itemId), out var observers) || !observers.Remove(clientAppId))
        {
            throw new KeyNotFoundException($"Client {clientAppId} is not subscribed to datatype {datatypeId}");
        }

        return Task.CompletedTask;
    }

    private Task<List<(SubscriptionKey, Dictionary<ClientAppId, ObserverAndParameters>)>> GetObserversToRemoveAsync(ClientAppId clientAppId, CancellationToken ct)
        => Task.FromResult(_subscriptions.Where(s => s.Value.ContainsKey(clientAppId)).Select(s => (s.Key, s.Value)).ToList());

    /// <summary>A client's custom alert request held in memory until it is cancelled or expires.</summary>
    private sealed class CustomAlertRequest
    {
        private readonly CustomAlertRequestData _data;
        private readonly IDtpLog _log;
        private readonly CancellationTokenSource _expiry = new();

        public CustomAlertRequest(CustomAlertRequestData data, IDtpLog log)
        {
            _data = data;
            _log = log;
        }

        public CustomAlertRequestId RequestId => _data.RequestId;
        public ClientAppId ClientAppId => _data.ClientAppId;
        public DatatypeId DatatypeId => _data.DatatypeId;
        public ItemId ItemId => _data.ItemId;
        public IAlertParameters? Parameters => _data.Parameters;
        public DateTimeOffset Expires => _data.Expires;

        /// <summary>Calls back once the request's duration has passed (never for an infinite one).</summary>
        public void WatchExpiry(Func<CustomAlertRequest, Task> expired)
        {
            if (_data.Duration == Timeout.InfiniteTimeSpan)
            {
                return;
            }

            _ = Task.Delay(_data.Duration, _expiry.Token).ContinueWith(t => expired(this), _expiry.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public void Stop()
        {
            _log.Trace($"Stopped watching request {RequestId}");
            _expiry.Cancel();
        }
    }
}

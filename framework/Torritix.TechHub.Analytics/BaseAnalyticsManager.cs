using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Analytics;

/// <summary>
/// What the alert and analysis managers share: the metadata of the started analytics plugins (alerters or analyzers),
/// their datatypes' states kept in memory and in the analytics data manager, and the start that waits for that manager.
/// </summary>
public abstract class BaseAnalyticsManager<TPlugin, TMetadata> : IAgentPlugin, IInitializationNotificationSupport
    where TPlugin : class, IMetadataProducer<TMetadata>
    where TMetadata : IDatatypeMetadata
{
    protected readonly IAgent _agent;
    protected readonly IDtpLog _log;
    protected readonly CancellationTokenSource _tokenSource = new();
    protected readonly InitializationNotificationSupport _notificationSupport;
    /// <summary>The app the default configuration profile's requests are made for.</summary>
    protected readonly ClientAppId _defaultAppId;
    protected IDataManager? _analyticsDm;

    private readonly ConcurrentDictionary<DatatypeId, TMetadata> _metadata = new();
    private readonly ConcurrentDictionary<DatatypeId, DatatypeState> _datatypeStates = new();
    private int _started;

    protected BaseAnalyticsManager(IAgent agent, string logId, ClientAppId defaultAppId)
    {
        _agent = agent;
        _log = DtpLog.Create(logId);
        _defaultAppId = defaultAppId;
        _notificationSupport = new InitializationNotificationSupport(this, _log, [new InitializationNotificationCondition("Analytics data manager", () => _analyticsDm != null)]);
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification?.Invoke(s, e);
        _agent.PluginManager.PluginsStarted += (_, e) => _ = OnPluginsStartedAsync(e.ChangedPlugins);
    }

    /// <summary>The metadata of every datatype the started plugins produce.</summary>
    public IEnumerable<TMetadata> AvailableDatatypeMetadata => _metadata.Values;

    private async Task OnPluginsStartedAsync(IEnumerable<IFrameworkPlugin> plugins)
    {
        try
        {
            var dataManagerArrived = _analyticsDm == null && (_analyticsDm = plugins.OfType<IDataManager>().FirstOrDefault()) != null;
            var added = plugins.OfType<TPlugin>().SelectMany(p => p.GetDatatypeMetadata()).Where(m => _metadata.TryAdd(m.DatatypeId, m)).ToList();
            if (_analyticsDm == null)
            {
                return;
            }

            foreach (var metadata in dataManagerArrived ? _metadata.Values.ToList() : added)
            {
                await _analyticsDm.SaveIfNotFoundDatatypeStateAsync(metadata.DatatypeId, metadata.Name, metadata.Version, metadata.DefaultState, _tokenSource.Token);
                _datatypeStates[metadata.DatatypeId] = await _analyticsDm.LoadDatatypeStateAsync(metadata.DatatypeId, _tokenSource.Token);
            }

            if (_notificationSupport.InitializationConditionsMet() && Interlocked.Exchange(ref _started, 1) == 0)
            {
                await OnDependenciesReadyAsync(_tokenSource.Token);
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception e)
        {
            _log.Error(e, "Failed to take in the started plugins");
        }
    }

    /// <summary>Runs once the analytics data manager is there, before callers are let in.</summary>
    protected virtual Task OnDependenciesReadyAsync(CancellationToken ct) => Task.CompletedTask;

    protected TMetadata GetMetadata(DatatypeId datatypeId)
        => _metadata.TryGetValue(datatypeId, out var metadata) ? metadata : throw new KeyNotFoundException($"No metadata for datatype {datatypeId}");

    protected DatatypeState GetDatatypeStateInternal(DatatypeId datatypeId)
        => _datatypeStates.TryGetValue(datatypeId, out var state) ? state : GetMetadata(datatypeId).DefaultState;

    protected void ThrowIfDisabledDatatype(DatatypeId datatypeId, DatatypeState state)
    {
        if (state is DatatypeState.Disabled or DatatypeState.NotSupported or DatatypeState.NotSupportedOnHardware)
        {
            throw new DtpException($"Datatype {datatypeId} is {state}");
        }
    }

    /// <summary>Keeps the datatype's new state and stores it with the analytics data manager.</summary>
    protected async Task SetDatatypeStateInternalAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct)
    {
        var metadata = GetMetadata(datatypeId);
        _log.Info($"Datatype {metadata.Name} goes to {state} ({role})");
        _datatypeStates[datatypeId] = state;
        if (_analyticsDm != null && !await _analyticsDm.UpdateDatatypeStateAsync(datatypeId, state, ct))
        {
            await _analyticsDm.SaveIfNotFoundDatatypeStateAsync(datatypeId, metadata.Name, metadata.Version, state, ct);
        }
    }

    protected void ValidateDataManagerDependency()
    {
        if (_analyticsDm == null)
        {
            throw new InsufficientAnalyticsDependenciesException(nameof(IDataManager));
        }
    }

    protected CancellationTokenSource LinkToken(CancellationToken ct) => CancellationTokenSource.CreateLinkedTokenSource(ct, _tokenSource.Token);

    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

    public abstract AgentPluginInfo GetAgentPluginInfo();

    public virtual void OnStartPlugin() => _log.Trace("OnStartPlugin");

    public virtual void OnStopPlugin() => _tokenSource.Cancel();
}

using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;

/// <summary>
/// Base of a plugin that gathers the datatype metadata of the started plugins of one kind (collectors ...), and that
/// starts its work once the plugins it shares its initialization with (its dependencies) are initialized.
/// </summary>
public abstract class BaseMetadataAggregator<TPlugin, TMetadata> : IMetadataAggregator<TMetadata>
    where TPlugin : class, IMetadataProducer<TMetadata>
    where TMetadata : class, IDatatypeMetadata
{
    protected readonly IAgent _agent;
    protected readonly IDtpLog _log;
    protected readonly DebugEx DebugEx;
    /// <summary>The initialization state shared with the dependencies: Initialized once every one of them is.</summary>
    protected readonly SharedInitializationState _initializationStateAccessor = new();

    private readonly PluginDependencyHelper _dependencies;
    private readonly ConcurrentDictionary<DatatypeId, TMetadata> _metadata = new();

    protected BaseMetadataAggregator(IAgent agent, string logId, params Type[] dependencies)
    {
        _agent = agent;
        _log = DtpLog.Create(logId);
        DebugEx = new DebugEx(_log);
        _dependencies = new PluginDependencyHelper(agent, _log, dependencies, e => _initializationStateAccessor.Set(this, e.CurrentState));
    }

    /// <summary>The started plugins whose metadata is registered.</summary>
    public List<TPlugin> StartedPlugins { get; private set; } = [];

    /// <summary>The metadata of every datatype the registered plugins produce.</summary>
    public IEnumerable<TMetadata> AvailableDatatypeMetadata => _metadata.Values;

    /// <summary>A dependency once it is initialized, else null.</summary>
    protected T? GetDependency<T>() where T : class => _dependencies.GetPlugin<T>();

    protected void AddSharedInitializationToMonitor(EventHandler<InitializationStateEventArgs> handler)
        => _initializationStateAccessor.Changed += handler;

    /// <summary>Takes in the plugins and the metadata of their datatypes, stamped with the producing plugin.</summary>
    protected void RegisterPluginsAndMetadata(List<TPlugin> plugins)
    {
        StartedPlugins = plugins;
        foreach (var plugin in plugins)
        {
            var info = (plugin as IAgentPlugin)?.GetAgentPluginInfo();
            foreach (var metadata in plugin.GetDatatypeMetadata())
            {
                if (info != null)
                {
                    metadata.PluginId = info.PluginGuid;
                    metadata.PluginVersion = Version.TryParse(info.PluginVersion, out var version) ? version : metadata.PluginVersion;
                }

                if (!_metadata.TryAdd(metadata.DatatypeId, metadata))
                {
                    _log.Warning($"Datatype {metadata.Name} ({metadata.DatatypeId}) is claimed by more than one plugin");
                }
            }
        }
    }

    /// <summary>The metadata of the datatype, or null when no registered plugin produces it.</summary>
    protected TMetadata? GetMetadata(DatatypeId datatypeId) => _metadata.TryGetValue(datatypeId, out var metadata) ? metadata : null;

    public ValueTask<TMetadata> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct)
        => ValueTask.FromResult(GetMetadata(datatypeId) ?? throw new ArgumentException($"No datatype with ID {datatypeId} is defined.", nameof(datatypeId)));

    public ValueTask<IEnumerable<TMetadata>> GetAllDatatypeMetadataAsync(CancellationToken ct)
        => ValueTask.FromResult<IEnumerable<TMetadata>>(_metadata.Values.ToList());

    /// <summary>An initialization state that tells its changes.</summary>
    protected sealed class SharedInitializationState
    {
        private InitializationState _state = InitializationState.NotInitialized;

        public event EventHandler<InitializationStateEventArgs>? Changed;

        public ValueTask<InitializationState> GetValueAsync() => ValueTask.FromResult(_state);

        internal void Set(object sender, InitializationState state)
        {
            _state = state;
            Changed?.Invoke(sender, new InitializationStateEventArgs(state));
        }
    }
}

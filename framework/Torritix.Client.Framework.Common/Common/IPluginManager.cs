using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Finds the plugins of an agent by the interfaces they publish, by type or by id, and tells when plugins
    /// start and stop.
    /// </summary>
    public interface IPluginManager
    {
        /// <summary>
        /// Raised after a set of plugins has started; <see cref="PluginStateChangedEventArgs.ChangedPlugins"/> holds them.
        /// </summary>
        event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        /// <summary>
        /// Raised after a set of plugins has stopped.
        /// </summary>
        event EventHandler<PluginsStoppedEventArgs> PluginsStopped;

        /// <summary>
        /// Raised after a set of plugins has been created, before they start (hosts with a load stage, the console).
        /// </summary>
        event EventHandler<PluginsLoadedEventArgs> PluginsLoaded { add { } remove { } }

        IFrameworkPlugin FindPluginByType(Type type, PluginResolution resolution = PluginResolution.Default);

        T FindPluginByType<T>(PluginResolution resolution = PluginResolution.Default);

        List<IFrameworkPlugin> FindPluginsByType(Type type, PluginResolution resolution = PluginResolution.Default);

        List<T> FindPluginsByType<T>(PluginResolution resolution = PluginResolution.Default)
            => FindPluginsByType(typeof(T), resolution)?.OfType<T>().ToList();

        Task<T> FindPluginByTypeAsync<T>(PluginResolution resolution = PluginResolution.Default);

        Task<List<IFrameworkPlugin>> FindPluginsByTypeAsync(Type type, PluginResolution resolution = PluginResolution.Default);

        IFrameworkPlugin FindPluginByGuid(Guid id);

        IFrameworkPlugin FindPluginById(string id) => FindPluginByGuid(new Guid(id));

        Task<IFrameworkPlugin> FindPluginByIdAsync(string id) => Task.FromResult(FindPluginById(id));

        AgentPluginInfo GetPluginInfo(IFrameworkPlugin plugin);
    }
}

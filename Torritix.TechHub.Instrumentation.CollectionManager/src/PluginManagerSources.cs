using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginSource;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

/// <summary>
/// The agent of the DTP service loads and starts the plugins of its wildcards itself (the collectors among them): the
/// plugins of a source are those it loaded from the source's files, and they are started by it.
/// </summary>
internal static class PluginManagerSources
{
    public static List<IFrameworkPlugin> LoadPluginsFromSources<T>(this IPluginManager pluginManager, params IPluginSource[] sources)
    {
        var files = sources.SelectMany(s => s.Assemblies).Select(f => f.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return pluginManager.FindPluginsByType(typeof(T), PluginResolution.LoadedInThisSubAgentOnly)
                            .Where(p => files.Contains(Path.GetFileName(p.GetType().Assembly.Location)))
                            .ToList();
    }

    public static List<IFrameworkPlugin> StartPlugins(this IPluginManager pluginManager, List<IFrameworkPlugin> plugins)
        => plugins.Intersect(pluginManager.FindPluginsByType(typeof(IFrameworkPlugin), PluginResolution.OnlyStarted)).ToList();
}

using Torritix.Client.Framework.Common;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Extensions for the <see cref="IPluginManager"/> interface.
    /// </summary>
    public static class PluginManagerExtensions
    {
        /// <summary>
        /// Finds all plugins of a given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pluginManager"></param>
        /// <returns></returns>
        public static List<T> FindPlugins<T>(this IPluginManager pluginManager)
        {
            // The lookup is by exact typeof(T), so T should be the same type the plugins were
            // registered under.
            List<IFrameworkPlugin> plugins = pluginManager.FindPluginsByType(typeof(T));
            // A null result from the manager gives null, not an empty list; Cast throws
            // InvalidCastException if any plugin is not a T.
            return plugins?.Cast<T>().ToList();
        }

        /// <summary>
        /// Finds a plugin of a given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pluginManager"></param>
        /// <returns></returns>
        public static T FindPlugin<T>(this IPluginManager pluginManager)
        {
            // A missing plugin gives null for reference types; if T is a value type, or the plugin
            // found is not a T, the cast throws.
            return (T)pluginManager.FindPluginByType(typeof(T));
        }
    }
}

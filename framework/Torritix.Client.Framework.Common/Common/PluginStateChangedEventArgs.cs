using System;
using System.Collections.Generic;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The plugins whose state changed, and the plugin manager that holds them.
    /// </summary>
    public class PluginStateChangedEventArgs : EventArgs
    {
        public PluginStateChangedEventArgs(IPluginManager pluginManager, IReadOnlyList<IFrameworkPlugin> changedPlugins)
        {
            PluginManager = pluginManager;
            ChangedPlugins = changedPlugins;
        }

        public IPluginManager PluginManager { get; }

        public IReadOnlyList<IFrameworkPlugin> ChangedPlugins { get; }
    }

    public class PluginsStartedEventArgs : PluginStateChangedEventArgs
    {
        public PluginsStartedEventArgs(IPluginManager pluginManager, IReadOnlyList<IFrameworkPlugin> changedPlugins)
            : base(pluginManager, changedPlugins)
        {
        }
    }

    public class PluginsStoppedEventArgs : PluginStateChangedEventArgs
    {
        public PluginsStoppedEventArgs(IPluginManager pluginManager, IReadOnlyList<IFrameworkPlugin> changedPlugins)
            : base(pluginManager, changedPlugins)
        {
        }
    }

    public class PluginsLoadedEventArgs : PluginStateChangedEventArgs
    {
        public PluginsLoadedEventArgs(IPluginManager pluginManager, IReadOnlyList<IFrameworkPlugin> changedPlugins)
            : base(pluginManager, changedPlugins)
        {
        }
    }
}

using System;
using Torritix.Client.Framework.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.UnifiedAgent.RemotePlugin.Common
{
    /// <summary>
    /// The base of the plugins a remote client generates for the plugins the agent publishes.
    /// </summary>
    public abstract class BaseDynamicPlugin : IFrameworkPlugin
    {
        protected IUnifiedAgentConfig _UnifiedAgentConfig;

        protected BaseDynamicPlugin(IPluginManager pluginManager, string dataDirectory, Func<string, ILog> createLog, string fileVersion)
        {
            PluginManager = pluginManager;
            DataDirectory = dataDirectory;
            FileVersion = fileVersion;
            Log = createLog("DynPlgn");
        }

        protected IPluginManager PluginManager { get; }

        protected ILog Log { get; }

        public string DataDirectory { get; }

        public string FileVersion { get; }

        public virtual void OnStartPlugin() => Log?.Info($"{GetType().Name} {FileVersion} started");

        public virtual void OnStopPlugin() => Log?.Info($"{GetType().Name} stopped");
    }
}

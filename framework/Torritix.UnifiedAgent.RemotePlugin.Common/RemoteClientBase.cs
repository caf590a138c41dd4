using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.Common;
using Torritix.UnifiedAgent.RemotePlugin.Interfaces;

namespace Torritix.UnifiedAgent.RemotePlugin.Common
{
    /// <summary>
    /// A host's client of the Unified Agent's published plugins. The pipe transport to the agent (AgentDeets'
    /// pipe names) is not part of this tree: the client reaches the agent's plugin management where its own plugin
    /// manager resolves it, and generates a dynamic plugin of <typeparamref name="T"/> for each published plugin.
    /// </summary>
    public abstract class RemoteClientBase<T> : IDisposable
    {
        protected IApplicationSettings ApplicationSettings { get; set; }

        protected ILog Logger { get; set; }

        protected IPluginManager PluginManager { get; set; }

        protected IUnifiedAgentConfig UnifiedAgentConfig { get; set; }

        protected IUnifiedAgentSettings UnifiedAgentSettings { get; set; }

        protected AgentDeets AgentDeets { get; set; }

        protected IPluginManagement PluginManagement { get; private set; }

        protected bool IsDisposed { get; private set; }

        public IReadOnlyList<Type> DynamicPluginTypes { get; private set; } = Array.Empty<Type>();

        public void Start()
        {
            PluginManagement = PluginManager.FindPluginByType(typeof(IPluginManagement), PluginResolution.StartIfNeeded) as IPluginManagement;
            if (PluginManagement == null)
            {
                Logger?.Error($"RemoteClientBase - the agent's plugin management is not reachable for {AgentDeets?.Name}");
                return;
            }

            DynamicPluginTypes = CreateDynamicPluginGenerator().Generate();
            Logger?.Info($"RemoteClientBase - {DynamicPluginTypes.Count} dynamic plugins of {typeof(T).Name} generated");
        }

        protected abstract DynamicPluginGenerator CreateDynamicPluginGenerator();

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;

namespace Torritix.UnifiedAgent.RemotePlugin.Interfaces
{
    /// <summary>
    /// The agent's plugin management as its remote clients see it: the plugins it publishes.
    /// </summary>
    public interface IPluginManagement : IFrameworkPlugin
    {
        IReadOnlyList<PublishedPluginInfo> PublishedPlugins { get; }
    }

    public class PublishedPluginInfo
    {
        public Guid PluginId { get; set; }

        public string Name { get; set; }

        public string FileVersion { get; set; }
    }
}

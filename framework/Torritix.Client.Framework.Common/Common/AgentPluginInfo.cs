using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The identity of an agent plugin.
    /// </summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }

        public Guid PluginGuid { get; set; }

        public string PluginVersion { get; set; }

        public string PluginApiVersion { get; set; }

        public string PluginDescription { get; set; }

        /// <summary>
        /// A disabled plugin is created but not started.
        /// </summary>
        public bool PluginEnabled { get; set; } = true;

        /// <summary>
        /// The plugin id as its [Plugin] attribute writes it.
        /// </summary>
        public string Id => PluginGuid.ToString("B");

        public string Name => PluginName;
    }
}

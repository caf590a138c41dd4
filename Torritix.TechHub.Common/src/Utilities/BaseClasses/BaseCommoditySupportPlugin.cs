using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// A commodity support hosted by the agent as a plugin: the agent's start and stop reach
    /// <see cref="BaseCommoditySupport"/>'s OnPluginStart and OnPluginStop.
    /// </summary>
    public abstract class BaseCommoditySupportPlugin : BaseCommoditySupport, IAgentPlugin
    {
        protected BaseCommoditySupportPlugin(string logId) : base(logId)
        {
        }

        public AgentPluginInfo GetAgentPluginInfo()
        {
            PluginAttribute plugin = GetType().GetCustomAttribute<PluginAttribute>();
            return new AgentPluginInfo
            {
                PluginName = plugin?.Name ?? GetType().Name,
                PluginGuid = plugin?.Id ?? Guid.Empty,
                PluginVersion = plugin?.Version,
                PluginApiVersion = plugin?.Version,
                PluginDescription = plugin?.Description,
                PluginEnabled = true
            };
        }

        public void OnStartPlugin() => OnPluginStart();

        public void OnStopPlugin() => OnPluginStop();
    }
}

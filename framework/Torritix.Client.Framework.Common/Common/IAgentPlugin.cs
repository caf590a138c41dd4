namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A plugin the agent starts and stops.
    /// </summary>
    public interface IAgentPlugin : IFrameworkPlugin
    {
        /// <summary>
        /// Describes the plugin to the agent.
        /// </summary>
        AgentPluginInfo GetAgentPluginInfo();

        /// <summary>
        /// Called by the agent, in dependency order, when the plugin is to start.
        /// </summary>
        void OnStartPlugin();

        /// <summary>
        /// Called by the agent, in reverse start order, when the plugin is to stop.
        /// </summary>
        void OnStopPlugin();
    }
}

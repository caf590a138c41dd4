using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Extensions for the <see cref="Agent"/> class.
    /// </summary>
    public static class AgentExtensions
    {
        /// <summary>
        /// Call this from a DCF agent to start it. Without this the agent will not find any plugins.
        /// </summary>
        /// <param name="agent">The agent should be the one you got from Plugin.Initialize(IAgent agent)
        /// cast to an Agent class. This is so we can avoid exposing PluginManager in the IAgent interface.</param>
        public static void Start(this Agent agent)
        {
            // The current agent is set before the thread starts, so code on that thread can
            // already read it.
            AgentInstance.Current = agent;
            agent.StartThread();
        }

        /// <summary>
        /// Stops the agent.
        /// </summary>
        /// <param name="agent">The agent to stop.</param>
        public static void Stop(this Agent agent)
        {
            // AgentInstance.Current is left pointing at this agent after it stops.
            agent.StopThread();
        }
    }
}

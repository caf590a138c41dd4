using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Extensions for the <see cref="IAgent"/> interface.
    /// </summary>
    public static class IAgentExtensions
    {
        /// <summary>
        /// Call this from a DCF agent to cause it to block until it is shut down.
        /// </summary>
        /// <param name="agent"></param>
        public static void Run(this IAgent agent)
        {
            // Set before blocking, because RunAndBlock does not return until shutdown.
            AgentInstance.Current = agent;
            agent.RunAndBlock();
        }

        /// <summary>
        /// Registers for DCF event <c>C6A8D545-C650-4833-AEE1-354CD8F89116</c> and causes the
        /// agent to shutdown when the event is triggered.
        /// </summary>
        /// <param name="agent"></param>
        public static void RegisterForShutdown(this IAgent agent)
        {
            // The handler captures this agent, so the event stops this particular agent and not
            // whichever one is current at that time.
            agent.RegisterForEvent("{C6A8D545-C650-4833-AEE1-354CD8F89116}", (s, e) => agent.StopAgent());
        }

        /// <summary>
        /// Creates a remote plugin proxy. This is the generic way to invoke other DCF plugins.
        /// </summary>
        /// <typeparam name="T">The type of plugin to invoke. Any plugin that should be invoked externally
        /// should have an interface, and that is what should be specified here. </typeparam>
        /// <param name="agent"></param>
        /// <returns>Provides an instance of the <typeparamref name="T"/>.</returns>
        public static T Create<T>(this IAgent agent)
        {
            // The proxy starts looking for the plugin at once and waits for it lazily on each
            // call.
            return RemotePluginProxy.Create<T>(agent);
        }
    }
}

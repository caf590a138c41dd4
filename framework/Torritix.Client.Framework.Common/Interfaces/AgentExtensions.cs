namespace Torritix.Client.Framework.Interfaces
{
    public static class AgentExtensions
    {
        /// <summary>
        /// The agent's identity: its product name and unique id.
        /// </summary>
        public static string Identification(this IAgent agent)
            => $"{agent.AgentConfig?.ProductName}:{agent.AgentConfig?.UniqueAgentGuid}";
    }
}

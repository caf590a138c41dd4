using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The agent of this process, for code that is not handed one. An agent sets itself here when it starts.
    /// </summary>
    public static class AgentInstance
    {
        public static IAgent Current { get; set; }
    }
}

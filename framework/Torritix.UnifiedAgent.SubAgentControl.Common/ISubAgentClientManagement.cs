using System;
using Torritix.Client.Framework.Common;

namespace Torritix.UnifiedAgent.SubAgentControl.Common
{
    /// <summary>
    /// A sub-agent manager (SACM): asks the sub-agents it manages to stop.
    /// </summary>
    public interface ISubAgentClientManagement : IFrameworkPlugin
    {
        event EventHandler<SubAgentControlDeets> SacmStopEvent;
    }

    /// <summary>
    /// Which sub-agent a manager's request is for.
    /// </summary>
    public class SubAgentControlDeets : EventArgs
    {
        public Guid SubAgentId { get; set; }
    }
}

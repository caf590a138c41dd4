using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.UnifiedAgent.SubAgentControl.Interfaces
{
    /// <summary>
    /// Starts the registered sub-agents (per-user ones in the user's session) and tells whether they run.
    /// </summary>
    public interface ISubAgentControl : IFrameworkPlugin
    {
        Task<bool> IsSubAgentRegisteredAsync(Guid subAgentId);

        Task<bool> IsSubAgentRunningAsync(Guid subAgentId);

        Task<bool> StartSubAgentAsync(Guid subAgentId);
    }
}

using System;
using System.Collections.Generic;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// The configuration of a host joined to the Unified Agent: the plugins it publishes to it.
    /// </summary>
    public interface IUnifiedAgentConfig
    {
        List<Guid> PluginsToPublish { get; }
    }

    /// <summary>
    /// A console joined to the Unified Agent: whether its start triggers the agent's ecosystem.
    /// </summary>
    public interface IUnifiedAgentConsoleConfig : IUnifiedAgentConfig
    {
        bool TriggerEcosystemOnStart { get; }
    }
}

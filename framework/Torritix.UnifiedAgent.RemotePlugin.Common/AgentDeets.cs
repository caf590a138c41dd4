using System;

namespace Torritix.UnifiedAgent.RemotePlugin.Common
{
    /// <summary>
    /// Who a remote client is to the agent: its id and name, process and session, and the pipes it answers on.
    /// </summary>
    public class AgentDeets
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string PeerPipeName { get; set; }

        public string PeerPipeNameUnelevated { get; set; }

        public int ProcessId { get; set; }

        public int SessionId { get; set; }

        public bool Elevated { get; set; }

        public bool TriggerEcosystemOnStart { get; set; }

        public string RPMVersion { get; set; }

        public override string ToString()
            => $"{Name} ({Id}) process {ProcessId} session {SessionId} elevated {Elevated} pipes {PeerPipeName}/{PeerPipeNameUnelevated} trigger {TriggerEcosystemOnStart} RPM {RPMVersion}";
    }
}

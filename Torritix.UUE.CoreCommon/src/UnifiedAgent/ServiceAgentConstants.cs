/*
 * Identifiers for the thick-client sub-agent: client app id, product and service names, agent and
 * process-mutex GUIDs, and a 120-second initialization timeout, which is separate from the
 * three-minute timeout SubAgentStatusCheckHelper uses.
 */
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;

namespace Torritix.UUE.CoreCommon.UnifiedAgent
{
    public static class ServiceAgentConstants
    {
        public static readonly ClientAppId DtpClientId = new ClientAppId("{00000000-0000-0000-0000-000000000000}");
        public const string ProductName = "Torritix.UCA.ThickClient.SubAgent";

        public static readonly Guid AgentGuid = new Guid("{2CA30ABF-30E5-4324-AD73-67EEE9124086}");
        public static readonly Guid ProcessMutexGuid = new Guid("{C137F13A-D11E-46AA-8555-F5B656DC298F}");
        public const string ServiceName = "Torritix.UCA.ThickClient.SubAgent";
        public static readonly TimeSpan InitializationTimeout = TimeSpan.FromSeconds(120);
    }
}

using System;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.TechHub.Service
{
    /// <summary>
    /// The DTP service: one Unified Agent running the TechHub plugins found beside this program,
    /// until Ctrl+C, SIGTERM or the agent's stop call.
    /// </summary>
    internal static class Program
    {
        private static readonly Guid AgentGuid = new("f3a4c7e2-5d1b-4c8e-9a57-2b6d0e4f8c13");
        private static readonly Guid UserProcessMutexGuid = new("0c9e1b7a-3f52-4d86-b1e4-7a28c5d96f40");

        internal static readonly string[] PluginWildcards =
        [
            "Torritix.TechHub.DataManager.*.dll",
            "Torritix.TechHub.*.DataManager.dll",
            "Torritix.TechHub.*.ClientRequestHandler.dll",
            "Torritix.TechHub.Instrumentation.CollectionManager.dll",
            "Torritix.TechHub.Commodity.Manager.dll",
            "Torritix.TechHub.Analytics.AlertManager.dll",
            "Torritix.TechHub.Plugins.*.dll",
            "Torritix.TechHub.Client.*.dll",
            "Torritix.TechHub.Transmission.dll",
            "Torritix.RENLABEX.PrivacyPlugin.dll",
            "Torritix.RENLABEX.PlatinumClient.dll",
            "Torritix.Client.Framework.Plugin.DeviceManager.dll",
            "Torritix.RENLABEX.Orchestration.dll",
            "Torritix.Client.Framework.Plugin.TelemetryConsent.dll",
            "Torritix.Client.Framework.Plugin.Scheduler.dll"
        ];

        private static void Main(string[] args)
        {
            new UnifiedAgentConfigWindows(AgentGuid, UserProcessMutexGuid)
            {
                ProductName = "DTP",
                ServiceName = "DTP",
                AgentDataDirectory = KnownFolders.TorritixTechHubPlatform,
                LogRootFolder = KnownFolders.Logs,
                PluginWildcards = PluginWildcards
            }.RunAgent(args);
        }
    }
}

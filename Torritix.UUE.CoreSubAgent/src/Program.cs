/*
 * Builds the configuration for a Windows service agent and then runs that agent. Main fills a
 * UnifiedAgentConfigWindows with the product and service identity, log naming, plugin file
 * patterns, restart and start-mode behaviour, and unelevated execution. It then adds the plugin
 * ids to publish and the accepted certificate hashes. Only after that does it construct the Agent
 * and call RunAndBlock. The only step after RunAndBlock is disposal through the using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using LogFile = Torritix.Client.Framework.Common.LogFile;
using Torritix.UUE.CoreSubAgent.Video;
using Torritix.UnifiedAgent.Common;

namespace Torritix.UUE.CoreSubAgent
{
    [SupportedOSPlatform("windows")]
    [ExcludeFromCodeCoverage]
    internal class Program
    {
        private const string ProductName = "UUE Components";
        private const string ServiceName = "UUEComponents";

        private static readonly Guid UniqueAgentGuid = new Guid("{6D89D729-C42A-45E3-920B-8480891DC182}");
        /// <summary>
        /// The same mutex GUID goes both to the constructor and to the UserProcessMutexGuid
        /// property in the initializer, so the two always agree.
        /// </summary>
        private static readonly Guid UserProcessMutexGuid = new Guid("{61542B8B-42A3-4F53-ACDC-567809ED7E99}");

        private static void Main(string[] args)
        {
            // Valid plugin signing certificate hashes
            byte[] PLUGIN_HASH_PRIMARY = new byte[] { 0x96, 0x9e, 0x60, 0xe0, 0x79, 0xb0, 0x5f, 0x8c, 0xf4, 0x18, 0x77, 0xc5, 0x2d, 0x01, 0x8a, 0x4c, 0xa6, 0x59, 0x6f, 0x5f };
            byte[] PLUGIN_HASH_SECONDARY = new byte[] { 0xf9, 0xe6, 0x84, 0x79, 0x54, 0xb7, 0x29, 0x0c, 0x30, 0xb1, 0x61, 0xa1, 0xb1, 0xde, 0x14, 0x67, 0xc3, 0x24, 0x63, 0x38 };

            // The executing assembly supplies ProductVersion through its file version resource, so
            // the reported version follows the built file rather than a constant.
            Assembly assembly = Assembly.GetExecutingAssembly();

            // LogPrefixName strips the spaces from ProductName, so "UUE Components" becomes
            // "UUEComponents", the same text as ServiceName.
            UnifiedAgentConfigWindows agentConfig = new UnifiedAgentConfigWindows(UniqueAgentGuid, UserProcessMutexGuid)
            {
                ProductName = ProductName,
                ProductVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion,
                ServiceName = ServiceName,
                StopAgentOnShutdown = true,
                LogFileScheme = LogFile.RolloverScheme.DateAndTimeStamp,
                LogPrefixName = ProductName.Replace(" ", String.Empty),

                // Filenames to load as plugins when Agent is executed in a mode to load all plugins
                PluginWildcards = new string[]
                {
                    "Torritix.Client.Framework.Plugin.*.dll",
                    "Torritix.UnifiedAgent.*.dll",
                    "DtpProxyPlugin.dll",
                    "Torritix.TechHub.Instrumentation.Sdk.dll",
                    "Torritix.TechHub.Analytics.Sdk.dll",
                    "Titan.*.dll"
                },

                UserProcessMutexGuid = UserProcessMutexGuid,

                FailureRecoveryAction = FailureAction.Restart,  // If Agent process disappears, restart it

                // Specify that the Agent service starts automatically
                StartMode = ServiceStartMode.Automatic,

                // Agent supports running plugins without elevated privilege for unelevated tasks such as UI and user interaction.
                AllowUnelevatedExecution = true
            };

            // The fourth GUID is the same as VideoServicePlugin's PluginId, which puts that plugin
            // in the published list.
            agentConfig.PluginsToPublish = new List<Guid>() { new Guid("{0171C790-0D98-47B5-9344-9E5265F832AD}"),
                                                              new Guid("{3CA809AA-C1C1-421B-B2BC-4E74564D9379}"),
                                                              new Guid("{57DE4E9E-D516-483A-9993-2DC7F9B7B81E}"),
                                                              new Guid("{4A474A0C-C7AB-4663-BE5D-4A7AB0AD77E1}"),
                                                              new Guid("{01393c0e-6baf-4ac6-9243-72ab5352da14}") };
            
            // Both 20-byte hash arrays are set after the initializer, so ValidCertificateHashes
            // holds exactly two entries.
            agentConfig.ValidCertificateHashes = new[] {
                PLUGIN_HASH_PRIMARY,
                PLUGIN_HASH_SECONDARY,
            };

            // The using block disposes the agent whether RunAndBlock returns normally or throws.
            using (Agent agent = new Agent(agentConfig))
            {
                agent.RunAndBlock();
            }
        }
    }
}

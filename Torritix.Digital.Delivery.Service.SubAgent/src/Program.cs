/*
 * Starts a Windows service agent. Main builds a configuration with GetUnifiedAgentConfig, hands it
 * to an Agent and blocks in RunAndBlock, then disposes the agent once that call returns. The
 * configuration sets the identity GUIDs, service behaviour, plugin file patterns, one published
 * plugin GUID and the accepted certificate thumbprints. It also creates the data directory before
 * the configuration is returned. If building the configuration throws, the message is printed and
 * the Agent constructor receives null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.LogFile;
using Torritix.D3.Core;
using Torritix.D3.Core.Helpers;
using Constants = Torritix.D3.Core.Constants;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Digital.Delivery.Service.SubAgent
{
    internal class Program
    {
        static readonly Guid UniqueAgentGuid = new Guid ("{51F2B113-6C3E-4A6A-81AC-FC4825D69E56}");
        static readonly Guid UniqueUserProcessMutexGuid = new Guid ("{D4FF89F6-1B2D-4C00-82DA-5703AD6B7271}");
        const string ProductName = "Torritix.Digital.Delivery.Service.SubAgent";
        const string ServiceName = "Torritix D3 Service SubAgent";

        static void Main (string [] args)
        {
            using (var agent = new Agent(GetUnifiedAgentConfig()))
            {
                // Main stays on this call for the agent's lifetime, and the using block disposes
                // the agent only after it returns.
                agent.RunAndBlock();
            }
        }

        public static UnifiedAgentConfigWindows GetUnifiedAgentConfig ()
        {
            //This hash corresponds to the certificate used to sign the DIU plugin
            byte[] cert1ThumbprintSH1   = { 0x96, 0x9e, 0x60, 0xe0, 0x79, 0xb0, 0x5f, 0x8c, 0xf4, 0x18, 0x77, 0xc5, 0x2d, 0x01, 0x8a, 0x4c, 0xa6, 0x59, 0x6f, 0x5f };
            // Each entry is one 20-byte thumbprint, and more accepted signers would go in as
            // further entries of this array.
            byte[][] validCertificateHashes = { cert1ThumbprintSH1 };

            // Populate an instance of UnifiedAgentConfigWindows
            try
            {
                var firstAssembly = Assembly.GetExecutingAssembly();

                // The directory is created before AgentDataDirectory points at it, so a failure
                // here reaches the catch and the method returns null.
                FileUtils.CreateSecureDirectory(Constants.File.D3Path);

                return new UnifiedAgentConfigWindows (
                    uniqueAgentGuid: UniqueAgentGuid,
                    uniqueUserProcessMutexGuid: UniqueUserProcessMutexGuid)
                {
                    ProductName = ProductName,
                    AgentDataDirectory = Constants.File.D3Path,
                    ProductVersion = FileVersionInfo.GetVersionInfo (firstAssembly.Location).FileVersion,

                    // Unified Agent (Gen2) specific:
                    ServiceName = ServiceName,
                    StopAgentOnShutdown = true,
                    LogFileScheme = RolloverScheme.SizeWithRolloverOnRestart,
                    FailureRecoveryAction = FailureAction.Restart,
                    StartMode = ServiceStartMode.Automatic,

                    AllowUnelevatedExecution = false,
                    LogPrefixName = ProductName,
                    PluginWildcards = new [] { "Torritix.RENLABEX.PlatinumClient.dll", "Torritix.Digital.Delivery.SvcPlugin.dll" },
                    PluginsToPublish = new List<Guid>
                    {
                        new Guid ("{09248060-B051-4CFA-9062-DB8CF3080118}") // Darwin Service Manager
                    },
                    ValidCertificateHashes = validCertificateHashes
                };
            }
            catch (Exception ex)
            {
                // Only the message is written, without a stack trace, and null goes back to Main.
                Console.WriteLine (ex.Message);
                return null;
            }
        }
    }
}

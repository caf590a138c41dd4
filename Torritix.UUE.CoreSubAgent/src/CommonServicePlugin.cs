/*
 * Asks a sub agent to start by writing a command value into its registration key under
 * HKEY_LOCAL_MACHINE, and publishes this through ICommonService. The constructor keeps the agent
 * and creates a logger named after the plugin. StartDependentSubAgents takes a lock, calls
 * StartRalveZaSubAgent and logs any exception. StartRalveZaSubAgent opens the key, checks that an
 * executable path is registered, then sets Command to 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.UUE.CoreInterfaces;
using Microsoft.Win32;

namespace Torritix.UUE.CoreSubAgent
{
    /// <summary>
    /// Represents an agent plug-in responsible for torritix optimizer subAgent related logics
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.LowAgent, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedUnelevatedInterface(typeof(ICommonService))]
    [SupportedOSPlatform("windows")]
    public class CommonServicePlugin : BaseAgentPlugin, ICommonService
    {
        private const string PluginId = "{3CA809AA-C1C1-421B-B2BC-4E74564D9379}";
        private const string PluginName = "CommonServicePlugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginDescription = "This plugin provides common logics for RalveZa core subAgent";

        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://www.torritix.example";
        private const string PublisherSupport = "This plugin implements BaseAgentPlugin";

        public const string PluginLogId = PluginName;
        private readonly IAgent _agent;
        private readonly ILog _log;
        /// <summary>
        /// Serializes StartDependentSubAgents so that concurrent callers write the Command value
        /// one at a time.
        /// </summary>
        private readonly object _lock = new object();

        public CommonServicePlugin(IAgent agent)
            : base(agent, PluginName)
        {
            _agent = agent;
            // Every later log call uses the null-conditional operator, so a null logger only
            // silences output.
            _log = agent.CreateLogger(PluginName, typeof(CommonServicePlugin));
        }

        protected override void OnPluginStarting()
        {
            base.OnPluginStarting();
            _log?.Info($"{PluginName} is starting ********************************");
        }

        private void OnTelemetryPluginReady()
        {
            _log?.Info($"*** OnTelemetryPluginReady ***");
        }

        [ExcludeFromCodeCoverage]
        public void StartDependentSubAgents()
        {
            // Any exception, such as an access failure when opening the key for writing, is logged
            // and not rethrown, so callers get no failure signal.
            try
            {
                lock (_lock)
                {
                    StartRalveZaSubAgent();
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
            }
        }

        [ExcludeFromCodeCoverage]
        private void StartRalveZaSubAgent()
        {
            RegistryKey key;
            // The first part ends with a backslash, so Path.Combine only appends the GUID as the
            // last subkey.
            var subKeyRegistryPath = Path.Combine("SOFTWARE\\Torritix\\Torritix TechHub\\AgentRegistration\\", "{AD8A71DD-FBAB-4AD3-BFFB-93A8221223B4}");
            // The key is opened writable so the later SetValue is allowed, and the using block
            // disposes it on every path; a missing key yields null rather than an exception.
            using (key = Registry.LocalMachine.OpenSubKey(subKeyRegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (key == null)
                {
                    _log?.Warning("There is no registry keys found for Torritix Optimizer sub agent!");
                    return;
                }

                // Get Torritix Optimizer sub agent executable path
                var execPath = key.GetValue("ExecutablePath") as string;
                // The value is null when it is missing or not a string, so the start is skipped
                // for that case as well as for an empty or blank path.
                if (string.IsNullOrWhiteSpace(execPath))
                {
                    _log?.Warning("There is no executable path found for Torritix Optimizer sub agent!");
                    return;
                }

                // Start Torritix Optimizer sub agent
                key.SetValue("Command", 1, RegistryValueKind.DWord);
                _log?.Info("The Torritix Optimizer sub agent start command executed successfully!");
            }
        }
    }
}

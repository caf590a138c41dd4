using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;

namespace Torritix.UnifiedAgent.SubAgentControl
{
    /// <summary>
    /// A sub-agent is registered under HKLM\SOFTWARE\Torritix\Torritix TechHub\AgentRegistration\{id} with its
    /// ExecutablePath; it is running while a process of that executable runs, and it is started by setting the
    /// key's Command to 1, as the UUE Components service starts its dependent sub-agent.
    /// </summary>
    [Plugin(PluginId, "SubAgentControlPlugin", PluginOrderGroupType.SystemCore, Version = "1.0.0")]
    [Descriptor(Description = "Sub-agent control")]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact DCF Team.")]
    [PublishedInterface(typeof(ISubAgentControl))]
    public class SubAgentControlPlugin : BaseAgentPlugin, ISubAgentControl
    {
        private const string PluginId = "{81A4954E-309F-469C-8999-F8204F503245}";
        private const string RegistrationKey = "SOFTWARE\\Torritix\\Torritix TechHub\\AgentRegistration\\";

        public SubAgentControlPlugin(IAgent agent) : base(agent, "SubAgCtl")
        {
        }

        public Task<bool> IsSubAgentRegisteredAsync(Guid subAgentId)
            => Task.FromResult(!string.IsNullOrWhiteSpace(ExecutablePath(subAgentId)));

        public Task<bool> IsSubAgentRunningAsync(Guid subAgentId)
        {
            string executable = ExecutablePath(subAgentId);
            return Task.FromResult(!string.IsNullOrWhiteSpace(executable)
                && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(executable)).Any());
        }

        public Task<bool> StartSubAgentAsync(Guid subAgentId)
        {
            using RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey key = root.OpenSubKey(RegistrationKey + subAgentId.ToString("B").ToUpperInvariant(), true);
            if (string.IsNullOrWhiteSpace(key?.GetValue("ExecutablePath") as string))
            {
                Log.Warning($"StartSubAgentAsync: {subAgentId} is not registered");
                return Task.FromResult(false);
            }

            key.SetValue("Command", 1, RegistryValueKind.DWord);
            Log.Info($"StartSubAgentAsync: {subAgentId} start command set");
            return Task.FromResult(true);
        }

        private static string ExecutablePath(Guid subAgentId)
            => RegistryWrapper.LocalMachine.GetRegKeyString(RegistrationKey + subAgentId.ToString("B").ToUpperInvariant(), "ExecutablePath");
    }
}

using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common.LogFile;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// What an agent is told at its start.
    /// </summary>
    public interface IAgentConfig
    {
        Guid UniqueAgentGuid { get; }

        string CompanyName { get; }

        string ProductName { get; }

        string ProductVersion { get; }

        string ServiceName { get; }

        /// <summary>
        /// The agent's data folder; its log goes to <see cref="LogRootFolder"/>, else to "Logs" under it.
        /// </summary>
        string AgentDataDirectory { get; }

        string LogRootFolder { get; }

        string LogPrefixName { get; }

        RolloverScheme LogFileScheme { get; }

        /// <summary>
        /// File names, relative to the program's folder, of the assemblies to load plugins from.
        /// </summary>
        string[] PluginWildcards { get; }

        /// <summary>
        /// The ids of the plugins whose interfaces the agent publishes outside its own process.
        /// </summary>
        List<Guid> PluginsToPublish { get; }

        /// <summary>
        /// SHA-1 hashes of the certificates a plugin assembly must be signed with.
        /// </summary>
        byte[][] ValidCertificateHashes { get; }
    }
}

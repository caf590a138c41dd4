using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Torritix.Client.Framework.Common.LogFile;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// The configuration of a Unified Agent that runs as a Windows service. The service settings (name, start
    /// mode, recovery, shutdown, unelevated execution, the user-process mutex) are kept for the service
    /// installation; the agent itself reads the <see cref="IAgentConfig"/> part.
    /// </summary>
    public class UnifiedAgentConfigWindows : IAgentConfig
    {
        private const string DefaultCompanyName = "Torritix";

        private string _agentDataDirectory;

        public UnifiedAgentConfigWindows(Guid uniqueAgentGuid, Guid uniqueUserProcessMutexGuid)
            : this(DefaultCompanyName, uniqueAgentGuid, uniqueUserProcessMutexGuid)
        {
        }

        public UnifiedAgentConfigWindows(string companyName, Guid uniqueAgentGuid, Guid uniqueUserProcessMutexGuid)
        {
            CompanyName = companyName;
            UniqueAgentGuid = uniqueAgentGuid;
            UserProcessMutexGuid = uniqueUserProcessMutexGuid;
        }

        public Guid UniqueAgentGuid { get; }

        public string CompanyName { get; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// Defaults to the product's folder under the common application data folder.
        /// </summary>
        public string AgentDataDirectory
        {
            get => _agentDataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName, ProductName ?? string.Empty);
            set => _agentDataDirectory = value;
        }

        public string LogRootFolder { get; set; }

        public string LogPrefixName { get; set; }

        public RolloverScheme LogFileScheme { get; set; }

        public string[] PluginWildcards { get; set; }

        public List<Guid> PluginsToPublish { get; set; } = new List<Guid>();

        public byte[][] ValidCertificateHashes { get; set; }

        public PluginValidationSchema PluginValidationSchema { get; set; }

        public string ServiceName { get; set; }

        public ServiceStartMode StartMode { get; set; } = ServiceStartMode.Manual;

        public FailureAction FailureRecoveryAction { get; set; }

        public bool StopAgentOnShutdown { get; set; }

        public bool AllowUnelevatedExecution { get; set; }

        public Guid UserProcessMutexGuid { get; set; }
    }
}

using System;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UnifiedAgent.Common;

namespace Torritix.UnifiedAgent.ValnoLin.Console
{
    /// <summary>
    /// Plugin for managing DTH console settings
    /// </summary>
    [Plugin(pluginId, pluginName, PluginOrderGroupType.None, Version = pluginVersion)]
    [Descriptor(Description = pluginDescription)]
    [Publisher(Name = publisherCompany, Website = publisherWebsite, Support = publisherSupport)]
    public class ConsoleSettingsPlugin : IUnifiedAgentSettings, IConsoleStartStopPlugin
    {
        /// <summary>
        /// Plugin Name
        /// </summary>
        private const string pluginName = "Unified Agent Torritix TechHub Console Settings";

        /// <summary>
        /// Plugin Version
        /// </summary>
        private const string pluginVersion = "1.0.0";

        /// <summary>
        /// Plugin Id
        /// </summary>
        private const string pluginId = "{75A86B72-07D8-4B49-A6DA-9412BFA9D594}";

        /// <summary>
        /// Plugin Description
        /// </summary>
        private const string pluginDescription = "Unified Agent Console Torritix TechHub Settings";

        /// <summary>
        /// Publisher Name
        /// </summary>
        private const string publisherCompany = "Torritix Inc";

        /// <summary>
        /// Publisher Website
        /// </summary>
        private const string publisherWebsite = "https://torritix.example";

        /// <summary>
        /// Publisher Support Link
        /// </summary>
        private const string publisherSupport = "https://torritix.example";

        /// <summary>
        /// Log Id
        /// </summary>
        private const string LogId = "ConStngs";

        /// <summary>
        /// Logging handle
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="console">The console</param>
        public ConsoleSettingsPlugin(IConsole console)
        {
            // Rejecting a missing console here keeps _Log non-null for every later member, since
            // the start and stop hooks log without checking it.
            if (console == default) { throw new ArgumentNullException(nameof(console)); }

            // The log is created before any tracing because every later line in the constructor
            // and both lifecycle hooks write through it.
            _Log = console.CreateLog(LogId);

            _Log.Trace($"{nameof(ConsoleSettingsPlugin)} - Constructed");
            // The pipe and store getters run here during construction, so a malformed GUID literal
            // fails plugin creation rather than a later read.
            _Log.Debug($"{nameof(ConsoleSettingsPlugin)} - {nameof(ElevatedPipeName)} {ElevatedPipeName}");
            _Log.Debug($"{nameof(ConsoleSettingsPlugin)} - {nameof(UnelevatedPipeName)} {UnelevatedPipeName}");
            _Log.Debug($"{nameof(ConsoleSettingsPlugin)} - {nameof(CertificateStoreName)} {CertificateStoreName}");
        }

        /// <summary>
        /// Start the plugin
        /// </summary>
        public void OnStartPlugin()
        {
            _Log.Trace("OnStartPlugin - called");
        }

        /// <summary>
        /// Stop the plugin
        /// </summary>
        public void OnStopPlugin()
        {
            _Log.Trace($"OnStopPlugin - called");
        }

        /// <summary>
        /// The elevated pipe used by the elevated plugin.
        /// </summary>
        public Guid ElevatedPipeName
        {
            // Guid.Parse runs on every get, so each read returns a fresh but equal value; the text
            // must stay a valid GUID or every read throws FormatException.
            get => Guid.Parse("{23771888-7C70-436C-A9DB-A78DAA1F914A}");
        }

        /// <summary>
        /// The unelevated pipe used by the unelevated plugin.
        /// </summary>
        public Guid UnelevatedPipeName
        {
            // This value must differ from the elevated pipe so the two channels never share a
            // name.
            get => Guid.Parse("{2921B83A-2161-43F1-8FB1-3AF405FFA5DE}");
        }

        /// <summary>
        /// The Certificate store name
        /// </summary>
        public string CertificateStoreName
        {
            get => "Torritix Trust";
        }

        /// <summary>
        /// The registry path used in Tech hub
        /// </summary>
        public string DTHRegistryPath
        {
            // This is a relative key path with no hive; the caller decides which root it is opened
            // under. The doubled backslashes are C# escapes for single separators.
            get => "SOFTWARE\\Torritix\\Torritix TechHub";
        }

        /// <summary>
        /// The company name
        /// </summary>
        public string CompanyName
        {
            get => "Torritix";
        }
        /// <summary>
        /// The product name
        /// </summary>
        public string ProductName
        {
            get => "Torritix TechHub";
        }
        /// <summary>
        /// The service name of DTH as registered as service
        /// </summary>

        public string ServiceName
        {
            // Kept without a space, unlike the product name, because it is matched against the
            // registered service name.
            get => "TorritixTechHub";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginSource;
using Torritix.Client.Framework.UX;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Console;
using Torritix.UnifiedAgent.Common;

namespace Torritix.UnifiedAgent.RemotePlugin.Client.Console
{
    /// <summary>
    /// Serialized with the root element name "Config"; renaming it breaks reading existing files.
    /// </summary>
    [XmlRoot("Config")]
    public sealed class UnifiedAgentConsoleConfig : ConsoleConfig, IUnifiedAgentConsoleConfig
    {
        /// <summary>
        /// This GUID and the next are always forced into PluginsToPublish by
        /// CompletePluginsToPublish.
        /// </summary>
        internal static readonly Guid SubAgentControlManagerPluginGuid = new("{81A4954E-309F-469C-8999-F8204F503245}");
        internal static readonly Guid SubAgentControlClientPluginGuid = new("{D2CA9267-AFA8-45AA-82F4-9BC36031E4A3}");
        private List<Guid> _pluginsToPublish;
        internal const string _UAWildcards = "Torritix.UnifiedAgent.*.dll";

        // CustomPluginSources defines the list of plugin directories that are available to load within the UI process
        private List<IPluginSource> _customPluginSources;


        public UnifiedAgentConsoleConfig(Guid consoleUniqueGuid, string productName, string companyName = "Torritix") : base(consoleUniqueGuid,
            productName,
            companyName)
        {
            // Starts with just the two required sub-agent GUIDs.
            _pluginsToPublish = CompletePluginsToPublish(null);

            // Set our defaults. This is an in-proc plugin.
            ConsolePluginLoaderType = PluginLoaderType.InProc;

            // Scans this assembly's directory at construction time, so the file system is touched
            // whenever a config is created.
            _customPluginSources = CompletePluginSources(null);
        }

        [XmlArray("PluginsToPublish")]
        [XmlArrayItem("PluginId")]
        public List<Guid> PluginsToPublish
        {
            get
            {
                return _pluginsToPublish;
            }
            set
            {
                // Deserialized or assigned lists are copied and completed, so the required GUIDs
                // cannot be removed through this setter.
                _pluginsToPublish = CompletePluginsToPublish(value);
            }
        }

        public override List<IPluginSource> CustomPluginSources
        {
            get
            {
                return _customPluginSources;
            }

            set
            {
                // Discovered sources are merged in on every assignment, so an assigned list never
                // drops them.
                _customPluginSources = CompletePluginSources(value);
            }
        }

        /// <summary>
        /// When enabled will not attempt to elevate the Agent Service Plugin
        /// to send commands to the Orchestration Service. It will remain as an
        /// in-process Console Plugin. Any Sub Agent Plugins will remain in-process
        /// as well.
        /// </summary>
        public bool ForceUnelevatedConnection { get; set; } = false;

        /// <summary>
        /// True: will attempt to trigger the Unified Agent Ecosystem (UAES) to select an allowlist and launch Privileged orchestration mode.
        /// </summary>
        public bool TriggerEcosystemOnStart { get; set; } = false;

        /// <summary>
        /// Number of seconds the <see cref="RemoteClientPluginConsole"/>
        /// will wait after a connection is established to request the list
        /// of valid Dynamic Plugins.
        /// </summary>
        public int WaitTimeForDynamicPluginStart { get; set; } = DefaultWaitForDynamicPluginStart;

        /// <summary>
        /// The number of milliseconds the <see cref="RemoteClientPluginConsole"/>
        /// will wait to connect to the Service Plugin.
        /// </summary>
        public int ConnectionTimeout { get; set; } = DefaultConnectionTimeout;

        /// <summary>
        /// Default number of seconds to wait for a dynamic plugin to start
        /// after a connection is established.
        /// </summary>
        public const int DefaultWaitForDynamicPluginStart = 5;

        /// <summary>
        /// Default number of milliseconds to wait for a connection to be
        /// established.
        /// </summary>
        public const int DefaultConnectionTimeout = 60000;

        /// <summary>
        /// Default value for the connection to become unelevated.
        /// </summary>
        public const bool DefaultForceUnelevatedConnection = false;

        /// <summary>
        /// Given an input list of plugin Guids, return the supplied list or a new list with the
        /// required Guids appended.
        /// </summary>
        /// <param name="pluginsToPublish">Optional list of Guids to use as a starter set.</param>
        /// <returns>The given or a new list with the required subAgent guids appended.</returns>
        internal static List<Guid> CompletePluginsToPublish(List<Guid> pluginsToPublish)
        {
            // Either use the supplied list or create a default one
            List<Guid> completedList = pluginsToPublish != null ? [.. pluginsToPublish] : [];

            // Ensure required subAgent guids are part of the list to publish
            if (!completedList.Contains(SubAgentControlManagerPluginGuid))
            {
                // Only missing GUIDs are added; duplicates already in the supplied list are kept
                // as they are. For example, input [A, A] gives [A, A, manager, client].
                completedList.Add(SubAgentControlManagerPluginGuid);
            }

            if (!completedList.Contains(SubAgentControlClientPluginGuid))
            {
                completedList.Add(SubAgentControlClientPluginGuid);
            }

            return completedList;
        }

        /// <summary>
        /// Given an optional list of wildcards, this returns a union with the mandatory list.
        /// It will remove any duplication using input case insensitivity.
        /// </summary>
        /// <param name="pluginWildcards">Optionally supplied list of wildcards.</param>
        /// <returns>A new union list containing only distinct wildcards.</returns>
        internal static string[] CompleteWildcard(string[] pluginWildcards)
        {
            // Comparison ignores case, so "X.dll" and "x.dll" count once; which spelling is kept
            // depends on input order.
            HashSet<string> completedWildcards = pluginWildcards != null
                    ? new HashSet<string>(pluginWildcards, StringComparer.InvariantCultureIgnoreCase)
                    : [];

            // add the required plugin Wildcards
            completedWildcards.Add(_UAWildcards);

            // Order of the returned array follows the hash set and is not guaranteed to match the
            // input.
            return completedWildcards.ToArray<string>();
        }

        /// <summary>
        /// Given an optional list of custom plugin sources, discover all custom plugin sources and
        /// combine the discovered list with any supplied to create a unique list of plugin sources.
        /// </summary>
        /// <param name="pluginSources">Optional list of plugin sources.</param>
        /// <returns>The combined list with ALL custom plugin sources.</returns>
        internal static List<IPluginSource> CompletePluginSources(List<IPluginSource> pluginSources = null)
        {
            // Either use the supplied list or create a default one
            HashSet<IPluginSource> completedList = pluginSources != null ? [.. pluginSources] : [];

            // Discovery is limited to files matching the agent wildcard beside the executing
            // assembly; duplicates are removed by the HashSet using IPluginSource equality.
            new PluginSourcesBuilder<IConsolePlugin>().AddDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), [_UAWildcards], typeof(IConsolePlugin))
            .Build()
            .ForEach(ps => completedList.Add(ps));

            // Returns a new list, never the caller's instance.
            return [.. completedList];
        }
    }
}

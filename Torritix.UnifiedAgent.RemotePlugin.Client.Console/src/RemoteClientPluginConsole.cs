using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.RemotePlugin.Common;
using System;
using System.Diagnostics;
using Torritix.UnifiedAgent.Common;
using System.Runtime.Versioning;
using Torritix.UnifiedAgent.RemotePlugin.Interfaces;
using Microsoft;

namespace Torritix.UnifiedAgent.RemotePlugin.Client.Console
{
    [Plugin(pluginId, pluginName, Version = pluginVersion)]
    [SupportedOSPlatformAttribute("windows10.0.17763.0")]
    [Descriptor(Description = pluginDescription)]
    [Publisher(Name = publisherCompany, Website = publisherWebsite, Support = publisherSupport)]
    public class RemoteClientPluginConsole : RemoteClientBase<IConsolePlugin>, IConsoleStartStopPlugin
    {
        // The plugin's unique GUID
        private const string pluginId = "{DEB47727-7506-4284-AE68-C4F7B425BE72}";

        // The plugin's friendly name
        private const string pluginName = "Remote Plugin Console Client";

        // The plugin's revision
        private const string pluginVersion = "1.0.0";

        // The plugin's description
        private const string pluginDescription = "This plugin implements Remote Plugin Console Client.";

        // Publisher's information
        private const string publisherCompany = "Torritix Inc.";
        private const string publisherWebsite = "https://www.torritix.example";
        private const string publisherSupport = "This plugin implements Remote Plugin Console Client.";

        private readonly IConsoleConfig _uxConsoleConfig;
        private readonly IConsole _uxConsole;

        public RemoteClientPluginConsole(IConsole console, IApplicationSettings applicationSettings)
        {
            Requires.NotNull(console, nameof(console));
            // Checked after the console itself, because the cast dereferences it.
            Requires.NotNull(((IPluginManagerExposer)console).PluginManager, "PluginManager");
            Requires.NotNull(console.ConsoleConfig, nameof(console.ConsoleConfig));
            Requires.NotNull(applicationSettings, nameof(applicationSettings));

            _uxConsole = console;
            ApplicationSettings = applicationSettings;
            Logger = console.CreateLog("RPCCnsle");
            PluginManager = ((IPluginManagerExposer)console).PluginManager;

            // ConsoleConfig is non-null.  See Requires.NotNull() above.
            // Determine if supplied config is UA config or something else
            if (console.ConsoleConfig is not IUnifiedAgentConfig)
            {
                // Construction fails outright so the host never holds a client without an agent
                // config.
                Logger?.Error("Supplied config is NOT an IUnifiedAgentConfig. RemoteClientPlugin will NOT be available!");
                throw new ArgumentException("Supplied config is NOT an IUnifiedAgentConfig. RemoteClientPlugin will NOT be available!");
            }

            _uxConsoleConfig = console.ConsoleConfig;

            // Cast UxConsoleConfig to UAConfig so UA can use IUnifiedAgentConfig
            UnifiedAgentConfig = console.ConsoleConfig as IUnifiedAgentConfig;
            Logger?.Info("RemoteClientPluginConsole has been constructed");
        }

        //
        // Important Note: we can cache the plugin if we get it in this call
        //

        public void OnStartPlugin()
        {
            Logger?.Info("OnStartPlugin has been called");
            // Throws when the settings plugin is absent, so Start below is never reached in that
            // case.
            if (PluginManager.FindPluginByType(typeof(IUnifiedAgentSettings)) is not IUnifiedAgentSettings unifiedAgentSettings)
            {
                Logger?.Error("IUnifiedAgentSettings plugin was not found");
                throw new InvalidOperationException("IUnifiedAgentSettings plugin was not found");
            }
            // Cache the plugin
            UnifiedAgentSettings = unifiedAgentSettings;

            //
            // Opportunity to customize the transport since we go straight to
            //  public Start()
            //  We could extract/store this transport information in the ctor
            //
            AgentDeets = new AgentDeets
            {
                Id = _uxConsoleConfig.ConsoleUniqueGuid,
                Name = _uxConsoleConfig.ProductName,
                PeerPipeName = _uxConsoleConfig.ConsoleUniqueGuid + "_UA_" + Process.GetCurrentProcess().SessionId,
                PeerPipeNameUnelevated = _uxConsoleConfig.ConsoleUniqueGuid + "_UE_UA_" + Process.GetCurrentProcess().SessionId,
                ProcessId = Process.GetCurrentProcess().Id,
                SessionId = Process.GetCurrentProcess().SessionId,
                Elevated = Platform.Instance.IsRunningPrivileged(),

                // Use the TriggerEcosystemOnStart property to decide if elevation is needed.
                // Check feature flags (IUnifiedAgentConsoleConfig) for unattended config
                TriggerEcosystemOnStart = Process.GetCurrentProcess().SessionId != 0 &&
                                        !Platform.Instance.IsRunningPrivileged() &&
                                        (_uxConsoleConfig as IUnifiedAgentConsoleConfig)?.TriggerEcosystemOnStart == true
            };

            // Set the RPM Version var in AgentDeets if the file version info is present
            string fileVersion = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location).FileVersion;
            // A missing file version is only logged; RPMVersion keeps its default and startup
            // continues.
            if (string.IsNullOrEmpty(fileVersion))
            {
                Logger?.Error("RemoteClientPluginConsole - FileVersion is null or empty.");
            }
            else
            {
                AgentDeets.RPMVersion = fileVersion;
            }

            Logger?.Trace(AgentDeets.ToString());

            //
            // Start the connection
            Start();
        }

        public void OnStopPlugin()
        {
            Logger?.Info("OnStopPlugin has been called");
            // Stopping disposes the client, so after OnStopPlugin it cannot be started again.
            Dispose();
        }

        protected override DynamicPluginGenerator CreateDynamicPluginGenerator()
        {
            // Uses the console's own plugin manager and data directory so generated proxies land
            // in the same host.
            return new DynamicConsolePluginGenerator(((IPluginManagerExposer)_uxConsole).PluginManager,
                AgentDeets,
                _uxConsole.ProductRegKey,
                _uxConsole.ConsoleDataDirectory,
                PluginManagement,
                Logger);
        }

        public static IConsole ValidateConsoleAgent(IConsole agent)
        {
            Requires.NotNull(agent, nameof(agent));
            return agent;
        }

        protected override void Dispose(bool disposing)
        {
            // Logger is cleared only after base disposal so the base can still log during
            // teardown.
            base.Dispose(disposing);

            // need to clear this out to facilitate crazy unit tests.
            Logger = null;
        }
    }
}

/*
 * Connects a console host to subagent client management as a start/stop plugin. OnStartPlugin
 * subscribes to the plugin manager's PluginsStarted event, marks the plugin condition as started
 * and calls the inherited InitializeSubAgentManager to hook up plugins already loaded. After that,
 * the handler repeats that call whenever a newly started batch includes an
 * ISubAgentClientManagement implementer. The _pluginStopped flag guards start and stop, while the
 * event subscription stays in place until Dispose removes it and cancels the token source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UnifiedAgent.SubAgentControl.Common;

namespace Torritix.UnifiedAgent.SubAgentControl.Client.Console
{
    /// <summary>
    /// Identity, description and publisher metadata come from the constants below; the required
    /// plugin may be resolved dynamically.
    /// </summary>
    [Plugin(pluginId, pluginName, Version = pluginVersion)]
    [Descriptor(Description = pluginDescription)]
    [Publisher(Name = publisherCompany, Website = publisherWebsite, Support = publisherSupport)]
    [PluginRequires(Id = "81A4954E-309F-469C-8999-F8204F503245", Version = "1.0.0", AllowDynamicResolving = true)]
    public class SubAgentControlClientConsole : SubAgentControlClientBase, IConsoleStartStopPlugin
    {
        #region Constants

        private const string pluginId = "{31F09A2D-934C-4ED4-BEC0-3DA0691F34A9}";
        private const string pluginName = "SubAgentControlClientConsolePlugin";
        private const string pluginVersion = "1.0.0";
        private const string pluginDescription = "This plugin implements SubAgent Control Console Client.";
        private const string publisherCompany = "Torritix Inc.";
        private const string publisherWebsite = "https://www.torritix.example";
        private const string publisherSupport = "This plugin implements SubAgent Control Console Client.";

        #endregion
        #region Private variables

        private readonly IPluginManager _PluginManager;
        private readonly Torritix.Client.Framework.Common.ILog _Logger;
        private readonly CancellationTokenSource _pluginConditionCancellation = new CancellationTokenSource();
        /// <summary>
        /// Starts true so the first OnStartPlugin call is not skipped by its guard.
        /// </summary>
        private bool _pluginStopped = true;

        #endregion
        #region Constructor

        //NOTE: The subagent framework does not support passing in a typed agent, so casting maybe necessary.
        public SubAgentControlClientConsole(IConsole console)
            : base(ValidateConsoleAgent(console).PluginManager, null, console.ConsoleConfig.ConsoleUniqueGuid,
                  console.CreateLog("SACCBase"))
        {
            Microsoft.Requires.NotNull(console, nameof(console));
            Microsoft.Requires.NotNull(console.PluginManager, nameof(console.PluginManager));

            _PluginManager = console.PluginManager;

            if (_Logger is null)
                _Logger = console.CreateLog("SaCCCnsl");

            // The condition begins as created; OnStartPlugin and OnStopPlugin replace it later.
            PluginCondition = new CreatedPluginCondition();
        }
        #endregion
        #region IPlugin Methods

        public AgentPluginInfo GetAgentPluginInfo()
        {
            // The single version constant fills both the plugin version and the API version, and
            // the braced GUID string parses through the Guid constructor.
            return new AgentPluginInfo
            {
                PluginName          = pluginName,
                PluginGuid          = new Guid(pluginId),
                PluginVersion       = pluginVersion,
                PluginApiVersion    = pluginVersion,
                PluginDescription   = pluginDescription
            };
        }
        #endregion
        #region IStartStopPlugin Methods

        public void OnStartPlugin()
        {
            _Logger?.Trace("Plugin SubAgentControlClientConsole Starting");

            // A second start without a stop returns here, so the event handler is not attached
            // twice.
            if (!_pluginStopped)
                return;

            _pluginStopped = false;
            // Subscribe to other plugins that implement SACM
            _PluginManager.PluginsStarted += PluginManagerOnPluginsStarted;
            // The condition is marked started before initialization runs, so subagent hookup
            // happens with the plugin already reported as started.
            PluginCondition = new PluginStartedCondition();

            // This is to check whether any other plugins are available during plugin load
            // and automatically hook them up if they contain the SACM interface
            InitializeSubAgentManager();
        }

        public void OnStopPlugin()
        {
            _Logger?.Trace("Plugin SubAgentControlClientConsole Stopping");

            // Stopping twice is a no-op; only the condition and the flag change here.
            if (_pluginStopped)
                return;

            PluginCondition = new PluginStoppedCondition();
            _pluginStopped = true;
        }
        #endregion
        #region Event handlers
        private void PluginManagerOnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            if (e is null)
                return;

            if (e.ChangedPlugins == null)
                return;

            if (e.ChangedPlugins.Count == 0)
                return;

            // Initialization is repeated only when at least one newly started plugin implements
            // the management interface; for example, a batch of three unrelated plugins returns
            // here.
            if (!e.ChangedPlugins.OfType<ISubAgentClientManagement>().Any())
                return;

            InitializeSubAgentManager();
        }
        #endregion
        #region Methods

        // Example Event Handler from SubAgentControlClientBase
        public override void OnSubAgentManagerSacmStopEvent(object sender, SubAgentControlDeets e)
        {
            _Logger?.Info($"SubAgentControlClientConsole - OnSubAgentManagerSacmStopEvent Nothing to do here");
        }

        /// <summary>
        /// Being static, this can run inside the base constructor's argument list, so a null
        /// console is rejected before its PluginManager is read.
        /// </summary>
        public static IConsole ValidateConsoleAgent(IConsole agent)
        {
            Microsoft.Requires.NotNull(agent, nameof(agent));

            return agent;
        }
        #endregion
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Guards against running the unsubscribe and cancel steps a second time.
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Detaching the handler stops the plugin manager from calling into a disposed
                // instance.
                _PluginManager.PluginsStarted -= PluginManagerOnPluginsStarted;
                _pluginConditionCancellation.Cancel();
            }

            // Let the main agent free its own resources
            base.Dispose(disposing);
        }
        #endregion
    }
}

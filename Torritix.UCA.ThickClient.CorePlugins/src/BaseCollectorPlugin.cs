/*
 * Tracks whether a plugin is running and reports each change to subscribers. The constructor reads
 * the Plugin attribute of the concrete subclass into ContentId, starts in the error condition and
 * subscribes to the plugin manager's loaded and started events. Both handlers pass the changed
 * plugins to one check. That check switches the condition to running when a layout coordinator
 * among them lists ContentId as accepted, and the property setter then raises
 * PluginConditionChangeHandler. Dispose detaches from the manager, so later loads and starts are
 * no longer seen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Common.Extensions;
using Microsoft;
using System.Linq;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.CorePlugins
{
    public abstract class BaseCollectorPlugin : IFrameworkPluginConditionNotification, IDisposable
    {
        /// <summary>
        /// Raised from the PluginCondition setter, so it fires on every assignment through the
        /// property, including a repeated assignment of running.
        /// </summary>
        public event EventHandler PluginConditionChangeHandler;

        protected Guid ContentId;
        private readonly IPluginManager _pluginManager;
        private readonly ILog _log;
        private readonly object _lock = new object();
        private bool _disposed;

        private PluginCondition _pluginCondition;
        /// <summary>
        /// Writes are serialized under _lock and raise the change event inside it; reads are not
        /// locked and return the reference last stored.
        /// </summary>
        private PluginCondition PluginCondition
        {
            get => _pluginCondition;
            set
            {
                lock (_lock)
                {
                    _pluginCondition = value;
                    PluginConditionChangeHandler?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
                }
            }
        }

        protected BaseCollectorPlugin(IPluginManager pluginManager, ILog log)
        {
            Requires.NotNull(pluginManager, nameof(pluginManager));
            Requires.NotNull(log, nameof(log));

            _pluginManager = pluginManager;
            _log = log;

            // Runs before anything reads ContentId; GetType() returns the subclass, so the
            // attribute comes from the concrete plugin class and not from this abstract base.
            GetPluginInfo();

            // Set the plugin condition to non-running first
            _pluginCondition = new PluginErrorCondition();

            // Attach to plugin manager events.
            _pluginManager.PluginsStarted += PluginManager_PluginsStarted;
            // From here on, events can arrive before a subclass constructor has finished; Dispose
            // removes both subscriptions.
            _pluginManager.PluginsLoaded += PluginManager_PluginsLoaded;
        }

        public Task<PluginCondition> CurrentConditionAsync()
        {
            // The value is already in memory, so the task is returned completed and an awaiting
            // caller continues synchronously.
            return Task.FromResult(PluginCondition);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void PluginManager_PluginsLoaded(object sender, PluginsLoadedEventArgs pluginsLoadedEventArgs)
        {
            // A null argument or an empty ChangedPlugins list is ignored and leaves the condition
            // unchanged.
            if (pluginsLoadedEventArgs?.ChangedPlugins == null || !pluginsLoadedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            VerifyWhetherChangedPluginsIncludeContentId(pluginsLoadedEventArgs.ChangedPlugins);
        }

        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            VerifyWhetherChangedPluginsIncludeContentId(pluginsStartedEventArgs.ChangedPlugins);
        }

        // Sets this plugin to running once a layout coordinator among the changed plugins accepts its content.
        private void VerifyWhetherChangedPluginsIncludeContentId(IReadOnlyCollection<IFrameworkPlugin> changedPlugins)
        {
            // Nothing in this class moves the condition back from running, so once it is running,
            // later loads and starts exit here and raise no further events.
            if (PluginCondition is PluginRunningCondition)
            {
                _log.Info($"PluginId {ContentId} is already in running condition, ignoring");
                return;
            }

            // Only changed plugins implementing ILayoutCoordinator<ILayoutCoordinatorContent> are
            // checked; the rest are skipped.
            var lcPlugins = changedPlugins.OfType<ILayoutCoordinator<ILayoutCoordinatorContent>>();
            if (!lcPlugins.Any())
            {
                _log.Info("VerifyWhetherChangedPluginsIncludeContentId no ILayoutCoordinator<ILayoutCoordinatorContent>> plugin found");
                return;
            }

            // Every matching coordinator assigns running again, so two coordinators that both
            // accept ContentId raise the change event twice in one call.
            foreach (var lcPlugin in lcPlugins)
            {
                // Determine if any of the changed plugins is the core layout and if it accepts this plugin's content
                if (lcPlugin.AcceptedContentIds.Contains(ContentId))
                {
                    _log.Info($"AcceptedContentIds contain ${ContentId}, setting plugin condition to running");
                    // Transition the plugin condition to running
                    PluginCondition = new PluginRunningCondition();
                }
            }
        }

        private void GetPluginInfo()
        {
            try
            {
                var id = "";
                // Inherited lookup is enabled, so a subclass without its own Plugin attribute can
                // take the one declared on an ancestor.
                var pluginAttribute = (PluginAttribute)Attribute.GetCustomAttribute(GetType(), typeof(PluginAttribute), true);

                if (pluginAttribute != null)
                {
                    id = pluginAttribute.Id.ToString();
                }

                // Without an attribute the id stays empty and ContentId keeps its default value.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    ContentId = Guid.Parse(id);
                }
            }
            catch (Exception e)
            {
                var exceptionCapturedMessage = "GetPluginInfo failed: " + e.Message;
                // Failures, such as a FormatException from Guid.Parse, are logged instead of
                // rethrown, so construction still completes.
                _log.Error(e, exceptionCapturedMessage);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the event handlers are detached at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _pluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                _pluginManager.PluginsLoaded -= PluginManager_PluginsLoaded;
            }

            _disposed = true;
        }
    }
}

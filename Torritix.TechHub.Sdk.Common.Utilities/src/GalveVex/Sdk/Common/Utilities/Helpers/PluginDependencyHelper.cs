/*
 * Waits until a set of dependency plugins is available and initialized, then reports this through
 * its own initialization notifications. On each PluginsStarted event it looks among the changed
 * plugins for one that implements each dependency not yet tracked. The plugin must be an
 * IAgentPlugin and must support initialization notifications. A background task then listens for
 * that plugin to reach Initialized. PluginInitialized records the plugin in _plugins. When every
 * per-dependency condition holds, it signals initialization, and that signal reaches the
 * onInitialized callback.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    public class PluginDependencyHelper : DebugExProperty
    {
        public PluginDependencyHelper(IAgent agent, IDtpLog log, Type dependency, Action<InitializationStateEventArgs> onInitialized)
            : this(agent, log, new[] { dependency }, onInitialized)
        { }

        /// <summary>
        /// Maps each dependency type to its initialized plugin. It is written only in
        /// PluginInitialized, under a lock on itself.
        /// </summary>
        private readonly Dictionary<Type, IAgentPlugin> _plugins = new Dictionary<Type, IAgentPlugin>();
        protected readonly IAgent _agent;
        protected readonly IDtpLog _log;
        private readonly InitializationNotificationSupport _notificationSupport;

        public PluginDependencyHelper(IAgent agent, IDtpLog log, IEnumerable<Type> dependencies, Action<InitializationStateEventArgs> onInitialized) : base(log)
        {
            _agent = agent;
            _log = log;

            // The handler captures the dependencies sequence. That sequence is enumerated again on
            // every PluginsStarted event and by Count and Select here, so it should give the same
            // items each time.
            _agent.PluginManager.PluginsStarted += (_, e) => OnPluginsStarted(e, dependencies);
            var countDeps = dependencies.Count();
            // Builds one condition for each dependency, true once _plugins holds a non-null entry
            // for it. With two dependencies the descriptions end in "(1 of 2)" and "(2 of 2)".
            _notificationSupport = new(this, log, dependencies.Select((d, i) => new InitializationNotificationCondition($"Depends on type {d} being available ({i + 1} of {countDeps})", () => _plugins.TryGetValue(d, out var p) && p != null)));
            _notificationSupport.InitializationStateNotification += (_, e) => onInitialized(e);
        }

        /// <summary>
        /// Looks up by typeof(T) exactly, so T must be the type that was passed as a dependency. It
        /// returns null until that plugin has reached Initialized.
        /// </summary>
        public T? GetPlugin<T>()
            where T : class
        {
            if (!_plugins.TryGetValue(typeof(T), out var plugin))
            {
                return null;
            }

            return (T?)plugin;
        }

        private void OnPluginsStarted(PluginsStartedEventArgs e, IEnumerable<Type> dependencies)
        {
            foreach (var dependency in dependencies)
            {
                // already one instance of the watcher present; so no need to subscribe again
                lock (_plugins)
                {
                    // Dependencies that are already tracked are skipped. Untracked ones are looked
                    // up again on every event.
                    if (_plugins.TryGetValue(dependency, out var p) && p != null)
                    {
                        _log.Debug("OnPluginsStarted -  Dependency " + dependency.FullName + " is already counted for");
                        continue;
                    }
                }

                // Matches by interface full name using GetInterface. A dependency given as a class
                // type finds no match. When several plugins match, the first one wins.
                var newPlugin = e.ChangedPlugins.FirstOrDefault(o => o.GetType().GetInterface(dependency.FullName) != null);
                if (newPlugin == null)
                {
                    _log.Debug("OnPluginsStarted -  Dependency " + dependency.FullName + " is not implemented by any plugin in ChangedPlugins");
                    continue;
                }

                // has to be non-null and the type has to be derived from IAgentPlugin
                if (newPlugin is not IAgentPlugin agentPlugin)
                {
                    _log.Debug($"OnPluginsStarted -  {newPlugin.GetType()} changed plugin is not derived from {nameof(IAgentPlugin)} ");
                    continue;
                }

                // is the plugin's initialization state notification support implemented?
                if (agentPlugin is not IInitializationNotificationSupport i)
                {
                    _log.Warning("OnPluginsStarted -  Dependency " + dependency.FullName + " does not support initialization notifications.");
                    continue;
                }

                _log.Debug("OnPluginsStarted -  Found dependency " + dependency.FullName);
                // Runs in the background without being awaited. The handler is attached before the
                // current state is queried, so a change between the two steps is not lost. If both
                // paths report Initialized, the ContainsKey check in PluginInitialized makes the
                // second call do nothing.
                Task.Run(async () =>
                {
                    _log.Debug("OnPluginsStarted -  Background task related to initialization state changes starts");
                    // Logs the end when this task finishes, right after the state query. The event
                    // subscription stays in place after that.
                    using var backgroundTaskScope = new Disposable(() => _log.Debug("Background task related to initialization state changes ends"));
                    i.InitializationStateNotification += (_, args) =>
                    {
                        PluginInitialized(dependency, agentPlugin, args.CurrentState);
                    };
                    if (InitializationState.Initialized == await i.GetCurrentInitializationStateAsync().ConfigureAwait(false))
                        PluginInitialized(dependency, agentPlugin, InitializationState.Initialized);
                });
            }
        }

        private void PluginInitialized(Type pluginType, IAgentPlugin newPlugin, InitializationState s)
        {
            // States other than Initialized are only logged. A plugin that is already tracked is
            // never removed here.
            if (s != InitializationState.Initialized)
            {
                _log.Debug($"{nameof(PluginInitialized)} - {pluginType.FullName} is not {nameof(InitializationState.Initialized)} but rather {s}");
                return;
            }

            lock (_plugins)
            {
                // This check inside the lock keeps the first plugin recorded for a type. It also
                // returns before the conditions check, so a duplicate never signals.
                if (_plugins.ContainsKey(pluginType))
                {
                    _log.Debug("PluginInitialized - " + pluginType.FullName + " is already counted for");
                    return;
                }

                try
                {
                    _log.Debug("PluginInitialized - Dependency " + pluginType.FullName + " is initialized. Tracking/Counting it");
                    _plugins.Add(pluginType, newPlugin);
                }
                catch (ArgumentException ae)
                {
                    var message = $"{nameof(PluginInitialized)} - Tried to add a plugin dependency twice ({pluginType.FullName}): {ae}";
                    _log.Error(message);
                }
                catch (Exception e)
                {
                    var exception = $"{nameof(PluginInitialized)} - An exception occurred while storing a {pluginType.FullName} plugin dependency: {e}";
                    _log.Error(exception);
                }
            }
            // Evaluated after the lock is released, each time a new plugin is recorded. Only the
            // call that completes the set finds every condition met.
            if (_notificationSupport.InitializationConditionsMet())
            {
                _log.Debug("PluginInitialized - signaling initialization of " + pluginType.FullName);
                _notificationSupport.SignalInitialization();
            }
        }
    }

}

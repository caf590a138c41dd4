/*
 * Starts systray sub-agents through the ISubAgentControl plugin, which is looked up lazily from
 * the agent's plugin manager. A launch goes ahead only when that plugin reports
 * PluginRunningCondition. Otherwise the systray id is remembered in _systraySet, and a handler is
 * attached to the plugin's condition change event that relaunches every remembered id once the
 * plugin is running. Restored notifications from the operation cache add their systray ids to the
 * same set and relaunch all of them. Dispose detaches both event handlers.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using Microsoft;

namespace BELVEDOR.NotificationPlugin
{
    internal class SystrayLauncher: ISystrayLauncher
    {
        private readonly ILog _log;
        private readonly IAgent _agent;
        private ISubAgentControl? _subAgentControlPlugin;
        /// <summary>
        /// Set only after the condition handler is attached, so the handler is attached at most
        /// once. _subAgentPluginCondition keeps that instance so Dispose can detach it.
        /// </summary>
        private bool _subAgentPluginConditionRegistered;
        private IFrameworkPluginConditionNotification? _subAgentPluginCondition;
        /// <summary>
        /// Every helper id ever seen from restored notifications or from launches made while the
        /// component was not running. Entries are never removed, so
        /// each restore and each change to the running condition relaunches all of them.
        /// </summary>
        private readonly HashSet<Guid> _systraySet = [];
        private readonly IOperationCache _operationCache;
        private bool _disposed;

        public SystrayLauncher(IAgent agent, ILog log, IOperationCache operationCache)
        {
            Requires.NotNull(agent, "agent");
            Requires.NotNull(operationCache, "operationCache");
            _log = log;
            _agent = agent;
            _operationCache = operationCache;
            // Stays subscribed for the lifetime of this object; Dispose removes the handler.
            _operationCache.NewNotificationsRestored += HandleRestoredNotifications;
        }

        /// <summary>
        /// Returns true when the systray is running after the call, whether it was already running
        /// or newly started. Returns false when the plugin is missing or not running, when the id
        /// is empty or not registered, when the start fails, or when an exception was caught.
        /// </summary>
        public async Task<bool> LaunchAsync(Guid systrayId)
        {
            _log.Info($"LaunchAsync started");
            return await LaunchSystray(systrayId);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private async void HandleRestoredNotifications(object? sender, NewNotificationsRestoredEventArgs args)
        {
            _log.Info($"HandleRestoredNotifications started");
            // A null list adds nothing, but every id already in the set is still relaunched.
            if (args.SystrayIdList != null)
            {
                var logDetail = $"HandleRestoredNotifications _systraySet list is {(_systraySet.Count == 0 ? "empty" : "not empty")}. Adding {(_systraySet.Count == 0 ? "all" : "new")} systray Ids to _systraySet";
                _log.Info(logDetail);
                _systraySet.UnionWith(args.SystrayIdList);
            }
            // Launches run concurrently. LaunchSystray catches its own exceptions, so each task
            // ends with true or false.
            await Task.WhenAll(_systraySet.Select(async systrayId =>
            {
                _log.Info($"HandleRestoredNotifications Launching this {systrayId} systray");
                await LaunchSystray(systrayId);
                return;
            }));
        }

        private void RegisterSubAgentPluginStateChange()
        {
            _log.Info($"RegisterSubAgentPluginStateChange started");
            if (!_subAgentPluginConditionRegistered)
            {
                // If the plugin does not implement the condition interface, the flag stays false
                // and the next call tries again.
                _subAgentPluginCondition = _subAgentControlPlugin as IFrameworkPluginConditionNotification;
                if (_subAgentPluginCondition == null)
                {
                    return;
                }
                _subAgentPluginCondition.PluginConditionChangeHandler += SubAgentPluginCondition_PluginConditionChangeHandler;
                _subAgentPluginConditionRegistered = true;
            }
        }

        private bool ResolveSubAgentControlPlugin()
        {
            _log.Info($"ResolveSubAgentControlPlugin started");
            if (_subAgentControlPlugin == null)
            {
                // The agent must implement IPluginManagerExposer; otherwise the cast throws and
                // LaunchSystray's catch turns that into false. A plugin that is found is cached,
                // so later calls skip the lookup.
                _subAgentControlPlugin = ((IPluginManagerExposer)_agent).PluginManager.FindPluginByType(typeof(ISubAgentControl), PluginResolution.ByType) as ISubAgentControl;
                if (_subAgentControlPlugin == null)
                {
                    _log.Trace("ResolveSubAgentControlPlugin failed: ISubAgentControl plugin not found");
                    return false;
                }
            }

            return true;
        }

        private async void SubAgentPluginCondition_PluginConditionChangeHandler(object? sender, EventArgs e)
        {
            _log.Info($"SubAgentPluginCondition_PluginConditionChangeHandler started");
            try
            {
                // The event arguments are not used. The current condition is queried instead, and
                // only a running plugin triggers relaunches.
                if (_subAgentControlPlugin != null)
                {
                    var condition = await (_subAgentControlPlugin as IFrameworkPluginConditionNotification)?.CurrentConditionAsync()!;
                    if (condition is PluginRunningCondition)
                    {
                        await Task.WhenAll(_systraySet.Select(async systrayId =>
                        {
                            _log.Info($"SubAgentPluginCondition_PluginConditionChangeHandler Launching this {systrayId} systray");
                            await LaunchSystray(systrayId);
                            return;
                        }));
                    }

                }
            }
            catch (Exception ex)
            {
                var message = $"SubAgentPluginCondition_PluginConditionChangeHandler failed: {ex.Message}";
                _log.Error(ex, message);
            }
        }

        private async Task<bool> LaunchSystray(Guid sysTrayId)
        {
            _log.Info($"LaunchSystray started");
            var isSystrayRunning = false;
            try
            {
                if (ResolveSubAgentControlPlugin() && _subAgentControlPlugin != null)
                {
                    // Example: with the plugin stopped, a launch of id A adds A to the set,
                    // attaches the condition handler and returns false. When the plugin later
                    // reports running, the handler launches A.
                    var condition = await ((IFrameworkPluginConditionNotification)_subAgentControlPlugin).CurrentConditionAsync();
                    if (condition is PluginRunningCondition)
                    {
                        isSystrayRunning = await LaunchIfNotRunning(sysTrayId);
                    }
                    else
                    {
                        _log.Trace("LaunchAsync failed: ISubAgentControl plugin not running");
                        _systraySet.Add(sysTrayId);
                        RegisterSubAgentPluginStateChange();
                    }
                }
            }
            catch (Exception ex)
            {
                var message = $"LaunchAsync failed: {ex.Message}";
                _log.Error(ex, message);
            }
            finally
            {
                _log.Trace($"LaunchAsync Systray Running status : {isSystrayRunning}");
            }
            return isSystrayRunning;
        }

        private async Task<bool> LaunchIfNotRunning(Guid systrayId)
        {
            _log.Info($"LaunchIfNotRunning started");
            bool isSystrayRunning = false;
            if (_subAgentControlPlugin == null)
            {
                return isSystrayRunning;
            }

            // An empty id never reaches the plugin and yields false.
            if (systrayId == Guid.Empty)
            {
                _log.Info($"LaunchIfNotRunning Systray Id is empty. Can't launch Systray");
                return isSystrayRunning;
            }

            if (!await _subAgentControlPlugin.IsSubAgentRegisteredAsync(systrayId))
            {
                _log.Info($"LaunchIfNotRunning Systray Id is not registered with DTH. Can't launch Systray");
                return isSystrayRunning;
            }

            // A sub-agent that is already running returns true without a start; otherwise the
            // result of StartSubAgentAsync is returned.
            isSystrayRunning = await _subAgentControlPlugin.IsSubAgentRunningAsync(systrayId);
            if (!isSystrayRunning)
            {
                _log.Trace($"LaunchIfNotRunning starting Systray");
                isSystrayRunning = await _subAgentControlPlugin.StartSubAgentAsync(systrayId);
            }
            else
            {
                _log.Trace($"LaunchIfNotRunning Systray already running");
            }
            return isSystrayRunning;
        }

        protected virtual void Dispose(bool disposing)
        {
            // _disposed makes repeated Dispose calls do nothing, so the handlers are not removed
            // twice.
            if (!_disposed)
            {
                if (disposing)
                {
                    _operationCache.NewNotificationsRestored -= HandleRestoredNotifications;
                    if (_subAgentPluginCondition != null)
                    {
                        _subAgentPluginCondition.PluginConditionChangeHandler -= SubAgentPluginCondition_PluginConditionChangeHandler;
                    }
                }
                _disposed = true;
            }
        }
    }
}

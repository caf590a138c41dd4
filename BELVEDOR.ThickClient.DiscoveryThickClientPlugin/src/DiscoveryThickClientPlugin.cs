using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using System;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.DiscoveryThickClientPlugin
{
    /// <summary>
    /// Represents the Discovery Thick Client Plugin responsible for initializing and managing
    /// the thick client lifecycle and communicating with the discovery notification plugin.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.AfterDefaultOrderGroup, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Support = PublisherSupport)]
    [DependencyKnownTypes(typeof(IDiscoveryNotificationPlugin))]
    [PluginRequires(Id = DiscNotificationPluginId, Version = DiscNotificationPluginVersion, AllowDynamicResolving = true)]
    public class DiscoveryThickClientPlugin : IThickClientPlugin
    {
        #region Constants and Fields

        // Plugin-related constants
        private const string PluginName = "SytaNixDiscoveryPlugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{89B4DDAC-5675-2BCF-B6E4-3639CA272AEA}";
        private const string PluginDescription = "SytaNix Discovery Notification Plugin";
        private const string PublisherCompany = "SytaNix Applications";
        private const string PublisherSupport = "Contact DCF team.";
        private bool _disposed;

        // Discovery notification plugin constants
        private const string DiscNotificationPluginId = "{896becec-fd5a-450e-87e7-fad20cf2ea34}";
        private const string DiscNotificationPluginVersion = "1.0.0";

        // Internal fields
        private IDiscoveryNotificationPlugin? _discNotificationPlugin;
        private IFrameworkPluginConditionNotification? _discNotificationPluginCondition;
        /// <summary>
        /// Computed once, when the type is first initialized. An exception thrown here surfaces as
        /// a TypeInitializationException wherever the type is first used.
        /// </summary>
        internal static readonly string Sid = GetWindowsUserSid();
        private CancellationToken CancellationToken { get; }
        private CancellationTokenSource StartupCancellationTokenSource { get; } = new();
        private readonly SemaphoreSlim _lock = new(1, 1);
        private readonly IConsole _console;
        private readonly ILog _log;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryThickClientPlugin"/> class.
        /// Subscribes to the plugin manager's startup event to monitor plugin availability.
        /// </summary>
        /// <param name="console">DCF framework console instance used for plugin lifecycle.</param>
        public DiscoveryThickClientPlugin(IConsole console)
        {
            _console = console;
            _log = console.CreateLog("DiscNtf");
            // Captured once, so every scheduled check and notification observes the cancellation
            // issued in Dispose.
            CancellationToken = StartupCancellationTokenSource.Token;

            // Listen for plugin startup events
            ((IPluginManagerExposer)_console).PluginManager.PluginsStarted += PluginManager_PluginsStarted;
        }

        #endregion
        
        #region Event Handlers

        /// <summary>
        /// Handles the PluginsStarted event from the plugin manager.
        /// Registers plugin condition notifications for the Discovery Notification Plugin.
        /// </summary>
        private void PluginManager_PluginsStarted(object? sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Info("PluginManager_PluginsStarted started");

            try
            {
                // A null event argument or an empty list of changed plugins ends the handler
                // without doing anything.
                if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
                {
                    _log.Trace("PluginManager_PluginsStarted No plugins available.");
                    return;
                }

                // Only a started batch that includes the notification plugin continues. The
                // instance itself is then looked up by id rather than taken from the batch.
                if (!pluginsStartedEventArgs.ChangedPlugins.OfType<IDiscoveryNotificationPlugin>().Any())
                {
                    _log.Trace("PluginManager_PluginsStarted DiscoveryNotification Plugin is not available.");
                    return;
                }

                // If the plugin found under this id does not implement the interface, the cast
                // throws, and the catch below logs it.
                _discNotificationPlugin = (IDiscoveryNotificationPlugin?)((IPluginManagerExposer)_console).PluginManager.FindPluginById(DiscNotificationPluginId);
                
                if (_discNotificationPlugin == null)
                {
                    _log.Error("PluginManager_PluginsStarted DiscoveryNotificationPlugin is null");
                    return;
                }

                // A plugin without condition notifications gets no subscription and no initial
                // check.
                _discNotificationPluginCondition = (_discNotificationPlugin as IFrameworkPluginConditionNotification);
                if(_discNotificationPluginCondition == null) return;
                //subscribe for Plugin conditions changes like from Running to PluginErrorCondition
                _discNotificationPluginCondition.PluginConditionChangeHandler += DiscNotificationPluginCondition_PluginConditionChangeHandler;

                // Immediately get the current condition
                _ = Task.Run(GetCurrentDiscoveryNotificationPluginCondition, CancellationToken);
            }
            catch (Exception ex)
            {
                var errorMsg = $"PluginManager_PluginsStarted failed: {ex.Message}";
                _log.Error(ex, errorMsg);
            }
        }

        /// <summary>
        /// Fetches the current condition of the Discovery Notification Plugin and,
        /// when it is running, notifies it that the thick client was opened.
        /// </summary>
        private async Task GetCurrentDiscoveryNotificationPluginCondition()
        {

            // Waiting happens before the try block, so a cancelled wait never reaches the finally
            // and never releases a slot it did not take. The single slot serializes the initial
            // check and every condition-change check.
            await _lock.WaitAsync(CancellationToken);
            _log.Trace($"GetCurrentDiscoveryNotificationPluginCondition lock");
            try
            {
                if (_discNotificationPlugin == null)
                {
                    return;
                }

                // The direct cast holds because this method is only scheduled after the same
                // instance passed the as-check in the startup handler.
                PluginCondition? pluginCondition = await ((IFrameworkPluginConditionNotification)_discNotificationPlugin).CurrentConditionAsync();

                //Handle initial registration from DiscoveryNotification Plugin state 
                if (pluginCondition is PluginErrorCondition)
                {
                    _log.Info($"GetCurrentDiscoveryNotificationPluginCondition plugin is in {nameof(PluginErrorCondition)}");
                }
                else if (pluginCondition is PluginRunningCondition)
                {
                    _log.Info($"GetCurrentDiscoveryNotificationPluginCondition plugin is in {nameof(PluginRunningCondition)}");
                    // This is called on every observed Running condition, so each transition back
                    // to Running sends the notification again.
                    await SetThickClientAsync(_discNotificationPlugin);
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"GetCurrentDiscoveryNotificationPluginCondition failed with error - {ex.Message}";
                _log.Error(ex, errorMsg);
                // The caller discards the Task.Run result, so this exception ends up on an
                // unobserved faulted task.
                throw new NotificationPluginException(errorMsg);
            }
            finally
            {
                _lock.Release();
                _log.Trace($"GetCurrentDiscoveryNotificationPluginCondition unlock");
            }
        }
        
        /// <summary>
        /// Invokes thick client opened notification to Discovery Notification Plugin
        /// </summary>
        private async Task SetThickClientAsync(IDiscoveryNotificationPlugin discNotificationPlugin)
        {
            await discNotificationPlugin.ThickClientOpened(Sid, CancellationToken);
            _log.Debug("ThickClientOpened is invoked");
        }
        
        /// <summary>
        /// Triggered when the Discovery Notification Plugin's state changes.
        /// Re-evaluates the plugin's current condition.
        /// </summary>
        private void DiscNotificationPluginCondition_PluginConditionChangeHandler(object? sender, EventArgs e)
        {
            // Fire-and-forget. Overlapping change events queue up on the lock and run one after
            // another.
            _ = Task.Run(GetCurrentDiscoveryNotificationPluginCondition, CancellationToken);
        }

        /// <summary>
        /// Retrieves the Windows user SID for the current user context.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private static string GetWindowsUserSid()
        {
            string? sid;
            try
            {
                sid = WindowsIdentity.GetCurrent().User?.Value;
            }
            catch (SecurityException)
            {
                // A SecurityException while reading the process identity falls back to the
                // interactive session user.
                using var interactiveUser = InteractiveUser.FindCurrent();
                sid = interactiveUser.Sid;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"GetWindowsUserSid failed: {ex.Message}");
            }

            // A null or blank SID from the process identity also falls back to the interactive
            // user.
            if (!string.IsNullOrWhiteSpace(sid))
                return sid;

            return InteractiveUser.FindCurrent().Sid;
        }
        ///<summary>
        ///Dispose of the resources used by the DiscoveryThickClient.
        ///</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls have no further effect.
            if (_disposed)
                return;

            if (disposing)
            {
                _lock.Dispose();
                // Cancelling prevents queued Task.Run checks from starting and cancels pending
                // waits on the token.
                StartupCancellationTokenSource.Cancel();
                StartupCancellationTokenSource.Dispose();
                ((IPluginManagerExposer)_console).PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                
                // This is only set once the startup handler reached the subscription step, so it
                // is null when no handler was attached.
                if (_discNotificationPluginCondition != null)
                {
                    _discNotificationPluginCondition.PluginConditionChangeHandler -= DiscNotificationPluginCondition_PluginConditionChangeHandler;
                }
            }

            _disposed = true;
        }
        #endregion
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.ThickClient.PreferencesPlugin.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;

/// <summary>
/// Service responsible for managing notification preferences.
/// Implements <see cref="INotificationPreferenceService"/> and handles plugin events.
/// </summary>
namespace BELVEDOR.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// Plugin calls are only forwarded once PluginsStarted has reported an
    /// INotificationPreferenceUnelevated plugin; until then the reads return false and the write
    /// does nothing.
    /// </summary>
    public class NotificationPreferenceService : INotificationPreferenceService, IDisposable
    {
        private readonly IConsole _console;
        private readonly ILog _log;

        /// <summary>
        /// Reference to the notification preference plugin.
        /// </summary>
        private INotificationPreferenceUnelevated _notificationPreferencePlugin;

        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationPreferenceService"/> class.
        /// Subscribes to plugin manager events to detect plugin availability.
        /// </summary>
        public NotificationPreferenceService(IConsole console, ILog log)
        {
            Requires.NotNull(console, nameof(console));
            Requires.NotNull(log, nameof(log));

            _console = console;
            _log = log;

            // The plugin reference is filled in only by this handler, so the service has to be
            // created before the plugin manager raises PluginsStarted or it stays without a
            // plugin.
            _console.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
        }

        /// <summary>
        /// Asynchronously gets the notification preference for a given system tray ID and priority.
        /// </summary>
        /// <param name="systrayId">Unique identifier for the system tray.</param>
        /// <param name="priority">Notification priority.</param>
        /// <returns>True if notifications are preferred; otherwise false.</returns>
        public async Task<bool> GetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority)
        {
            // Before the plugin starts, callers get false, which cannot be told apart from a
            // stored "do not notify" answer; only the error log shows the difference.
            if (_notificationPreferencePlugin == null)
            {
                _log.Error($"{nameof(GetNotificationPreferenceAsync)} NotificationPreference Plugin is null");
                return false;
            }

            return await _notificationPreferencePlugin.GetNotificationPreferenceAsync(systrayId, priority);
        }

        /// <summary>
        /// Asynchronously sets the notification preference for a given system tray ID and priority.
        /// </summary>
        /// <param name="systrayId">Unique identifier for the system tray.</param>
        /// <param name="priority">Notification priority.</param>
        /// <param name="allowNotifications">Whether to allow notifications.</param>
        public async Task SetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority, bool allowNotifications)
        {
            if (_notificationPreferencePlugin == null)
            {
                _log.Error($"{nameof(SetNotificationPreferenceAsync)} NotificationPreference Plugin is null");
                // The write is dropped without an exception, so a caller cannot tell that the
                // preference was not saved.
                return;
            }

            await _notificationPreferencePlugin.SetNotificationPreferenceAsync(systrayId, priority, allowNotifications);
        }

        /// <summary>
        /// Checks whether a notification preference exists for a given system tray ID and priority.
        /// </summary>
        /// <param name="systrayId">Unique identifier for the system tray.</param>
        /// <param name="priority">Notification priority.</param>
        /// <returns>True if a preference exists; otherwise false.</returns>
        public async Task<bool> NotificationPreferenceExistsAsync(Guid systrayId, NotificationPriority priority)
        {
            // A missing plugin reads as "no preference exists", the same answer as an empty store.
            if (_notificationPreferencePlugin == null)
            {
                _log.Error($"{nameof(NotificationPreferenceExistsAsync)} NotificationPreference Plugin is null");
                return false;
            }

            return await _notificationPreferencePlugin.NotificationPreferenceExistsAsync(systrayId, priority);
        }

        /// <summary>
        /// Releases all resources used by the service.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the PluginsStarted event to initialize plugin references.
        /// </summary>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Info($"{nameof(PluginManager_PluginsStarted)} Invoked in {nameof(NotificationPreferenceService)}");

            // The event can fire more than once, for different sets of started plugins; an empty
            // or null set leaves any earlier reference unchanged.
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                _log.Info($"{nameof(PluginManager_PluginsStarted)}: No plugins found in the event args");
                return;
            }

            // The event args are used only to decide whether to look up the plugin; the reference
            // itself comes from FindPluginByType, and that result is stored even if it is null.
            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<INotificationPreferenceUnelevated>().Any())
            {
                _log.Info($"{nameof(PluginManager_PluginsStarted)}: No {nameof(INotificationPreferenceUnelevated)} plugins found in the event args");
                return;
            }

            _notificationPreferencePlugin = (INotificationPreferenceUnelevated)_console.PluginManager.FindPluginByType(typeof(INotificationPreferenceUnelevated), PluginResolution.Default);
            _log.Trace($"{nameof(INotificationPreferenceUnelevated)} is available");
        }

        /// <summary>
        /// Releases resources used by the service, unsubscribing from plugin events.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unsubscribing stops the plugin manager from calling back into a disposed service
                // and from keeping it alive.
                _console.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
            }

            _disposed = true;
        }
    }
}

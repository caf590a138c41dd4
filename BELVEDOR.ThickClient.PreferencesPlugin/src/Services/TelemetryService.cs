using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.ConsolePreferencesHelperPlugin.Interfaces;
using INGAConsolePreferencesHelperPlugin = BELVEDOR.ConsolePreferencesHelperPlugin.Interfaces.IConsolePreferenceHelper;

namespace BELVEDOR.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// Service responsible for managing telemetry user preferences, including plugin detection and event handling.
    /// </summary>
    public class TelemetryService : ITelemetryService, IDisposable
    {
        /// <summary>
        /// This wraps the preferences helper plugin for generic get, exist and set calls. It
        /// follows the same late-binding pattern, and every data call throws when the plugin has
        /// not started.
        /// </summary>
        private readonly IConsole _console;
        private readonly ILog _log;

        /// <summary>
        /// Reference to the INGAConsolePreferencesHelperPlugin plugin.
        /// </summary>
        private INGAConsolePreferencesHelperPlugin? _consolePrefHelper;

        /// <summary>
        /// Reference to the plugin condition notification interface for the preferences plugin.
        /// </summary>
        private IFrameworkPluginConditionNotification? _prefPluginCondition;

        /// <summary>
        /// Occurs when the preference plugin condition changes.
        /// </summary>
        public event EventHandler<PluginCondition>? PreferencePluginConditionEvent;

        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryService"/> class.
        /// </summary>
        /// <param name="console">The framework's IConsole interface.</param>
        /// <param name="log">The framework's ILog interface.</param>
        public TelemetryService(IConsole console, ILog log)
        {
            Requires.NotNull(console, nameof(console));
            Requires.NotNull(log, nameof(log));

            _console = console;
            _log = log;

            _console.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
        }

        /// <summary>
        /// Asynchronously retrieves a user preference by its unique identifier.
        /// </summary>
        /// <typeparam name="T">The type of the preference data.</typeparam>
        /// <param name="preferenceId">The unique identifier of the preference.</param>
        /// <returns>The preference data as an object, or null if not found.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the ConsolePreferenceHelper plugin is null.</exception>
        public async Task<object> GetUserPreferenceAsync<T>(Guid preferenceId)
        {
            if (_consolePrefHelper == null)
            {
                throw new InvalidOperationException("ConsolePreferenceHelper plugin is null");
            }

            // The helper's result is cast to Task<object>. If the helper returns a differently
            // typed Task, the cast throws InvalidCastException; T only chooses the helper overload
            // and does not type the result.
            return await (Task<object>)_consolePrefHelper.GetUserPreference<T>(preferenceId);
        }

        /// <summary>
        /// Asynchronously checks whether a user preference exists for the specified identifier.
        /// </summary>
        /// <param name="preferenceId">The unique identifier of the preference.</param>
        /// <returns>True if the preference exists; otherwise, false.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the ConsolePreferenceHelper plugin is null.</exception>
        public async Task<bool> UserPreferenceExistAsync(Guid preferenceId)
        {
            if (_consolePrefHelper == null)
            {
                throw new InvalidOperationException("ConsolePreferenceHelper plugin is null");
            }

            return await _consolePrefHelper.UserPreferenceExist(preferenceId);
        }

        /// <summary>
        /// Sets the user preference for a specific identifier and stores the value.
        /// </summary>
        /// <param name="preferenceId">The unique identifier of the preference.</param>
        /// <param name="preferenceData">The preference value to be set.</param>
        /// <returns>Task</returns>
        /// <exception cref="InvalidOperationException">Thrown if the ConsolePreferenceHelper plugin is null.</exception>
        public Task SetUserPreferenceAsync(Guid preferenceId, object preferenceData)
        {
            if (_consolePrefHelper == null)
            {
                throw new InvalidOperationException("ConsolePreferenceHelper plugin is null");
            }

            // The helper's task is returned without being awaited, so the null guard throws
            // synchronously at the call, while helper failures surface when the returned task is
            // awaited.
            return _consolePrefHelper.SetUserPreference(preferenceId, preferenceData);
        }

        /// <summary>
        /// Asynchronously fetches the condition of the telemetry preference plugin.
        /// </summary>
        /// <returns>A PluginCondition representing the status of the preference plugin.</returns>
        public async Task<PluginCondition> GetPreferencePluginConditionAsync()
        {
            // An error condition is returned instead of null, so callers can tell "plugin not
            // started" apart from a real condition.
            if (_prefPluginCondition == null)
            {
                return new PluginErrorCondition();
            }

            return await _prefPluginCondition.CurrentConditionAsync();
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
        /// Handles the PluginsStarted event to initialize plugin references and subscribe to events.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="pluginsStartedEventArgs">The event data containing changed plugins.</param>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            _log.Info($"{nameof(PluginManager_PluginsStarted)} started");

            // Started plugins of other types leave the current helper reference in place; only a
            // batch that includes the helper type triggers a new lookup.
            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<INGAConsolePreferencesHelperPlugin>().Any())
            {
                return;
            }

            // The lookup result is stored even if it is null. The data calls then throw "plugin is
            // null" just as they would if the plugin had never started.
            _consolePrefHelper = (INGAConsolePreferencesHelperPlugin)_console.PluginManager.FindPluginByType(typeof(INGAConsolePreferencesHelperPlugin), PluginResolution.Default);
            _log.Trace("ConsolePreferenceHelper is available");

            _prefPluginCondition = _consolePrefHelper as IFrameworkPluginConditionNotification;

            // A helper without condition notifications still serves data calls, but
            // PreferencePluginConditionEvent is never raised for it.
            if (_prefPluginCondition is null)
            {
                return;
            }

            // The current condition is read first and the change subscription comes after, so a
            // change between the two steps is still reported once the subscription is in place.
            GetPreferencePluginCondition();

            _prefPluginCondition.PluginConditionChangeHandler += PrefPlugin_OnConditionChangeHandler;
            // Repeated PluginsStarted events that include the helper add this handler again, so
            // each condition change can raise the event more than once.
            _log.Trace($"Subscribed to plugin condition changes on _prefPlugin/_consolePrefHelper");
        }

        /// <summary>
        /// Asynchronously fetches the current condition of the telemetry preference plugin and raises an event.
        /// </summary>
        private void GetPreferencePluginCondition()
        {
            // This is not awaited and runs on the thread pool, so subscribers must expect the
            // event on a background thread and possibly out of order with other changes.
            Task.Run(async () =>
            {
                if (_prefPluginCondition == null)
                {
                    return;
                }

                var condition = await _prefPluginCondition.CurrentConditionAsync();
                // Null conditions are not forwarded, so every raised event carries a value.
                if (condition is not null)
                {
                    _log.Info($"Preference Plugin is {condition}");

                    PreferencePluginConditionEvent?.AsyncFireAndForget(this, condition, CancellationToken.None, _log);
                }
            });
        }

        /// <summary>
        /// Handles the condition change event of the preference plugin.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PrefPlugin_OnConditionChangeHandler(object sender, EventArgs e)
        {
            GetPreferencePluginCondition();
        }

        /// <summary>
        /// Releases resources used by the service, unsubscribing from plugin manager and plugin events.
        /// </summary>
        /// <param name="disposing">True if called from Dispose; False if called from finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _console.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;

                // Only the last condition source is unsubscribed; subscriptions made on an earlier
                // helper instance are not removed here.
                if (_prefPluginCondition is not null)
                {
                    _prefPluginCondition.PluginConditionChangeHandler -= PrefPlugin_OnConditionChangeHandler;
                }
            }

            _disposed = true;
        }
    }
}

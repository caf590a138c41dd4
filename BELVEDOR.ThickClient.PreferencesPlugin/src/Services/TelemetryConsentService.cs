using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using ITelemetryConsent = BELVEDOR.Manager.Interfaces.ITelemetryConsent;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Common.Extensions;

namespace BELVEDOR.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// Service responsible for managing telemetry consent, including plugin detection and event handling.
    /// </summary>
    public class TelemetryConsentService : ITelemetryConsentService, IDisposable
    {
        /// <summary>
        /// Unlike the notification service, the consent calls throw InvalidOperationException when
        /// the plugin is missing, so callers must catch it or wait for the condition event.
        /// </summary>
        private readonly IConsole _console;
        private readonly ILog _log;

        /// <summary>
        /// Reference to the telemetry consent update unelevated plugin.
        /// </summary>
        private ITelemetryConsentUpdateUnelevated? _telemetryConsentPlugin;

        /// <summary>
        /// Reference to the plugin condition notification interface for the telemetry consent plugin.
        /// </summary>
        private IFrameworkPluginConditionNotification? _telemetryConsentPluginCondition;

        /// <summary>
        /// Occurs when the telemetry consent plugin condition changes.
        /// </summary>
        public event EventHandler<PluginCondition>? TelemetryConsentPluginConditionEvent;

        /// <summary>
        /// Occurs when the telemetry consent value changes.
        /// </summary>
        public event EventHandler? TelemetryConsentValueChanged;

        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryConsentService"/> class.
        /// </summary>
        /// <param name="console">The framework's IConsole interface.</param>
        /// <param name="log">The framework's ILog interface.</param>
        public TelemetryConsentService(IConsole console, ILog log)
        {
            Requires.NotNull(console, nameof(console));
            Requires.NotNull(log, nameof(log));

            _console = console;
            _log = log;

            _console.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
        }

        /// <summary>
        /// Asynchronously fetches the condition of the Telemetry Consent plugin.
        /// </summary>
        /// <returns>A PluginCondition for telemetry consent.</returns>
        public async Task<PluginCondition> GetTelemetryConsentPluginConditionAsync()
        {
            // With no condition source yet, an error condition is reported instead of null, so
            // callers always get a value to show.
            if (_telemetryConsentPluginCondition is null)
            {
                return new PluginErrorCondition();
            }

            return await _telemetryConsentPluginCondition.CurrentConditionAsync();
        }

        /// <summary>
        /// Asynchronously retrieves the current telemetry consent value from the plugin.
        /// </summary>
        /// <returns>True if telemetry consent is granted, otherwise false.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the plugin is null.</exception>
        public async Task<bool> GetTelemetryConsentValueAsync()
        {
            if (_telemetryConsentPlugin == null)
            {
                throw new InvalidOperationException("TelemetryConsentUpdateUnelevated plugin is null");
            }

            return await _telemetryConsentPlugin.GetTelemetryConsentAsync();
        }

        /// <summary>
        /// Asynchronously sends the TelemetryConsentUpdateUnelevated and updates the console via ITelemetryConsentUpdateUnelevated.
        /// </summary>
        /// <param name="customerConsent">True if providing consent, false otherwise.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <exception cref="InvalidOperationException">Thrown if the plugin is null.</exception>
        public async Task UpdateTelemetryConsentValueUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken)
        {
            if (_telemetryConsentPlugin == null)
            {
                throw new InvalidOperationException("TelemetryConsentUpdateUnelevated plugin is null");
            }

            await _telemetryConsentPlugin.UpdateTelemetryConsentUnelevatedAsync(customerConsent, cancellationToken);
        }

        /// <summary>
        /// Releases all resources used by this service.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the PluginsStarted event to initialize plugin references and subscribe to events.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="pluginsStartedEventArgs">Event arguments containing changed plugins.</param>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            _log.Info($"{nameof(PluginManager_PluginsStarted)} started");

            // Every later PluginsStarted that includes this plugin type runs the steps below
            // again. The earlier plugin and condition handlers are not removed first, so a repeat
            // can leave more than one subscription.
            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<ITelemetryConsentUpdateUnelevated>().Any())
            {
                return;
            }

            _telemetryConsentPlugin = (ITelemetryConsentUpdateUnelevated)_console.PluginManager.FindPluginByType(typeof(ITelemetryConsentUpdateUnelevated), PluginResolution.Default);
            _log.Trace("TelemetryConsentUpdateUnelevated is available");

            // Guard for casting.
            _telemetryConsentPluginCondition = _telemetryConsentPlugin as IFrameworkPluginConditionNotification;

            if (_telemetryConsentPluginCondition is null)
            {    
                return;
            }

            // The current condition is fetched once right away, because the change handler fires
            // only on later changes.
            GetTelemetryConsentPluginCondition();

            _telemetryConsentPluginCondition.PluginConditionChangeHandler += TelemetryConsentPlugin_OnConditionChangeHandler;
            _log.Trace("Subscribed to plugin condition changes on TelemetryConsentPlugin");

            _telemetryConsentPlugin.TelemetryConsentChanged += TelemetryConsentPlugin_TelemetryConsentChanged;
            _log.Trace("Subscribed to TelemetryConsent changes on TelemetryConsentPlugin");
        }

        /// <summary>
        /// Invokes the TelemetryConsentValueChanged event safely.
        /// </summary>
        private void TelemetryConsentPlugin_TelemetryConsentChanged(object sender, EventArgs eventArgs)
        {
            // The plugin's own event args are replaced with EventArgs.Empty, and the sender
            // becomes this service. Handlers run without being awaited; AsyncFireAndForget is
            // given the log.
            TelemetryConsentValueChanged?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
        }

        /// <summary>
        /// Asynchronously fetches the current condition of the Telemetry Consent plugin and raises an event.
        /// </summary>
        private void GetTelemetryConsentPluginCondition()
        {
            // This runs on a thread-pool task that nobody awaits, so the condition event may
            // arrive after this method returns and on a non-UI thread. Any WPF handler has to
            // dispatch to the UI thread itself.
            Task.Run(async () =>
            {
                // The field is read again inside the task because it may have been replaced or
                // cleared by the time the task runs.
                if (_telemetryConsentPluginCondition is null)
                {
                    return;
                }

                var condition = await _telemetryConsentPluginCondition.CurrentConditionAsync();
                // A null condition is skipped, so subscribers never receive null.
                if (condition is not null)
                {
                    _log.Info($"TelemetryConsent Plugin is {condition}");

                    TelemetryConsentPluginConditionEvent?.AsyncFireAndForget(this, condition, CancellationToken.None, _log);
                }
            });
        }

        /// <summary>
        /// Handles the condition change event of the Telemetry Consent plugin.
        /// </summary>
        private void TelemetryConsentPlugin_OnConditionChangeHandler(object sender, EventArgs e)
        {
            GetTelemetryConsentPluginCondition();
        }

        /// <summary>
        /// Releases resources used by the service, unsubscribing from plugin manager and plugin events.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _console.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;

                // Both plugin-side handlers are removed here; otherwise the longer-lived plugin
                // would keep this service reachable after disposal.
                if (_telemetryConsentPluginCondition is not null)
                {
                    _telemetryConsentPluginCondition.PluginConditionChangeHandler -= TelemetryConsentPlugin_OnConditionChangeHandler;
                }

                if (_telemetryConsentPlugin is not null)
                {
                    _telemetryConsentPlugin.TelemetryConsentChanged -= TelemetryConsentPlugin_TelemetryConsentChanged;
                }
            }

            _disposed = true;
        }
    }
}

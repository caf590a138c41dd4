/*
 * Connects the agent's plugin manager to a telemetry consent plugin. When plugins start, the first
 * started plugin implementing ITelemetryConsent is captured. Its consent change notifications are
 * raised again as a resolved boolean, and if it also reports framework plugin conditions, its
 * current condition is tracked. Callers asking for consent first wait on an auto-reset event,
 * which is set once that plugin reports a running condition, and then query the plugin. A
 * GetTelemetryConsentException during the lookup, or no captured plugin, yields false.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

using DotNext.Threading;

using BELVEDOR.Manager.Interfaces;

namespace Torritix.RENLABEX.Orchestration {
    internal interface IConsentHelper : IDisposable
    {
        event EventHandler<bool>? TelemetryConsentChanged;
        Task<bool> GetCurrentConsentAsync(CancellationToken ct);
        Task WaitForAvailabilityAsync(CancellationToken ct);
    }

    internal class ConsentHelper : IConsentHelper
    {
        private readonly IAgent _agent;
        private ITelemetryConsent? _telemetryConsent;

        private readonly IDtpLog? _log;
        /// <summary>
        /// Supplies the token for work started from plugin events, which has no caller token of its
        /// own.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new();

        /// <summary>
        /// Starts as an error condition so that WaitForAvailabilityAsync blocks until
        /// RefreshCondition stores the plugin's real condition.
        /// </summary>
        private PluginCondition _telemetryConsentCondition = new PluginErrorCondition();
        /// <summary>
        /// Auto-reset, so each Set releases a single waiter; that is why WaitForAvailabilityAsync
        /// sets it again after it wakes.
        /// </summary>
        private readonly AsyncAutoResetEvent _telemetryConsentEvent = new AsyncAutoResetEvent(initialState: false);

        public event EventHandler<bool>? TelemetryConsentChanged;

        public ConsentHelper(IAgent agent)
        {
            _agent = agent;
            _log = DtpLog.Create("ConsentHelper");

            //Subscribing to plugin start event
            ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted += PluginManagerOnPluginsStarted;
        }

        /// <summary>
        /// Blocks until the consent plugin has reported running, then asks it for consent; returns
        /// false when no plugin has been captured.
        /// </summary>
        public async Task<bool> GetCurrentConsentAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            await WaitForAvailabilityAsync(ct).ConfigureAwait(false);
            return await GetTelemetryConsentAsync(ct).ConfigureAwait(false);
        }

        public async Task WaitForAvailabilityAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Waits only while the stored condition is the error condition; any other stored
            // condition returns at once.
            if(_telemetryConsentCondition is PluginErrorCondition) {
                await _telemetryConsentEvent.WaitAsync(ct).ConfigureAwait(false);
                // Pass the signal on so that any other pending waiter is released as well.
                _telemetryConsentEvent.Set();
            }
        }
        private void PluginManagerOnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Takes the first plugin in the batch that implements ITelemetryConsent; a later batch
            // containing one replaces the reference and adds another change handler.
            if (e.ChangedPlugins.FirstOrDefault(o => o is ITelemetryConsent) is ITelemetryConsent telemetryConsent)
            {
                _telemetryConsent = telemetryConsent;

                // An async lambda assigned to an event handler is async void, so exceptions are
                // caught inside rather than left to escape to the plugin that raised the event.
                _telemetryConsent.TelemetryConsentChanged += async (_, _) =>
                {
                    try
                    {
                        // make sure to raise the event with a resolved consent and not with a task pending
                        TelemetryConsentChanged?.Invoke(this, await GetTelemetryConsentAsync(_tokenSource.Token).ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex, "Error getting telemetry consent.");
                    }
                };

                if (_telemetryConsent is IFrameworkPluginConditionNotification frameworkPluginCondition)
                {
                    // The returned task is discarded, so failures surface only through the log in
                    // RefreshCondition.
                    _ = CheckForConditionAsync(frameworkPluginCondition, _tokenSource.Token).ConfigureAwait(false);
                }
            }
        }

        private async Task CheckForConditionAsync(IFrameworkPluginConditionNotification frameworkPluginCondition, CancellationToken ct)
        {
            if(ct.IsCancellationRequested) {
                return;
            }

            if (frameworkPluginCondition!=null)
            {
                // Re-reads the condition on every change notification, so the stored condition
                // follows the plugin over time.
                frameworkPluginCondition.PluginConditionChangeHandler += async (s, e) =>
                {
                    await RefreshCondition(ct).ConfigureAwait(false);
                };

                // The first read covers a plugin that is already running before any change
                // notification arrives.
                await RefreshCondition(ct).ConfigureAwait(false);
            }

            async Task RefreshCondition(CancellationToken ct) {
                if(ct.IsCancellationRequested) {
                    return;
                }
                try
                {
                    var condition = await frameworkPluginCondition!.CurrentConditionAsync().ConfigureAwait(false);
                    _telemetryConsentCondition = condition;
                    if ((_telemetryConsentCondition is PluginRunningCondition))
                    {
                        if (ct.IsCancellationRequested) {
                            return;
                        }
                        if(frameworkPluginCondition is ITelemetryConsent) {
                            // Only a running condition from the consent plugin itself releases
                            // waiters; the IsSet check skips a Set while the signal is still
                            // pending.
                            if(!_telemetryConsentEvent.IsSet) {
                                _telemetryConsentEvent.Set();
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    _log?.Error(ex, "Error checking for condition.");
                }
            }
        }

        private async Task<bool> GetTelemetryConsentAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (_telemetryConsent is not null)
            {
                try
                {
                    return await _telemetryConsent!.GetTelemetryConsentAsync().ConfigureAwait(false);
                }
                catch (GetTelemetryConsentException ex)
                {
                    _log?.Error(ex, "Exception occurred while getting telemetry consent.");
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the PluginsStarted subscription made in the constructor.
        /// </summary>
        public void Dispose()
        {
            ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted -= PluginManagerOnPluginsStarted;
        }
    }
}

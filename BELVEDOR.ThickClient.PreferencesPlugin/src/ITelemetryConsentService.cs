using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.PluginConditions;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// This class manages collecting data from the <see cref="BELVEDOR.Client.ITelemetryConsent"/> plugin
    /// </summary>
    public interface ITelemetryConsentService : IDisposable
    {
        /// <summary>
        /// Telemetry consent plugin condition changed.
        /// </summary>
        event EventHandler<PluginCondition>? TelemetryConsentPluginConditionEvent;

        /// <summary>
        /// Telemetry value was granted.
        /// </summary>
        event EventHandler? TelemetryConsentValueChanged;

        /// <summary>
        /// Fetches the Condition of the Telemetry Consent value plugin.
        /// </summary>
        /// <returns><see cref="PluginCondition"/>.</returns>
        public Task<PluginCondition> GetTelemetryConsentPluginConditionAsync();

        /// <summary>
        /// Sends the TelemetryConsentUpdateUnelevated and updates the console via ITelemetryConsentUpdateUnelevated.
        /// </summary>
        /// <param name="customerConsent">True if providing consent, false otherwise.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>Task.</returns>
        public Task UpdateTelemetryConsentValueUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the current telemetry consent value from the plugin.
        /// </summary>
        /// <returns>True if telemetry consent is granted, otherwise false.</returns>
        public Task<bool> GetTelemetryConsentValueAsync();
    }
}

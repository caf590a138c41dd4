using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// The telemetry consent plugin as the agent's telemetry plugin reads and updates the customer's consent.
    /// </summary>
    public interface ITelemetryConsentUpdate : IFrameworkPlugin
    {
        event EventHandler TelemetryConsentChanged;

        Task<bool> GetTelemetryConsentAsync();

        Task UpdateTelemetryConsentAsync(bool customerConsent, CancellationToken cancellationToken);
    }
}

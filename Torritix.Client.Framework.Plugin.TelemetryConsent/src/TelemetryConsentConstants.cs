/*
 * Holds the registry key paths and value names the consent code uses. ConsentOverride is read from
 * the notification-manager key, and ConsentConfirmed is read and written under the shared
 * telemetry key.
 */
using System.Diagnostics.CodeAnalysis;

namespace BELVEDOR.TelemetryConsentPlugin
{
    [ExcludeFromCodeCoverage]
    public static class TelemetryConsentConstants
    {
        public static readonly string TelemetryConsentOverridePath = @"SOFTWARE\Torritix\Notification Manager\Telemetry";

        public static readonly string TelemetryRegKey = @"SOFTWARE\\Torritix\\DCFShared\\Telemetry";
        public static readonly string ConsentConfirmedRegValue = @"ConsentConfirmed";
        public static readonly string ConsentOverrideRegValue = @"ConsentOverride";
    }
}

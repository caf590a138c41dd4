namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Outcome of one fingerprint authentication. Vendor and timestamp come from the base class.
/// </summary>
public class FingerprintAuthenticationResult : BaseControlVaultTelemetryData
{
    /// <summary>
    /// Gets the type of fingerprint sensor.
    /// </summary>
    public TELEMETRY_FP_TYPES FingerprintSensorType { get; init; }

    /// <summary>
    /// Gets the result of the authentication process.
    /// </summary>
    public TELEMETRY_FP_AUTH_RESULT AuthenticationResult { get; init; }
}

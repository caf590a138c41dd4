namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Timing of one fingerprint authentication, in milliseconds. Read and process times are ushort, so
/// they top out at 65535 ms; the match time is uint and holds larger values.
/// </summary>
public class FingerprintAuthenticationPerformance : BaseControlVaultTelemetryData
{
    /// <summary>
    /// Gets the type of fingerprint sensor.
    /// </summary>
    public TELEMETRY_FP_TYPES FingerprintSensorType { get; init; }

    /// <summary>
    /// Gets the number of fingers that matched during authentication.
    /// </summary>
    public byte NoFingersMatched { get; init; }

    /// <summary>
    /// Gets the time duration (in milliseconds) taken to read the finger print.
    /// </summary>
    public ushort TimeToReadFinger { get; init; }

    /// <summary>
    /// Gets the time duration (in milliseconds) taken to process the raw fingerprint sample.
    /// </summary>
    public ushort TimeToProcessSample { get; init; }

    /// <summary>
    /// Gets the time duration (in milliseconds) taken to compare the processed finger print sample against all enrolled fingerprint templates.
    /// </summary>
    public uint TimeToMatchSampleAgainstAllTemplates { get; init; }
}

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Enrollment telemetry record. Vendor and timestamp come from the base class, and the init-only
/// properties are set once at creation.
/// </summary>
public class FingerprintEnrollData : BaseControlVaultTelemetryData
{
    /// <summary>
    /// Gets the type of fingerprint sensor.
    /// </summary>
    public TELEMETRY_FP_TYPES FingerprintSensorType { get; init; }

    /// <summary>
    /// Gets the size of the fingerprint template.
    /// </summary>
    public uint TemplateSize { get; init; }

    /// <summary>
    /// Gets the number of fingers enrolled during the enrollment process.
    /// </summary>
    public byte FingerCountDuringEnrollment { get; init; }

    /// <summary>
    /// Gets the status of fingerprint enrollment.
    /// </summary>
    public TELEMETRY_FP_ENROLL_RESULT EnrollStatus { get; init; }
}

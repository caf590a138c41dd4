namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// The common part of every Control Vault telemetry record.
/// </summary>
public class BaseControlVaultTelemetryData
{
    /// <summary>
    /// The vendor of the Control Vault.
    /// </summary>
    public ControlVaultVendorName Name;

    /// <summary>
    /// The time the record was taken.
    /// </summary>
    public DateTimeOffset Timestamp;
}

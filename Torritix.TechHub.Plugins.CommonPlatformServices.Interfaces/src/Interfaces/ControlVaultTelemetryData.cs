namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

// ReSharper disable once InconsistentNaming
/// <summary>
/// Represents a generic structure used to store Control Vault telemetry data.
/// </summary>
public class ControlVaultTelemetryData(ControlVaultTelemetryRecordType type, BaseControlVaultTelemetryData data) : IControlVaultTelemetryData
{
    /// <summary>
    /// GetData casts this to the requested type, so asking for a type the record does not hold
    /// throws InvalidCastException.
    /// </summary>
    private readonly BaseControlVaultTelemetryData _data = data;

    /// <summary>
    /// Gets the Control Vault telemetry data type.
    /// </summary>
    public ControlVaultTelemetryRecordType Type { get; } = type;

    /// <inheritdoc />
    public T GetData<T>() where T : BaseControlVaultTelemetryData => (T)this._data;
}

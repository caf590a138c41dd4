namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>The fingerprint reader vendors whose telemetry is read.</summary>
public enum ControlVaultVendorName
{
    Broadcom
}

/// <summary>The kinds of fingerprint telemetry records.</summary>
public enum ControlVaultTelemetryRecordType
{
    FpEnroll,
    FpAuthenticationResult,
    FpAuthenticationPerformance
}

/// <summary>The reader's sensor type, as the telemetry record reports it.</summary>
public enum TELEMETRY_FP_TYPES : byte
{
}

/// <summary>An authentication's result code, as the telemetry record reports it.</summary>
public enum TELEMETRY_FP_AUTH_RESULT : byte
{
}

/// <summary>An enrollment's result code, as the telemetry record reports it.</summary>
public enum TELEMETRY_FP_ENROLL_RESULT : byte
{
}

/// <summary>The panel inverter lamp's status, as the fault status flags report it.</summary>
public enum InverterLampStatus
{
}

/// <summary>A fingerprint telemetry record: its kind and its data.</summary>
public interface IControlVaultTelemetryData
{
    ControlVaultTelemetryRecordType Type { get; }

    T GetData<T>() where T : BaseControlVaultTelemetryData;
}

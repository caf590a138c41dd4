namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Represents WMI DM InverterLampFaultStatus metric values.
/// </summary>
/// <param name="someFault">Indicates whether there are any faults in the lamp. See: https://learn.microsoft.com/dotnet/api/microsoft.management.infrastructure.cimproperty.value#microsoft-management-infrastructure-cimproperty-value.</param>
/// <param name="thermalFault">Indicates whether lamp over-heating occurred. See: https://learn.microsoft.com/dotnet/api/microsoft.management.infrastructure.cimproperty.value#microsoft-management-infrastructure-cimproperty-value.</param>
/// <param name="overCurrentFailure">Indicates whether there currently is a lamp over-current condition.</param>
/// <param name="lampStatus">Provides indication whether lamp is: (not present, cold start to turn ON, hot start to turn ON, turning OFF).</param>
public struct FaultStatusFlag(int someFault, int thermalFault, int overCurrentFailure, InverterLampStatus lampStatus)
{
    /// <summary>
    /// The type is a struct with settable properties, so each copy is independent and changing a
    /// copy leaves the original unchanged. The flags stay ints as passed in, with no range check.
    /// </summary>
    public int SomeFault { get; set; } = someFault;
    public int ThermalFault { get; set; } = thermalFault;
    public int OverCurrentFailure { get; set; } = overCurrentFailure;
    public InverterLampStatus LampStatus { get; set; } = lampStatus;
};

/*
 * Carries one ThermalMode value, set by the constructor and read-only after that.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

public class ThermalManagementPayload
{
    public ThermalMode ThermalMode { get; }

    public ThermalManagementPayload(ThermalMode thermalMode)
    {
        this.ThermalMode = thermalMode;
    }
}

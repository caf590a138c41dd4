namespace Torritix.UUE.CoreCommon.Power.Models;

/// <summary>
/// Battery charge status enumeration.
/// </summary>
public enum BatteryChargeStatusModel : uint
{
    /// <summary>
    /// Zero means no battery is present, not an idle battery.
    /// </summary>
    NotPresent = 0,
    Discharging = 1,
    Idle = 2,
    Charging = 3
}

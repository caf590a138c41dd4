namespace Torritix.UUE.CoreCommon.Power.Models;

/// <summary>
/// Enumeration model for battery pack Health State.
/// </summary>
/// <remarks>
/// Information is taken from http://msdn.microsoft.com/en-us/library/windows/desktop/aa965686(v=vs.85).aspx
/// </remarks>
public enum BatteryHealthStateModel
{
    /// <summary>
    /// Health state unknown.
    /// </summary>
    StateUnknown = 0,

    /// <summary>
    /// Error on system.
    /// </summary>
    Error,

    /// <summary>
    /// Battery is poor.
    /// </summary>
    Poor,

    /// <summary>
    /// Battery health is fair.
    /// </summary>
    Fair,

    /// <summary>
    /// Battery health is good.
    /// </summary>
    Good,

    /// <summary>
    /// Battery healts is excellent.
    /// </summary>
    Excellent
}

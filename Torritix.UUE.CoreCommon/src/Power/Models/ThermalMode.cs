namespace Torritix.UUE.CoreCommon.Power.Models;

/// <summary>
/// The list of available thermal modes.
/// </summary>
[Flags]
public enum ThermalMode : uint
{
    /// <summary>
    /// No available values.
    /// </summary>
    None = 0,

    /// <summary>
    /// Optimized thermal mode.
    /// </summary>
    Optimized = 1,

    /// <summary>
    /// Cool thermal mode.
    /// </summary>
    Cool = 2,

    /// <summary>
    /// Quiet thermal mode.
    /// </summary>
    Quiet = 4,

    /// <summary>
    /// Ultra Performance thermal mode.
    /// </summary>
    Ultra = 8,
}

namespace Torritix.UUE.PowerPlugin.Core.Models;

/// <summary>
/// This enum will contains all dynamic charge related status information.
/// </summary>
public enum DynamicChargeStatus
{
    /// <summary>
    /// Only Normal allows dynamic charge to be read as enabled or changed.
    /// </summary>
    Normal, // 0
    DependencyFailure, // 1
    CustomChargeMode, // 2
    AdvancedChargeMode, // 3
    LclBattery // 4
}

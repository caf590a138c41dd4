namespace Torritix.UUE.PowerPlugin.Core.Models;

/// <summary>
/// This enum will contains all Intelligent battery extender related status information.
/// </summary>
public enum IntelligentBatteryExtenderStatus
{
    /// <summary>
    /// Any status other than Normal blocks extender changes.
    /// </summary>
    Normal,  // 0
    SoftDependencyFailure // 1
}

namespace Torritix.UUE.CoreCommon.Power.Models;

public enum BatteryTypeModel
{
    /// <summary>
    /// Zero means the battery type could not be determined.
    /// </summary>
    UnknownTypeBattery = 0,
    StandardTypeBattery, // Battery with standard 1-year warranty
    EnhancedTypeBattery, // Battery with premium (e.g. "Usually A") warranty
    Warranty3yrTypeBattery
}; // Battery with 3-year warranty

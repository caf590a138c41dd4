namespace Torritix.UUE.CoreCommon.Power;

public class PowerSettingsConstants
{
    /// <summary>
    /// Settings name for the thermal mode.
    /// </summary>
    public const string ThermalMode = "ISystemPowerConfiguration.ThermalMode";

    /// <summary>
    /// Settings Name for SyncThermalModeAndWindowsPowerSlider. Its value will be boolean.
    /// </summary>
    public const string SyncThermalModeAndWindowsPowerSlider = "ISystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider";

    /// <summary>
    /// Settings Name for ChargingMode. Its value will be string.
    /// </summary>
    public const string ChargingMode = "ISystemPowerConfiguration.ChargingMode";

    /// <summary>
    /// Settings Name for DynamicCharge State. Its value will be boolean.
    /// </summary>
    public const string DynamicCharge = "IDynamicCharge.State";

    /// <summary>
    /// Settings Name for IntelligentBattery State. Its value will be boolean.
    /// </summary>
    public const string IntelligentBattery = "IBatteryExtender.State";

    /// <summary>
    /// Setting Name for Peak Shift. It's value is PeakShiftConfiguration.
    /// </summary>
    public const string PeakShiftState = "ISystemPowerConfiguration.PeakShiftState";

    /// <summary>
    /// Setting Name for SoC setting value for Peak Shift.
    /// </summary>
    public const string PowerPeakShiftBatteryThreshold = "ISystemPowerConfiguration.PeakShiftBatteryThreshold";

    /// <summary>
    /// Minimum value for Battery Threshold for Peak shift. Battery level lower than this will keep plug-in of AC full charge.
    /// </summary>
    public const int PeakShiftBatteryMinimumThreshold = 15;
}

/*
 * Holds the plugin name and setting-key strings as internal constants, along with key names for
 * day, action, start, end and charge time.
 */
namespace Torritix.UUE.PowerPlugin.Core;

internal class PowerConstants
{
    internal const string PowerPlugin = "Power";
    /// <summary>
    /// Unlike the literal keys that the settings classes pass to the repository, such as
    /// "IDynamicCharge.State", these keys carry no leading I.
    /// </summary>
    internal const string IntelligentBatteryExtenderEnabled = "BatteryExtender.State";
    internal const string DynamicChargeEnabled = "DynamicCharge.State";
    internal const string ChargingMode = "SystemPowerConfiguration.ChargingMode;";
    internal const string PeakShiftBatteryThreshold = "SystemPowerConfiguration.PeakShiftBatteryThreshold";
    internal const string PeakShiftEnabled = "SystemPowerConfiguration.PeakShiftState";
    internal const string ThermalMode = "SystemPowerConfiguration.ThermalMode";
    internal const string SyncThermalModeAndPowerSlider = "SystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider";
    internal const string DayOfWeekKey = "DayOfWeek";
    internal const string ActionKey = "Action";
    internal const string StartTimeKey = "StartTime";
    internal const string EndTimeKey = "EndTime";
    internal const string ChargeTimeKey = "ChargeTime";
}

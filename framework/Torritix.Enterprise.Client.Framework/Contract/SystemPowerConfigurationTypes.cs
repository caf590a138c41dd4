using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration
{
    // Data of the SystemPowerConfiguration contract, as the SystemPowerConfiguration plugin (006) fills it.

    /// <summary>
    /// Charge mode as the user sees it; the BIOS modes keep the BIOS charging mode values.
    /// </summary>
    public enum BatteryChargeMode
    {
        Unknown = -1,
        Reserved = 0,
        Standard = 1,
        Express = 2,
        PrimAC = 3,
        Auto = 4,
        Custom = 5,
        Advanced = 7,
        WarrantyLocked = 8,
        Adaptive = 10,
    }

    public enum BatteryChargeModeModifyFlag
    {
        None,
        Editable,
        Uneditable,
        BatteryIsWarrantyLocked,
    }

    public enum BatteryHealthState
    {
        NoConnection,
        Excellent,
        Good,
        Fair,
        Poor,
        Failed,
    }

    /// <summary>
    /// Named as the UUE battery type model (087) reads it.
    /// </summary>
    public enum BatteryType
    {
        UnknownTypeBattery,
        StandardTypeBattery,
        EnhancedTypeBattery,
        Warranty3yrTypeBattery,
    }

    [Flags]
    public enum SupportedThermalModeEnum
    {
        None = 0,
        Optimized = ThermalModeEnum.Optimized,
        Cool = ThermalModeEnum.Cool,
        Quiet = ThermalModeEnum.Quiet,
        UltraPerformance = ThermalModeEnum.UltraPerformance,
    }

    /// <summary>
    /// Events the SystemPowerConfiguration plugin broadcasts.
    /// </summary>
    public static class SystemPowerConfigurationEvent
    {
        public static readonly Guid USTTStateChanged = new Guid("5d1c7e0b-3a2f-4c8e-b6d4-91f0a2e7c3b8");
    }

    public partial class CustomChargeModeSettings
    {
        public CustomChargeModeSettings()
        {
        }

        public CustomChargeModeSettings(int start, int stop, int minimum, int maximum, int granularity)
        {
            Start = start;
            Stop = stop;
            Minimum = minimum;
            Maximum = maximum;
            Granularity = granularity;
        }

        public int Start { get; set; }
        public int Stop { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Granularity { get; set; }

        /// <summary>
        /// The least distance between start and stop.
        /// </summary>
        public int DeadBand { get; set; }
    }

    public partial class BatteryInfo
    {
        public BatteryHealthState Health { get; set; }
        public BatteryLocationEnum Location { get; set; }
        public string Manufacturer { get; set; }
        public bool IsTorritix { get; set; }
        public string SerialNumber { get; set; }
        public string PiecePartId { get; set; }
        public BatteryChargeMode CurrentChargeMode { get; set; } = BatteryChargeMode.Unknown;
        public List<BatteryChargeMode> AvailableChargeModes { get; set; } = new List<BatteryChargeMode>();
        public BatteryChargeModeModifyFlag ChargeModeModifyState { get; set; }
        public BatteryType Type { get; set; }
        public CustomChargeModeSettings CustomChargeModeSettings { get; set; }
        public BatteryChargeStatusEnum ChargingStatus { get; set; }
        public bool IsPluggedIn { get; set; }
        public int ChargeRate { get; set; }
        public int EstimatedRemainTime { get; set; }
        public int ChargeLevel { get; set; }
    }

    public class AdvancedChargeDailySettings
    {
        public AdvancedChargeDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }

    public partial class AdvancedCharge
    {
        public string Version { get; set; }
        public Dictionary<DayOfWeek, AdvancedChargeDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, AdvancedChargeDailySettings>();
    }
}

using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    // Members of the PowerManagement contract's data types, as the PowerManagement plugin (130) fills them
    // from the SMBIOS tables and the BIOS DA calls and as SystemPowerConfiguration (006) reads them.

    public enum MinutesEnum
    {
        Zero = 0,
        Fifteen = 1,
        Thirty = 2,
        FortyFive = 3,
    }

    /// <summary>
    /// A time of day (or a duration) in quarter hours; the BIOS holds it in one byte: hours in bits 2-7, quarters in bits 0-1.
    /// </summary>
    public class TimeSetting
    {
        public TimeSetting()
        {
        }

        public TimeSetting(byte value)
        {
            FromByte(value);
        }

        public TimeSetting(int hours, MinutesEnum minutes)
        {
            Hours = hours;
            Minutes = minutes;
        }

        public int Hours { get; set; }

        public MinutesEnum Minutes { get; set; }

        public void FromByte(byte value)
        {
            Hours = value >> 2;
            Minutes = (MinutesEnum)(value & 0x03);
        }

        public byte ToByte() => (byte)((Hours << 2) | ((int)Minutes & 0x03));

        public override string ToString() => $"{Hours:00}:{(int)Minutes * 15:00}";
    }

    public class PeakShiftDailySettings
    {
        public PeakShiftDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; set; }

        public TimeSetting StartTime { get; set; } = new TimeSetting();

        public TimeSetting EndTime { get; set; } = new TimeSetting();

        public TimeSetting ChargeTime { get; set; } = new TimeSetting();
    }

    public class AdvancedChargeModeDailySettings
    {
        public AdvancedChargeModeDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; set; }

        public TimeSetting BeginningOfDay { get; set; } = new TimeSetting();

        public TimeSetting WorkPeriod { get; set; } = new TimeSetting();
    }

    public partial class PeakShift
    {
        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public string Version { get; set; }
        public bool Enabled { get; set; }
        public int BatteryThreshold { get; set; }
        public int UpperThreshold { get; set; }
        public int LowerThreshold { get; set; }
        public Dictionary<DayOfWeek, PeakShiftDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, PeakShiftDailySettings>();
    }

    public partial class AdvancedChargeMode
    {
        public byte[] RawBufferData { get; set; }
        public string Version { get; set; }
        public Dictionary<DayOfWeek, AdvancedChargeModeDailySettings> DailySettings { get; set; } = new Dictionary<DayOfWeek, AdvancedChargeModeDailySettings>();
    }

    public partial class BatteryInformation
    {
        public ErrorEnum Error { get; set; }
        public int BatteryNumber { get; set; }
        public int SystemIndex { get; set; } = -1;
        public string Location { get; set; }
        public string Manufacturer { get; set; }
        public string ManufactureDate { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public string DeviceChemistry { get; set; }
        public int DesignCapacity { get; set; }
        public int DesignVoltage { get; set; }
        public int MaximumErrorInBatteryData { get; set; }
        public int DesignCapacityMultiplier { get; set; }
        public string PiecePartId { get; set; }
        public bool IsActive { get; set; }
    }

    public enum BatteryStatusEnum
    {
        Discharging = 0,
        Charging = 1,
        Idle = 2,
        NotSupported = 3,
        UnexpectedError = 0xFF,
    }

    public enum AcLineStatusEnum
    {
        Offline = 0,
        Online = 1,
        NotSupported = 2,
        UnexpectedError = 0xFF,
    }

    public enum BatteryFailureCodeEnum
    {
        Healthy = 0,
        TorritixNonSupport = 1,
        UnauthenticOrSpoofedBabyUnit = 2,
        Other = 3,
    }

    public enum BatteryHealthEnum
    {
        Excellent = 0,
        Degraded = 1,
        BadButCanCharge = 2,
        ReplaceNow = 3,
        RequiresFurtherDiagnostic = 4,
        UnexpectedError = 0xFF,
    }

    public enum BatteryChargeTimeUnitEnum
    {
        Minutes,
        Hours,
    }

    public enum BatteryLocationEnum
    {
        Unknown = 0,
        Internal = 1,
        External = 2,
        Mobile = 3,
        Unexpected = 0xFF,
    }

    public enum BatteryChargeStatusEnum
    {
        Unknown,
        Charging,
        Discharging,
        Idle,
    }

    public partial class BatteryHealth
    {
        public const byte POWER_HIGH = 0x01;
        public const byte POWER_LOW = 0x02;
        public const byte POWER_CRITICAL = 0x04;
        public const byte POWER_CHARGING = 0x08;
        public const byte POWER_NO_BATTERY = 0x80;

        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public BatteryStatusEnum Status { get; set; }
        public AcLineStatusEnum AcLineStatus { get; set; }
        public bool HealthInformationAvailable { get; set; }
        public bool FailureInformationAvailable { get; set; }
        public BatteryFailureCodeEnum FailureInformation { get; set; }
        public int ChargeRemainingPercentage { get; set; }
        public bool FlagHigh { get; set; }
        public bool FlagLow { get; set; }
        public bool FlagCritical { get; set; }
        public bool FlagCharging { get; set; }
        public bool FlagNoBatteryInstalled { get; set; }
        public BatteryHealthEnum HealthInformation { get; set; }
        public int HealthAsPercentage { get; set; }
        public bool BatteryLifeUnknown { get; set; }
        public BatteryChargeTimeUnitEnum ChargeTimeUnit { get; set; }
        public int ChargeTimeRemaining { get; set; }
    }

    public partial class BatteryProperty
    {
        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public BatteryChargeModeEnum CurrentChargeMode { get; set; }
        public int CurrentStartChargingLimit { get; set; }
        public int CurrentStopChargingLimit { get; set; }
        public bool SupportsStandardChargingMode { get; set; }
        public bool SupportsExpressChargingMode { get; set; }
        public bool SupportsPredominatelyAcChargingMode { get; set; }
        public bool SupportsAutoChargingMode { get; set; }
        public bool SupportsCustomChargingMode { get; set; }
        public bool SupportsPermanentLongLifeMode { get; set; }
        public bool SupportsAdvancedChargingMode { get; set; }
        public bool IsChargeModeSupported { get; set; }
        public int AllowableStartChargingLimit { get; set; }
        public int AllowableStopChargingLimit { get; set; }
        public int Granularity { get; set; }
        public BatteryLocationEnum Location { get; set; }
        public AdvancedChargeMode AdvancedChargeMode { get; set; }
    }

    public partial class BatteryReport
    {
        public BatteryChargeStatusEnum ChargeStatus { get; set; }
        public int ChargeRateInMilliwatts { get; set; } = -1;
        public int FullChargeCapacityInMilliwattHours { get; set; } = -1;
        public int EstimatedUsageTimeRemaining { get; set; } = -1;
        public int ChargeLevel { get; set; } = -1;
    }

    public partial class ThermalTables
    {
        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public bool IsFeatureSupported { get; set; }
        public ThermalModeEnum SupportedThermalModes { get; set; }
        public ThermalModeEnum CurrentThermalMode { get; set; }
        public bool AACSupported { get; set; }
        public ThermalModeEnum AACSupportedThermalModes { get; set; }
        public ThermalModeEnum AACUSTTSpecificThermalModes { get; set; }
        public FanFailureModesEnum FanFailureMode { get; set; }
    }

    [Flags]
    public enum KeyboardIlluminationModes : ushort
    {
        None = 0,
        AlwaysOff = 0x01,
        AlwaysOn = 0x02,
        Auto = 0x04,
        Als = 0x08,
        AutoAls = 0x10,
        AutoInput = 0x20,
        AutoAlsInput = 0x40,
    }

    public enum KeyboardIlluminationType
    {
        Unsupported = 0,
        Standard = 1,
        Rgb = 2,
        Undefined = 0xFF,
    }

    [Flags]
    public enum KeyboardIlluminationTriggers : byte
    {
        None = 0,
        Keyboard = 0x01,
        Touchpad = 0x02,
        Pointer = 0x04,
    }

    [Flags]
    public enum KeyboardIlluminationTimeoutUnits : byte
    {
        None = 0,
        Seconds = 0x01,
        Minutes = 0x02,
        Hours = 0x04,
        Days = 0x08,
    }

    public enum KeyboardIlluminationCurrentModeUnits : byte
    {
        Seconds = 0x00,
        Minutes = 0x40,
        Hours = 0x80,
        Days = 0xC0,
    }

    public partial class KeyboardIlluminationFeatureInformation
    {
        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public KeyboardIlluminationModes Modes { get; set; }
        public KeyboardIlluminationType IlluminationType { get; set; }
        public KeyboardIlluminationTriggers Triggers { get; set; }
        public KeyboardIlluminationTimeoutUnits TimeoutUnits { get; set; }
        public int Levels { get; set; }
        public int MaximumSeconds { get; set; }
        public int MaximumMinutes { get; set; }
        public int MaximumHours { get; set; }
        public int MaximumDays { get; set; }
    }

    public partial class KeyboardIlluminationCurrentState
    {
        public byte[] RawBufferData { get; set; }
        public ErrorEnum Error { get; set; }
        public KeyboardIlluminationModes Mode { get; set; }
        public KeyboardIlluminationTriggers Triggers { get; set; }
        public int TimeoutValue { get; set; }
        public KeyboardIlluminationCurrentModeUnits TimeoutUnit { get; set; }
        public int AlsThreshold { get; set; }
        public int AlsReading { get; set; }
        public int LightLevel { get; set; }
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// The keyboard backlight modes in which the keyboard gives no light (dark: always off) or dims with the ambient
    /// light (ALS), as KeyboardIlluminationCurrentState.Mode reports them.
    /// </summary>
    public enum KeyboardIlluminationCurrentMode : ushort
    {
        ModeDark = KeyboardIlluminationModes.AlwaysOff,
        ModeDim = KeyboardIlluminationModes.Als,
    }
}

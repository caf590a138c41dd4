using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration
{
    // The battery data the system power configuration contract hands its clients.

    public enum BatteryType { UnknownTypeBattery = 0, StandardTypeBattery, EnhancedTypeBattery, Warranty3yrTypeBattery }

    public enum BatteryLocation : byte { Primary = 0, BatterySlice, ModuleBay, Unknown = 0xFF }

    public enum BatteryChargeStatus : uint { NotPresent = 0, Discharging = 1, Idle = 2, Charging = 3 }

    public enum BatteryHealthState { StateUnknown = 0, Error, Poor, Fair, Good, Excellent }

    public enum BatteryChargeMode
    {
        ChargeModeUnknown = 0xFF, Standard = 1, ExpressCharge = 2, PrimarilyAC = 3, Adaptive = 4, Custom = 5, LongLifeWarranty = 6, Advanced = 7
    }

    public partial class BatteryInfo
    {
        public CustomChargeModeSettings CustomChargeModeSettings { get; set; }
        public string Manufacturer { get; set; }
        public bool IsTorritix { get; set; }
        public string SerialNumber { get; set; }
        public string PiecePartId { get; set; }
        public BatteryType Type { get; set; }
        public BatteryLocation Location { get; set; }
        public int ChargeLevel { get; set; }
        public int EstimatedRemainTime { get; set; }
        public int ChargeRate { get; set; }
        public bool IsPluggedIn { get; set; }
        public BatteryChargeStatus ChargingStatus { get; set; }
        public BatteryHealthState Health { get; set; }
        public BatteryChargeMode CurrentChargeMode { get; set; }
        public List<BatteryChargeMode> AvailableChargeModes { get; set; } = new();
    }

    /// <summary>
    /// The custom charge window in percent: charging starts at Start and stops at Stop, within Minimum..Maximum
    /// and at least DeadBand apart.
    /// </summary>
    public partial class CustomChargeModeSettings
    {
        public CustomChargeModeSettings()
        {
        }

        public CustomChargeModeSettings(int start, int stop, int minimum, int maximum, int deadBand)
        {
            Start = start;
            Stop = stop;
            Minimum = minimum;
            Maximum = maximum;
            DeadBand = deadBand;
        }

        public int Start { get; set; }
        public int Stop { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int DeadBand { get; set; }
    }
}

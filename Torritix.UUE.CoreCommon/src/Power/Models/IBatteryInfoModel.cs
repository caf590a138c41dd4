namespace Torritix.UUE.CoreCommon.Power.Models;

public interface IBatteryInfoModel
{
    /// <summary>
    /// Holds the Start, Stop, Minimum, Maximum and DeadBand values for the custom charge mode.
    /// </summary>
    ICustomChargeModeSettingsModel CustomChargeModeSettings { get; }

    string Manufacturer { get; }

    /// <summary>
    /// Gets information about battery validation using Torritix OEM data or unknown vendor.
    /// </summary>
    bool IsTorritix { get; }

    /// <summary>
    /// Serial number and piece part ID identify this battery among those returned.
    /// </summary>
    string SerialNumber { get; }

    string PiecePartId { get; }

    BatteryTypeModel Type { get; }

    /// <summary>
    /// A value of 0xFF means the battery slot could not be identified.
    /// </summary>
    BatteryLocationModel Location { get; }

    /// <summary>
    /// Gets the battery charge level expressed as a percentage of full capacity.
    /// </summary>
    int ChargeLevel { get; }

    /// <summary>
    /// Gets the rate at which the battery is being charged or discharged. This property is measured in milliwatts.
    /// If the value is positive, the battery is discharging. if the value is negative, the battery is either idle
    /// or charging. If the value is zero, the battery is idle.
    /// </summary>
    int ChargeRate { get; }

    /// <summary>
    /// Plugged-in state is kept apart from ChargingStatus, because a battery on AC can still be
    /// Idle.
    /// </summary>
    bool IsPluggedIn { get; }

    BatteryChargeStatusModel ChargingStatus { get; }

    BatteryHealthStateModel Health { get; }

    /// <summary>
    /// Gets or sets the estimated time, in minutes, expected to remain for the batteries.
    /// </summary>
    int EstimatedRemainTime { get; set; }

    /// <summary>
    /// Gets or sets the current charge mode.
    /// </summary>
    BatteryChargeModeModel CurrentChargeMode { get; set; }

    /// <summary>
    /// Gets the collection of supported charge modes.
    /// </summary>
    List<BatteryChargeModeModel> AvailableChargeModes { get; }
}

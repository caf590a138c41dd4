using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace Torritix.UUE.CoreCommon.Power.Models;

/// <summary>
/// Maps contract battery data to model enums by member name, so each model enum must hold every
/// contract member name or Enum.Parse throws.
/// </summary>
public class BatteryInfoModel : IBatteryInfoModel
{
    private readonly BatteryInfo _batteryInfo;
    private readonly ILog _log;

    public BatteryInfoModel(BatteryInfo batteryInfo, ILog log)
    {
        _batteryInfo = batteryInfo ?? throw new ArgumentNullException(nameof(batteryInfo));
        _log = log;
    }

    /// <summary>
    /// Each read returns a new wrapper, but it writes through to the same custom charge settings.
    /// </summary>
    public ICustomChargeModeSettingsModel CustomChargeModeSettings => new CustomChargeModeSettingsModel(_batteryInfo.CustomChargeModeSettings);

    public string Manufacturer => _batteryInfo.Manufacturer;

    public bool IsTorritix => _batteryInfo.IsTorritix;

    public string SerialNumber => _batteryInfo.SerialNumber;

    public string PiecePartId => _batteryInfo.PiecePartId;

    public BatteryTypeModel Type => Enum.Parse<BatteryTypeModel>(_batteryInfo.Type.ToString());

    public BatteryLocationModel Location => Enum.Parse<BatteryLocationModel>(_batteryInfo.Location.ToString());

    public int ChargeLevel => _batteryInfo.ChargeLevel;

    /// <summary>
    /// Writes go straight into the wrapped BatteryInfo.
    /// </summary>
    public int EstimatedRemainTime { get => _batteryInfo.EstimatedRemainTime; set => _batteryInfo.EstimatedRemainTime = value; }

    public int ChargeRate => _batteryInfo.ChargeRate;

    public bool IsPluggedIn => _batteryInfo.IsPluggedIn;

    public BatteryChargeStatusModel ChargingStatus =>
        Enum.Parse<BatteryChargeStatusModel>(_batteryInfo.ChargingStatus.ToString());

    public BatteryHealthStateModel Health =>
        Enum.Parse<BatteryHealthStateModel>(_batteryInfo.Health.ToString());

    /// <summary>
    /// Parse failures in either direction are logged and then rethrown.
    /// </summary>
    public BatteryChargeModeModel CurrentChargeMode
    {
        get
        {
            try
            {
                var chargeMode = _batteryInfo.CurrentChargeMode;
                return Enum.Parse<BatteryChargeModeModel>(chargeMode.ToString());
            }
            catch (Exception e)
            {
                _log.Error(e, $"{nameof(BatteryInfoModel)}: {nameof(CurrentChargeMode)} raised an exception.");
                throw;
            }
        }
        set
        {
            try
            {
                _batteryInfo.CurrentChargeMode = Enum.Parse<BatteryChargeMode>(value.ToString());
            }
            catch (Exception e)
            {
                _log.Error(e, $"{nameof(BatteryInfoModel)}: {nameof(CurrentChargeMode)} raised an exception.");
                throw;
            }
        }
    }

    public List<BatteryChargeModeModel> AvailableChargeModes => GetSupportedChargingMode();

    /// <summary>
    /// Builds a new list on every read; the order follows the contract list.
    /// </summary>
    private List<BatteryChargeModeModel> GetSupportedChargingMode()
    {
        var supportedChargingMode = new List<BatteryChargeModeModel>();
        foreach (var chargeMode in _batteryInfo.AvailableChargeModes)
        {
            supportedChargingMode.Add(Enum.Parse<BatteryChargeModeModel>(chargeMode.ToString()));
        }

        return supportedChargingMode;
    }
}

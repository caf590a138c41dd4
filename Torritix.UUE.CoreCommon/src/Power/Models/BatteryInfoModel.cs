/*
 * Wraps one contract BatteryInfo and exposes its values as model types, converting enums on each
 * read rather than caching them. Most enum properties parse the contract member's name into the
 * model enum, with switch arms for the members whose names differ. Charge modes convert in both
 * directions through the static ToModel and ToContract, which CurrentChargeMode and
 * AvailableChargeModes share. The log is used only to record exceptions from CurrentChargeMode
 * before they are rethrown.
 */
using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace Torritix.UUE.CoreCommon.Power.Models;

/// <summary>
/// Maps contract battery data to model enums by member name; the contract members whose names differ
/// convert by meaning.
/// </summary>
public class BatteryInfoModel : IBatteryInfoModel
{
    private readonly BatteryInfo _batteryInfo;
    private readonly ILog _log;

    /// <summary>
    /// Only batteryInfo is checked for null; the log is stored as given and is used only when a
    /// charge-mode access fails.
    /// </summary>
    public BatteryInfoModel(BatteryInfo batteryInfo, ILog log)
    {
        _batteryInfo = batteryInfo ?? throw new ArgumentNullException(nameof(batteryInfo));
        _log = log;
    }

    /// <summary>
    /// Builds a new wrapper on every read around whatever the contract's CustomChargeModeSettings
    /// returns.
    /// </summary>
    public ICustomChargeModeSettingsModel CustomChargeModeSettings => new CustomChargeModeSettingsModel(_batteryInfo.CustomChargeModeSettings);

    public string Manufacturer => _batteryInfo.Manufacturer;

    public bool IsTorritix => _batteryInfo.IsTorritix;

    public string SerialNumber => _batteryInfo.SerialNumber;

    public string PiecePartId => _batteryInfo.PiecePartId;

    /// <summary>
    /// Converts by member name, so a contract type whose name the model enum lacks makes Enum.Parse
    /// throw ArgumentException.
    /// </summary>
    public BatteryTypeModel Type => Enum.Parse<BatteryTypeModel>(_batteryInfo.Type.ToString());

    /// <summary>
    /// The contract's locations 1 to 3 pair in order with the model's 0 to 2.
    /// </summary>
    public BatteryLocationModel Location => _batteryInfo.Location switch
    {
        BatteryLocationEnum.Internal => BatteryLocationModel.Primary,
        BatteryLocationEnum.External => BatteryLocationModel.BatterySlice,
        BatteryLocationEnum.Mobile => BatteryLocationModel.ModuleBay,
        BatteryLocationEnum.Unexpected => BatteryLocationModel.Unknown,
        var location => Enum.Parse<BatteryLocationModel>(location.ToString())
    };

    public int ChargeLevel => _batteryInfo.ChargeLevel;

    /// <summary>
    /// Unlike the other plain values, this one is writable, and the setter stores straight into the
    /// contract object.
    /// </summary>
    public int EstimatedRemainTime { get => _batteryInfo.EstimatedRemainTime; set => _batteryInfo.EstimatedRemainTime = value; }

    public int ChargeRate => _batteryInfo.ChargeRate;

    public bool IsPluggedIn => _batteryInfo.IsPluggedIn;

    /// <summary>
    /// The contract gives Unknown for an empty slot or a battery the OS does not see.
    /// </summary>
    public BatteryChargeStatusModel ChargingStatus => _batteryInfo.ChargingStatus == BatteryChargeStatusEnum.Unknown
        ? BatteryChargeStatusModel.NotPresent
        : Enum.Parse<BatteryChargeStatusModel>(_batteryInfo.ChargingStatus.ToString());

    /// <summary>
    /// NoConnection becomes StateUnknown and Failed becomes Error; every other health state must
    /// exist by the same name in the model enum, or Enum.Parse throws.
    /// </summary>
    public BatteryHealthStateModel Health => _batteryInfo.Health switch
    {
        BatteryHealthState.NoConnection => BatteryHealthStateModel.StateUnknown,
        BatteryHealthState.Failed => BatteryHealthStateModel.Error,
        var health => Enum.Parse<BatteryHealthStateModel>(health.ToString())
    };

    /// <summary>
    /// Both accessors log any exception, including a failed enum conversion, and rethrow it with a
    /// bare throw, so callers still see the original stack.
    /// </summary>
    public BatteryChargeModeModel CurrentChargeMode
    {
        get
        {
            try
            {
                var chargeMode = _batteryInfo.CurrentChargeMode;
                return ToModel(chargeMode);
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
                _batteryInfo.CurrentChargeMode = ToContract(value);
            }
            catch (Exception e)
            {
                _log.Error(e, $"{nameof(BatteryInfoModel)}: {nameof(CurrentChargeMode)} raised an exception.");
                throw;
            }
        }
    }

    /// <summary>
    /// Builds a fresh list on every read, so changes made to the returned list do not reach the
    /// contract.
    /// </summary>
    public List<BatteryChargeModeModel> AvailableChargeModes => GetSupportedChargingMode();

    /// <summary>
    /// Keeps the contract's order and converts each mode with ToModel; Unknown and Reserved both
    /// map to ChargeModeUnknown, so a contract list of Express, Unknown, Reserved yields
    /// ExpressCharge, ChargeModeUnknown, ChargeModeUnknown.
    /// </summary>
    private List<BatteryChargeModeModel> GetSupportedChargingMode()
    {
        var supportedChargingMode = new List<BatteryChargeModeModel>();
        foreach (var chargeMode in _batteryInfo.AvailableChargeModes)
        {
            supportedChargingMode.Add(ToModel(chargeMode));
        }

        return supportedChargingMode;
    }

    /// <summary>
    /// The contract's charge modes whose names differ pair by their numbers (Express 2, PrimAC 3, Auto 4) or
    /// by meaning (WarrantyLocked, Unknown, Reserved); the others convert by name.
    /// </summary>
    public static BatteryChargeModeModel ToModel(BatteryChargeMode chargeMode) => chargeMode switch
    {
        BatteryChargeMode.Express => BatteryChargeModeModel.ExpressCharge,
        BatteryChargeMode.PrimAC => BatteryChargeModeModel.PrimarilyAC,
        BatteryChargeMode.Auto => BatteryChargeModeModel.Adaptive,
        BatteryChargeMode.WarrantyLocked => BatteryChargeModeModel.LongLifeWarranty,
        BatteryChargeMode.Unknown or BatteryChargeMode.Reserved => BatteryChargeModeModel.ChargeModeUnknown,
        _ => Enum.Parse<BatteryChargeModeModel>(chargeMode.ToString())
    };

    /// <summary>
    /// Reverses ToModel for the renamed members, but ChargeModeUnknown always goes back to Unknown.
    /// A Reserved mode read through ToModel and written back therefore becomes Unknown.
    /// </summary>
    public static BatteryChargeMode ToContract(BatteryChargeModeModel chargeMode) => chargeMode switch
    {
        BatteryChargeModeModel.ExpressCharge => BatteryChargeMode.Express,
        BatteryChargeModeModel.PrimarilyAC => BatteryChargeMode.PrimAC,
        BatteryChargeModeModel.Adaptive => BatteryChargeMode.Auto,
        BatteryChargeModeModel.LongLifeWarranty => BatteryChargeMode.WarrantyLocked,
        BatteryChargeModeModel.ChargeModeUnknown => BatteryChargeMode.Unknown,
        _ => Enum.Parse<BatteryChargeMode>(chargeMode.ToString())
    };
}

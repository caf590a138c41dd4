/*
 * Exposes the five integer values of a contract CustomChargeModeSettings as read-write properties
 * that pass straight through to the object given to the constructor. The properties have no range
 * or ordering checks of their own between Start, Stop, Minimum, Maximum and DeadBand.
 * BatteryInfoModel creates one of these on every read of its CustomChargeModeSettings.
 */
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace Torritix.UUE.CoreCommon.Power.Models;

public class CustomChargeModeSettingsModel : ICustomChargeModeSettingsModel
{
    public CustomChargeModeSettings CustomChargeModeSetting { get; }

    public int Start
    {
        get => CustomChargeModeSetting.Start;
        set => CustomChargeModeSetting.Start = value;
    }

    public int Stop
    {
        get => CustomChargeModeSetting.Stop;
        set => CustomChargeModeSetting.Stop = value;
    }

    public int Minimum
    {
        get => CustomChargeModeSetting.Minimum;
        set => CustomChargeModeSetting.Minimum = value;
    }

    public int Maximum
    {
        get => CustomChargeModeSetting.Maximum;
        set => CustomChargeModeSetting.Maximum = value;
    }

    public int DeadBand
    {
        get => CustomChargeModeSetting.DeadBand;
        set => CustomChargeModeSetting.DeadBand = value;
    }

    public CustomChargeModeSettingsModel(CustomChargeModeSettings customChargeModeSettings)
    {
        this.CustomChargeModeSetting = customChargeModeSettings;
    }
}

/*
 * Contract for the charging mode view model: the dynamic charge switch, the selected
 * BatteryChargeModeModel and the card enable flags.
 */
using System.Windows;

using Torritix.UUE.CoreCommon.Power.Models;


namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.Interfaces
{
    public interface IChargingModeViewModel
    {
        bool IsDynamicChargeEnabled { get; set; }

        BatteryChargeModeModel ChargingMode { get; set; }

        bool CardEnabled { get; set; }

        bool ChargingModeCardEnabled { get; set; }
    }
}

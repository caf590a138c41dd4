/*
 * Contract for the battery info panel's view model. It exposes a settable IBatteryInfoModel
 * source, read-only BatteryInfoField values for the detail rows, and a selected battery index with
 * a visibility value for the multiple-battery selector.
 */
using System.Windows;

using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Interfaces
{
    public interface IBatteryInfoViewModel
    {
        IBatteryInfoModel InfoData { get; set; }

        BatteryInfoField AcConnection { get; }

        BatteryInfoField Health { get; }

        BatteryInfoField ChargingRate { get; }

        BatteryInfoField Manufacturer { get; }

        BatteryInfoField SerialNumber { get; }

        BatteryInfoField PiecePartId { get; }

        BatteryInfoField IsTorritix { get; }

        BatteryInfoField Type { get; }

        public int BatterySelectionIndex { get; set; }

        public Visibility MultipleBatteryVisibility { get; set; }

    }
}

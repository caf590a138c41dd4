/*
 * Contract for the thermal management view model: visibility of the thermal modes, the selected
 * mode string, the power slider sync switch, per-mode support flags and the expanded state of the
 * section.
 */
using System.Windows;

namespace Torritix.UUE.PowerPlugin.UI.ThermalManagement.Interfaces
{
    public interface IThermalManagementViewModel
    {
        public Visibility ThermalModesVisibility { get; set; }

        string ThermalModeValue { get; set; }

        bool IsThermalModePowerSliderSyncEnabled { get; set; }

        bool IsCoolModeSupported { get; }

        bool IsOptimizedModeSupported { get; }

        bool IsQuietModeSupported { get; }

        bool IsUltraModeSupported { get; }

        bool ThermalManagementExpanded { get; set; }
    }
}

/*
 * Contract for the intelligent battery extender view model: a settable on/off flag and a read-only
 * lock state.
 */
using System.Windows;

namespace Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.Interfaces
{
    public interface IIntelligentBatteryExtenderViewModel
    {
        bool IsIntelligentBatteryExtenderEnabled { get; set; }

        bool IsIntelligentBatteryExtenderLocked { get; }
    }
}

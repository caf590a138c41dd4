/*
 * Code-behind for a WPF user control that only loads its XAML layout. It is excluded from code
 * coverage measurement.
 */
using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class BatteryInfoPanelMain : UserControl
    {
        public BatteryInfoPanelMain()
        {
            InitializeComponent();
        }
    }
}

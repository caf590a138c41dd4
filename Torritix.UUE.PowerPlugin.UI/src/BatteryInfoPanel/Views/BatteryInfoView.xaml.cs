/*
 * Code-behind for the battery info view; its constructor only loads the content defined in XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Views
{
    [ExcludeFromCodeCoverage]
    public partial class BatteryInfoView : UserControl
    {
        public BatteryInfoView()
        {
            InitializeComponent();
        }
    }
}

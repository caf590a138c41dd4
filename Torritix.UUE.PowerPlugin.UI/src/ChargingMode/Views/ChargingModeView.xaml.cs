/*
 * Code-behind for the charging-mode view; its constructor only loads the content defined in the
 * matching XAML file.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.Views
{
    /// <summary>
    /// Interaction logic for ChargingModeView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ChargingModeView : UserControl
    {
        public ChargingModeView()
        {
            InitializeComponent();
        }
    }
}

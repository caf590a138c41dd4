/*
 * Code-behind for the battery extender view. Its constructor only loads the XAML markup through
 * InitializeComponent, and the class is excluded from code coverage.
 */
using Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.Views
{
    /// <summary>
    /// Interaction logic for IntelligentBatteryExtenderView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class IntelligentBatteryExtenderView : UserControl
    {
        public IntelligentBatteryExtenderView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control that only loads its XAML layout in the constructor and holds
 * no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Views
{
    /// <summary>
    /// Interaction logic for OnLookerDetectionView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class OnLookerDetectionView : UserControl
    {
        public OnLookerDetectionView()
        {
            InitializeComponent();
        }
    }
}

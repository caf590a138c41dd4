/*
 * Code-behind for a user control that only loads its markup through InitializeComponent and adds
 * no behaviour of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Views
{
    /// <summary>
    /// Interaction logic for WakeOnApproachView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class WakeOnApproachView : UserControl
    {
        public WakeOnApproachView()
        {
            InitializeComponent();
        }
    }
}

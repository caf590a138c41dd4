/*
 * Code-behind for a user control view that only builds its XAML-defined content when the view is
 * constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.Views
{
    /// <summary>
    /// Interaction logic for LookAwayDetectView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class LookAwayDetectView : UserControl
    {
        public LookAwayDetectView()
        {
            InitializeComponent();
        }
    }
}

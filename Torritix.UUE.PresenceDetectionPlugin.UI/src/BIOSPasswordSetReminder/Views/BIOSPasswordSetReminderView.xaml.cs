/*
 * Code-behind for the BIOS password reminder control; it only loads its XAML-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Views
{
    /// <summary>
    /// Interaction logic for BIOSPasswordSetReminderView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class BIOSPasswordSetReminderView : UserControl
    {
        public BIOSPasswordSetReminderView()
        {
            // Builds the markup's elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

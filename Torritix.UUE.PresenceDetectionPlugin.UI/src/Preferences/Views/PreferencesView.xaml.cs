/*
 * Code-behind for the preferences WPF user control; its constructor only loads the XAML layout and
 * it holds no logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.Views
{
    /// <summary>
    /// Interaction logic for PreferencesView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PreferencesView : UserControl
    {
        public PreferencesView()
        {
            InitializeComponent();
        }
    }
}

/*
 * WPF code-behind whose constructor only loads the control's XAML markup through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.Views
{
    [ExcludeFromCodeCoverage]
    public partial class ColorProfilesView : UserControl
    {
        public ColorProfilesView()
        {
            InitializeComponent();
        }
    }
}

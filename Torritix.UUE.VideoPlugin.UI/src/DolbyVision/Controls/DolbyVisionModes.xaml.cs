/*
 * Code-behind for a user control whose constructor only builds its content from XAML through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.VideoPlugin.UI.DolbyVision.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class DolbyVisionModes : UserControl
    {
        public DolbyVisionModes()
        {
            InitializeComponent();
        }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views
{
    /// <summary>
    /// Interaction logic for CollaborationMsTeamsRequestBlockTakeoverScreenView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CollaborationMsTeamsRequestBlockTakeoverScreenView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. Closing is handled by the view model.
        /// </summary>
        public CollaborationMsTeamsRequestBlockTakeoverScreenView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views
{
    /// <summary>
    /// Interaction logic for CollaborationMsTeamsGenericErrorTakeoverScreenView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CollaborationMsTeamsGenericErrorTakeoverScreenView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. The button handling lives in the view model.
        /// </summary>
        public CollaborationMsTeamsGenericErrorTakeoverScreenView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that resolves the screen's view model from the plugin's service container and uses
 * it as the data context. It then routes the OK button's click to that view model so the button
 * dismisses the screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views
{
    /// <summary>
    /// Interaction logic for CollaborationMsTeamsGenericErrorTakeoverScreenView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CollaborationMsTeamsGenericErrorTakeoverScreenView : UserControl
    {
        public CollaborationMsTeamsGenericErrorTakeoverScreenView()
        {
            // InitializeComponent has to run first because it loads the XAML and assigns the
            // OkButton field used below.
            InitializeComponent();
            var viewModel = CollaborationPlugin.Ioc.GetService<ICollaborationMsTeamsGenericErrorTakeoverScreenViewModel>();
            DataContext = viewModel;
            // If the container yields null, the view still loads, but its data context is null and
            // the OK button has no handler attached.
            if (viewModel is not null)
            {
                OkButton.Click += viewModel.Button_Click;
            }
        }
    }
}

/*
 * Code-behind that fetches its view model from the plugin's service container and sets it as the
 * data context. It then wires the OK button's Click event to that view model's dismissal handler.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces;
using System.Windows.Controls;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views
{
    /// <summary>
    /// Interaction logic for CollaborationMsTeamsRequestBlockTakeoverScreenView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CollaborationMsTeamsRequestBlockTakeoverScreenView : UserControl
    {
        public CollaborationMsTeamsRequestBlockTakeoverScreenView()
        {
            // Loads the XAML first so that OkButton exists before a handler is attached to it.
            InitializeComponent();
            var viewModel = CollaborationPlugin.Ioc.GetService<ICollaborationMsTeamsRequestBlockTakeoverScreenViewModel>();
            DataContext = viewModel;
            // When no view model is resolved, nothing is subscribed, so pressing OK has no effect.
            if (viewModel is not null)
            {
                OkButton.Click += viewModel.Button_Click;
            }
        }
    }
}

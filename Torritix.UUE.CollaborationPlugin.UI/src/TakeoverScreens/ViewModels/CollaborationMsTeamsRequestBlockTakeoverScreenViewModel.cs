/*
 * Backs a second takeover screen with the same dismissal flow. The view routes its OK button's
 * Click to Button_Click, which tells the plugin manager to hide the takeover plugin.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class CollaborationMsTeamsRequestBlockTakeoverScreenViewModel : ObservableRecipient, ICollaborationMsTeamsRequestBlockTakeoverScreenViewModel
    {
        private IShowPluginManager _showPluginManager;
        public CollaborationMsTeamsRequestBlockTakeoverScreenViewModel(IShowPluginManager showPluginManager)
        {
            _showPluginManager = showPluginManager;
        }

        /// <summary>
        /// Matches the RoutedEventHandler signature so it can be attached directly to Click. Both
        /// arguments are unused.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            _showPluginManager.HideTakeoverPlugin();
        }
    }
}

/*
 * Backs a takeover screen whose only action is dismissal. The view attaches its OK button's Click
 * event to Button_Click, which asks the plugin manager to hide the takeover plugin.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class CollaborationMsTeamsGenericErrorTakeoverScreenViewModel : ObservableRecipient, ICollaborationMsTeamsGenericErrorTakeoverScreenViewModel
    {
        private IShowPluginManager _showPluginManager;
        public CollaborationMsTeamsGenericErrorTakeoverScreenViewModel(IShowPluginManager showPluginManager)
        {
            _showPluginManager = showPluginManager;
        }

        /// <summary>
        /// Has the RoutedEventHandler signature so the view can subscribe it straight to a button's
        /// Click event. It ignores both sender and args.
        /// </summary>
        public void Button_Click(Object sender, RoutedEventArgs e)
        {
            _showPluginManager.HideTakeoverPlugin();
        }
    }
}

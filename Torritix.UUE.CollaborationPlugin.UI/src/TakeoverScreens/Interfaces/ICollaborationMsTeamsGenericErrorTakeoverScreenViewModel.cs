using System.Windows;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces
{
    /// <summary>
    /// The generic MS Teams error takeover screen: its button hides the takeover.
    /// </summary>
    public interface ICollaborationMsTeamsGenericErrorTakeoverScreenViewModel
    {
        void Button_Click(object sender, RoutedEventArgs e);
    }
}

using System.Windows;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Interfaces
{
    /// <summary>
    /// The MS Teams request-blocked takeover screen: its button hides the takeover.
    /// </summary>
    public interface ICollaborationMsTeamsRequestBlockTakeoverScreenViewModel
    {
        void Button_Click(object sender, RoutedEventArgs e);
    }
}

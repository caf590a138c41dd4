/*
 * Contract for a main view model exposing a settable plugin title.
 */
namespace Torritix.UUE.CollaborationPlugin.UI.Interfaces;

public interface ICollaborationMainViewModel
{
    string CollaborationPluginTitle { get; set; }
}

using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Interfaces
{
    /// <summary>
    /// Presence detection interface
    /// </summary>
    public interface IMainViewModel
    {
        /// <summary>
        /// Title of the main view
        /// </summary>
        string PresenceDetectionPluginTitle { get; set; }

        /// <summary>
        /// Command run when the presence detection view is loaded
        /// </summary>
        ICommand PresenceDetectionLoadedCommand { get; set; }

        /// <summary>
        /// Indicates whether the presence detection feature is processing
        /// </summary>
        bool IsProcessing { get; set; }

        /// <summary>
        /// Command run when the progressing text block is loaded
        /// </summary>
        ICommand ProgressingTextBlockLoadedCommand { get; set; }

        /// <summary>
        /// Visibility of the sticky banner notification
        /// </summary>
        Visibility StickyBannerVisibility { get; set; }
    }
}

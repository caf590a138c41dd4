namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Interfaces
{
    using System.Windows.Input;
    using Torritix.UUE.UICommon.Attributes;

    /// <summary>
    /// Interface to return a command and a text to use in my-torritix-download-app-control.
    /// </summary>
    [ViewModelLocator(PluginId = "{C61B9E66-8432-4E62-B021-5FFDE8AEF47F}")]
    public interface IDownloadAppLogsViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets spinning wheel visibility.
        /// </summary>
        bool IsDownloading { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ready to download.
        /// </summary>
        bool ReadyToDownload { get; set; }

        /// <summary>
        /// Gets button command.
        /// </summary>
        /// <value> Command to start download. </value>
        ICommand DownloadLogsCommand { get; }

        /// <summary>
        /// Gets or sets the link text.
        /// </summary>
        string LinkText { get; set; }
    }
}

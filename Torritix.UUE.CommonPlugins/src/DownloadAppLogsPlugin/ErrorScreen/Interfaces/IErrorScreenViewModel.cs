namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.Interfaces
{
    using CommunityToolkit.Mvvm.Input;
    using Torritix.UUE.UICommon.Attributes;

    /// <summary>
    /// Interface to return a command and a text to use in my-torritix-download-app-control.
    /// </summary>
    [ViewModelLocator(PluginId = "{7B41FD5A-352C-4232-8D0F-2933E6FFE267}")]
    public interface IErrorScreenViewModel
    {
        /// <summary>
        /// Gets or sets ok button command.
        /// </summary>
        IRelayCommand OkButtonCommand { get; set; }

        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Sets error message.
        /// </summary>
        /// <param name="message">Error message.</param>
        void SetMessage(string message);
    }
}

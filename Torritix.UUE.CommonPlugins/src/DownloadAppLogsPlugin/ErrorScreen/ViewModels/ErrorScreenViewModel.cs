namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.Interfaces;

    /// <summary>
    /// The full-page error screen: shows the message the error state plugin is given; OK closes the page.
    /// </summary>
    public class ErrorScreenViewModel : ObservableObject, IErrorScreenViewModel
    {
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private string _message;

        public ErrorScreenViewModel(IShowPluginManager showPluginManager, ILog log)
        {
            _showPluginManager = showPluginManager;
            _log = log;
            OkButtonCommand = new RelayCommand(() => _showPluginManager.HideTakeoverPlugin());
        }

        public IRelayCommand OkButtonCommand { get; set; }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public void SetMessage(string message)
        {
            _log?.Info($"ErrorScreenViewModel - SetMessage - {message}");
            Message = message;
        }
    }
}

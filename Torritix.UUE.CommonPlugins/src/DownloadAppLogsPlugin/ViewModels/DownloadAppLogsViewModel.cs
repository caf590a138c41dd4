/*
 * Exposes a command that saves the diagnostic logs. It picks a dialog culture from the system
 * language, shows a save dialog with a localized title, a localized filter and a timestamped
 * default name, and has the file-system helper write the zip to the chosen path. LinkText,
 * ReadyToDownload and IsDownloading are switched together to show progress, and a UI event is
 * pushed to the monitor repository after every attempt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Interfaces;
using Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Languages;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;

namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ViewModels
{
    /// <summary>
    /// Handles saving the diagnostic logs as a zip and records each attempt as a UI event.
    /// </summary>
    public class DownloadAppLogsViewModel : ObservableRecipient, IDownloadAppLogsViewModel
    {
        private ICommand _downloadLogsCommand;
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private readonly ISystemLanguageHelper _systemLanguageHelper;
        private readonly IFileSystemHelper _fileSystemHelper;
        private readonly IMonitorRepository _monitorRepository;
        private bool _isDownloading;
        private bool _readyToDownload;
        /// <summary>
        /// This starts with the same text that SetDownloadReady restores.
        /// </summary>
        private string _linkText = Resources.Download_Log_Description;

        /// <summary>
        /// All five dependencies are registered in the plug-in's container, and each null one
        /// throws ArgumentNullException.
        /// </summary>
        public DownloadAppLogsViewModel(IShowPluginManager showPluginManager, ILog log, ISystemLanguageHelper systemLanguageHelper, IFileSystemHelper fileSystemHelper, IMonitorRepository monitorRepository)
        {
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _systemLanguageHelper = systemLanguageHelper ?? throw new ArgumentNullException(nameof(systemLanguageHelper));
            _fileSystemHelper = fileSystemHelper ?? throw new ArgumentNullException(nameof(fileSystemHelper));
            _monitorRepository = monitorRepository ?? throw new ArgumentNullException(nameof(monitorRepository));
            // Starts ready to download and not downloading, so the link can be used as soon as the
            // view appears.
            _readyToDownload = true;
            OnPropertyChanged(nameof(ReadyToDownload));
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set 
            { 
                // SetProperty raises PropertyChanged only when the value differs; the next line
                // raises it on every set, so a changed value notifies twice.
                SetProperty(ref _isDownloading, value);
                OnPropertyChanged(nameof(IsDownloading));
            }
        }

        public bool ReadyToDownload
        {
            get { return _readyToDownload; }
            set 
            { 
                SetProperty(ref _readyToDownload, value);
                OnPropertyChanged(nameof(ReadyToDownload));
            }
        }

        public string LinkText
        {
            get { return _linkText; }
            set 
            { 
                SetProperty(ref _linkText, value);
                OnPropertyChanged(nameof(LinkText));
            }
        }

        public ICommand DownloadLogsCommand
        {
            // The RelayCommand is built without a can-execute delegate, so it always reports that
            // it can execute.
            get
            {
                // Each read of the property returns a new command instance.
                _downloadLogsCommand = new RelayCommand(DownloadLogsAsync);
                return _downloadLogsCommand;
            }
        }

        // Method implementations
        private async void DownloadLogsAsync()
        {
            // Because the method is async void, an exception that escaped it would be rethrown on
            // the caller's synchronization context, so every step sits inside this try.
            try
            {
                CultureInfo windowsDisplayLanguage = _systemLanguageHelper.GetWindowsDisplayLanguage();
                // The resource strings are looked up in the culture chosen for system dialogs, so
                // the dialog text matches that language.
                CultureInfo split = _systemLanguageHelper.GetDisplayLanguageForSystemDialog(windowsDisplayLanguage);
                // The default name is "RalveZaDiagnosis_", the executing assembly version, an
                // underscore and the local time as yyyyMMdd-HHmmss, with a zip extension; a
                // missing file-type resource falls back to an empty string.
                string text = _fileSystemHelper.ShowSaveDialog(Resources.ResourceManager.GetString("Download_Log_Window_Title", split), Resources.ResourceManager.GetString("Download_Log_File_Type", split) ?? "", $"RalveZaDiagnosis_{Assembly.GetExecutingAssembly().GetName().Version}_{DateTime.Now.ToString("yyyyMMdd-HHmmss")}", "zip");
                // A null or empty path means the dialog was cancelled, so nothing is saved.
                if (!string.IsNullOrEmpty(text))
                {
                    // The in-progress state is entered only after a path has been chosen.
                    SetDownloadInProgress();
                    // Success, a false result or an exception all restore the UI from the
                    // in-progress state.
                    await _fileSystemHelper.DownloadFileAsync(text);
                    // Awaited from the UI thread, this continues on the captured context, so the
                    // property changes are raised there.
                    SetDownloadReady();
                }

            }
            catch (Exception e)
            {
                // Only the message is logged, without the stack trace.
                _log.Error("Exception: " + e.Message);
                // This resets the UI whether the exception came before or after
                // SetDownloadInProgress.
                SetDownloadReady();
            }

            // Sent after every attempt, including a cancelled dialog or a failure.
            SendUiEvent("about.appLogsButton");
        }

        /// <summary>
        /// After this runs, ReadyToDownload is true and IsDownloading is false;
        /// SetDownloadInProgress sets the opposite values.
        /// </summary>
        private void SetDownloadReady()
        {
            LinkText = Resources.Download_Log_Description;
            ReadyToDownload = true;
            IsDownloading = false;
        }

        private void SetDownloadInProgress()
        {
            LinkText = Resources.Download_InProgress_Description;
            ReadyToDownload = false;
            IsDownloading = true;
        }

        /// <summary>
        /// The event is logged as a single View occurrence with the first and last times both set
        /// to the current UTC time.
        /// </summary>
        private void SendUiEvent(string clickOn)
        {
            try
            {
                DateTime tmNow = DateTime.UtcNow;
                // Logged as a single View occurrence with the first and last time both set to now.
                bool? success = _monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.View,
                    Count = 1,
                    FirstTime = tmNow,
                    LastTime = tmNow
                });
                // The logged result is the repository's return value.
                _log.Info($"SendUiEvent [{UiEventAction.View} {clickOn}]: {success}");
            }
            catch (Exception ex)
            {
                // A failure to push is logged and swallowed, so it never reaches
                // DownloadLogsAsync.
                _log.Error(ex, $"SendUiEvent [{UiEventAction.View} {clickOn}]: failed");
            }
        }
    }
}

/*
 * Supplies the takeover page's two commands: Close shuts down the whole WPF application and
 * Uninstall opens the Windows Programs and Features panel. Both are RelayCommands created once in
 * the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.UUE.NonApplicableSystemPlugin.UI.Interfaces;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.NonApplicableSystemPlugin.UI.ViewModel
{
    public class NonApplicableSystemTakeOverViewModel : ObservableRecipient, INonApplicableSystemTakeOverViewModel
    {
        #region Private Data members
        /// <summary>
        /// Command to Close
        /// </summary>
        private ICommand? _close;

        private ICommand? _uninstall;
        #endregion

        public NonApplicableSystemTakeOverViewModel()
        {
            // Assigned through the setters, which use SetProperty, so any later replacement also
            // raises PropertyChanged for bound buttons.
            Close = new RelayCommand(CloseCommand);
            Uninstall = new RelayCommand(UninstallCommand);
        }

        #region Public Property
        /// <summary>
        /// Gets or sets the Command to close
        /// </summary>
        public ICommand? Close
        {
            get
            {
                return _close;
            }
            set
            {
                SetProperty(ref _close, value);
            }
        }

        
        public ICommand? Uninstall
        {
            get
            {
                return _uninstall;
            }
            set
            {
                SetProperty(ref _uninstall, value);
            }
        }
        #endregion

        #region Private Function

        private void CloseCommand()
        {
            // Ends the entire WPF application, not just this page.
            Application.Current.Shutdown();
        }

        private void UninstallCommand()
        {
            // Runs control with appwiz.cpl; no handle to the started process is kept or awaited.
            Process.Start("control", "appwiz.cpl");
        }
        #endregion
    }
}

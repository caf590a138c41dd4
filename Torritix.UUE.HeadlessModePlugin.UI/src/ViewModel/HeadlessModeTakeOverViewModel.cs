/*
 * View model behind the take-over page, exposing one Close command that is created in the
 * constructor and ends the whole WPF application. The view binds to it after resolving it from the
 * container that the plugin registered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.HeadlessModePlugin.UI.Interfaces;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.HeadlessModePlugin.UI.ViewModel
{
    /// <summary>
    /// HeadlessModeTakeOverViewModel
    /// </summary>
    public class HeadlessModeTakeOverViewModel : ObservableRecipient, IHeadlessModeTakeOverViewModel
    {
        #region Private variables
        private IShowPluginManager _showPluginManager;
        private ICommand _close;
        #endregion Private variables

        #region Constructor
        /// <summary>
        /// HeadlessModeTakeOverViewModel
        /// </summary>
        /// <param name="showPluginManager"></param>
        public HeadlessModeTakeOverViewModel(IShowPluginManager showPluginManager)
        {
            _showPluginManager = showPluginManager;
            // RelayCommand<string> passes the binding's CommandParameter as pluginID. CloseCommand
            // ignores that argument, so any parameter, or none, has the same effect.
            Close = new RelayCommand<string>(CloseCommand);
        }
        #endregion Constructor

        #region Getter Setter
        /// <summary>
        /// Close
        /// </summary>
        public ICommand Close { get => _close; set => SetProperty(ref _close, value); }
        #endregion Getter & Setter
        #region public Method
        /// <summary>
        /// Application.Current.Shutdown ends the entire application, not only this take-over page.
        /// </summary>
        public void CloseCommand(string pluginID)
        {
            // Code to close the application
            Application.Current.Shutdown();
        }
        #endregion public Method
    }
}

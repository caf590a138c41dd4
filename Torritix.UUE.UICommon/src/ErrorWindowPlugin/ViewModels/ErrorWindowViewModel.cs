/*
 * Backs the error page with a single command: ShowHomePageCommand wraps ShowHomePage, which asks
 * the injected page manager to go back to the home page. Both dependencies come from the container
 * that ErrorWindowPlugin builds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.UICommon.ErrorWindowPlugin.Interfaces;

namespace Torritix.UUE.UICommon.ErrorWindowPlugin.ViewModels
{
    ///<summary>
    ///Error Window View Model
    ///</summary>
    public class ErrorWindowViewModel : ObservableRecipient, IErrorWindowViewModel
    {
        private readonly IShowPluginManager _showPluginManager;

        private readonly ILog _log;

        public IRelayCommand ShowHomePageCommand { get; set; }

        /// <summary>
        /// Constructor for error window View model
        /// </summary>
        public ErrorWindowViewModel(IShowPluginManager showPluginManager, ILog log)
        {
            _showPluginManager = showPluginManager;
            _log = log;
            // The RelayCommand has no CanExecute predicate, so the command is always enabled.
            ShowHomePageCommand = new RelayCommand(ShowHomePage);
        }

        ///<summary>
        ///ShowHomePage
        ///</summary>
        public void ShowHomePage()
        {
            _showPluginManager.ShowHomePage();
        }
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.Resource;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels
{
    /// <summary>
    /// View model for the help view.
    /// </summary>
    public partial class D3HelpViewModel : ID3HelpViewModel
    {
        private readonly IShowPluginManager _showPluginManager;
        private readonly ID3AgentCommunicationService _d3AgentCommunicationService;
        /// <summary>
        /// Gets for the refresh button command.
        /// </summary>
        public ICommand RefreshCommand { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="D3HelpViewModel"/> class.
        /// </summary>
        /// <param name="showPluginManager">The IShowPluginManager instance.</param>
        /// <param name="d3AgentCommunicationService">The ID3AgentCommunicationService instance.</param>
        public D3HelpViewModel(IShowPluginManager showPluginManager, ID3AgentCommunicationService d3AgentCommunicationService)
        {
            // ShowApplicationView and ProcessCommand only touch fields when invoked, so creating
            // the commands first is fine.
            RefreshCommand = new RelayCommand(ShowApplicationView);
            RequestNavigateCommand = new RelayCommand<string>(ProcessCommand);
            _showPluginManager = showPluginManager;
            _d3AgentCommunicationService = d3AgentCommunicationService;
            HelpLookingText = Resources.HelpLookingText;
            HelpLockerText = Resources.HelpLockerText;
            HelpTroubleShootingText = Resources.HelpTroubleShootingText;
            HelpRefreshText = Resources.HelpRefreshText;
            HelpRefreshButtonText = Resources.HelpRefreshButtonText;
            HelpLearnText = Resources.HelpLearnText;
            HelpAdditionalInfoText = Resources.HelpAdditionalInfoText;
        }

        /// <summary>
        /// Calls the parameters of the command event.
        /// RequestNavigate event handler, to launch the link associated with the hyperlink button.
        /// </summary>
        /// <param name="commandParameter">Uri command to be launched.</param>
        public void ProcessCommand(string commandParameter)
        {
            // A null parameter is ignored; an empty or relative string still reaches the Uri
            // constructor and throws.
            if (commandParameter == null)
            {
                return;
            }
            Uri uri = new(commandParameter);

            // Shell execute hands the absolute URI to the default handler registered for its
            // scheme.
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Gets a command to bind to the RequestNavigate event of a Hyperlink "Invoke" command.
        /// </summary>
        public ICommand RequestNavigateCommand { get; set; }

        private void ShowApplicationView()
        {
            // The telemetry event is raised before the refresh so the click is recorded even if
            // the refresh fails.
            _d3AgentCommunicationService.RaiseTelemetryEvent("A40B0916-1E0C-4840-9459-192B683CC4FB", "uiEvents,purchasedApps.help.resetButton,click");
            // Not awaited; navigation back does not wait for entitlements to reload.
            _d3AgentCommunicationService.RefreshEntitlementsAsync();
            _showPluginManager?.GoBack();
        }
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.Resource;
using System.Windows.Input;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels
{
    /// <summary>
    /// View model for the error view.
    /// </summary>
    internal partial class D3ErrorViewModel : ID3ErrorViewModel
    {
        private readonly IShowPluginManager _showPluginManager;
        private readonly ID3AgentCommunicationService _d3AgentCommunicationService;
        /// <summary>
        /// Gets for the refresh button command.
        /// </summary>
        public ICommand RefreshCommand { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="D3ErrorViewModel"/> class.
        /// </summary>
        /// <param name="showPluginManager">The IShowPluginManager instance.</param>
        /// <param name="d3AgentCommunicationService">The ID3AgentCommunicationService instance.</param>
        public D3ErrorViewModel(IShowPluginManager showPluginManager, ID3AgentCommunicationService d3AgentCommunicationService) :base()
        {
            // The command is created before the fields are assigned; that is fine because it only
            // reads them when the button is invoked, after construction.
            RefreshCommand = new RelayCommand(ShowApplicationView);
            _showPluginManager = showPluginManager;
            _d3AgentCommunicationService = d3AgentCommunicationService;
            ErrorViewText = Resources.ErrorViewText;
            HelpRefreshButtonText = Resources.HelpRefreshButtonText;
        }

        private void ShowApplicationView()
        {
            // The refresh task is not awaited, so navigation back happens at once and any failure
            // from the refresh is not observed here.
            _d3AgentCommunicationService.RefreshEntitlementsAsync();
            // With no plugin manager the refresh still runs but the view stays on this screen.
            _showPluginManager?.GoBack();
        }
    }
}

/*
 * Consent view model for the consent page. It hides the header in its constructor. On Done it
 * starts the base save and then navigates back through the plugin manager. It does not await the
 * save, which the base runs as async void, so navigation happens before the save completes.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    public class TelemetryConsentPageViewModel : TelemetryConsentViewModelBase
    {
        private readonly IShowPluginManager _showPluginManager;

        public TelemetryConsentPageViewModel(
            IPrivacyHtmlStorage privacyHtmlStorage,
            ILog log,
            IShowPluginManager showPluginManager,
            ITelemetryConsentService telemetryConsentService,
            IDispatcherWrapper dispatcherWrapper)
            : base(
                log,
                privacyHtmlStorage,
                telemetryConsentService,
                dispatcherWrapper)
        {
            _showPluginManager = showPluginManager;
            this.HeaderVisibility = Visibility.Collapsed;
        }

        public override void OnDoneCommand()
        {
            base.OnDoneCommand();

            _showPluginManager.GoBack();
        }
    }
}

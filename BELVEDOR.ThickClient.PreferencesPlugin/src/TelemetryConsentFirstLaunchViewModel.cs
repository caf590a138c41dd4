/*
 * Consent view model for the first-launch flow. It reuses all the selection, loading and saving
 * logic of the base class and only extends Done. Done starts the save and then shows the console
 * home page without waiting, because the base save runs as async void.
 */
using System.Resources;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    public class TelemetryConsentFirstLaunchViewModel : TelemetryConsentViewModelBase
    {
        private readonly IConsole _console;

        public TelemetryConsentFirstLaunchViewModel(
            IPrivacyHtmlStorage privacyHtmlStorage,
            IConsole console,
            ILog log,
            ITelemetryConsentService telemetryConsentService,
            IDispatcherWrapper dispatcherWrapper)
            : base(
                log,
                privacyHtmlStorage,
                telemetryConsentService,
                dispatcherWrapper)
        {
            _console = console;
        }

        public override void OnDoneCommand()
        {
            base.OnDoneCommand();

            _console.ShowHomePage();
        }
    }
}

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;


namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.ViewModels
{
    /// <summary>
    /// Onboarding Upgrade page view model.
    /// </summary>
    public class OnboardingUpgradeViewModel : ObservableRecipient, IOnboardingUpgradeViewModel
    {
        private readonly IOnboardingConfiguration _onboardingConfiguration;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="OnboardingUpgradeViewModel" /> class.
        /// </summary>
        /// <param name="pluginManager">Common-plugin ShowPluginManager.</param>
        /// <param name="onboardingConfiguration">Onboarding Configuration.</param>
        public OnboardingUpgradeViewModel(IShowPluginManager pluginManager,
                    IOnboardingConfiguration onboardingConfiguration,
                    IPresenceDetectionRepository presenceDetectionRepository)
        {
            _onboardingConfiguration = onboardingConfiguration;
            _presenceDetectionRepository = presenceDetectionRepository;
            // Base path is concatenated directly, so it must end with a separator.
            ImagePath = OnboardingNavigationHelper.GetApplicationBasePath() + "UUE.png";
            // The network section shows only when the Network feature is installed.
            NetworkSectionVisible = RegistrySettingsHelper.IsFeatureInstalled("Network", false) ? Visibility.Visible : Visibility.Collapsed;

            this.Close = new RelayCommand(pluginManager.ShowHomePage);
            this.RequestNavigateCommand = new RelayCommand<string>(this.ProcessCommand);
        }

        /// <summary>
        /// Gets the Image Path.
        /// </summary>
        public string ImagePath { get; }

        /// <summary>
        /// Gets or sets the Header.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the Close command.
        /// </summary>
        public ICommand Close { get; }

        /// <summary>
        /// Gets the RequestNavigate command.
        /// </summary>
        public ICommand RequestNavigateCommand { get; }

        /// <summary>
        /// Gets the Network section visibility.
        /// </summary>
        public Visibility NetworkSectionVisible { get; }

        /// <summary>
        /// Loaded action.
        /// </summary>
        public void OnLoaded()
        {
            // Setup counts as done as soon as this page loads; the single upgrade page has no skip
            // or step flow.
            this._onboardingConfiguration.OnboardingCompleted = true;
            if (RegistrySettingsHelper.IsFeatureInstalled("PresenceDetection") && _presenceDetectionRepository != null)
            {
                _presenceDetectionRepository.SetOnboardingCompleted(_onboardingConfiguration.OnboardingCompleted);
            }
        }

        private void ProcessCommand(string commandParameter)
        {
            // A null parameter does nothing; a non-URI string throws from the Uri constructor and
            // is not caught here.
            if (commandParameter == null)
            {
                return;
            }

            var uri = new Uri(commandParameter);

            // UseShellExecute opens the link in the default handler; .NET defaults it to false.
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true,
            });
        }
    }
}

/*
 * Decides which onboarding page to show when the view loads, by reading the navigation type from
 * the shared helper. A new install gets the walkthrough home view model, and the two upgrade types
 * get an upgrade view model with different header and description texts. The container constructs
 * it with the plugin's services, and it passes them on to whichever child view model it creates.
 * The child is exposed through CurrentPage with change notification, so the bound view swaps
 * content. Any failure while building the child is logged and leaves CurrentPage as it was.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Models;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using FrameworkCommon = global::Torritix.Client.Framework.Common;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.ViewModels
{
    /// <summary>
    /// View model class responsible for displaying the onboarding pages.
    /// </summary>
    public class OnboardingViewModel : ObservableObject, IOnboardingViewModel
    {
        /// <summary>
        /// Holds either the home or an upgrade view model, typed as object because the two have no
        /// common type here; it stays null until OnLoaded succeeds.
        /// </summary>
        private object _currentPage;
        private readonly IOnboardingNavigationHelper _navigationHelper;
        private readonly IDeviceInfoProvider _deviceInfoProvider;
        private readonly IShowPluginManager _pluginManager;
        private readonly IPluginAvailableFinder _pluginAvailableFinder;
        private readonly IOnboardingConfiguration _onboardingConfiguration;
        /// <summary>
        /// Optional: not null-checked here, but handed to the child view models, which test it for
        /// null before use.
        /// </summary>
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        /// <summary>
        /// Optional as well; the home view model calls it with a null-conditional when sending
        /// telemetry.
        /// </summary>
        private readonly IMonitorRepository _monitorRepository;
        private readonly FrameworkCommon.ILog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="OnboardingViewModel" /> class.
        /// </summary>
        /// <param name="pluginManager">Plugin Manager object.</param>
        /// <param name="deviceInfoProvider">Device Information provider.</param>
        /// <param name="pluginAvailableFinder">Plugin available finder.</param>
        /// <param name="onboardingConfiguration">Onboarding configuration.</param>
        /// <param name="navigationHelper">Navigation helper object.</param>
        /// <param name="log">Log object.</param>
        public OnboardingViewModel(
            IShowPluginManager pluginManager,
            IDeviceInfoProvider deviceInfoProvider,
            IPluginAvailableFinder pluginAvailableFinder,
            IOnboardingConfiguration onboardingConfiguration,
            IOnboardingNavigationHelper navigationHelper,
            FrameworkCommon.ILog log,
            IPresenceDetectionRepository presenceDetectionRepository,
            IMonitorRepository monitorRepository)
        {
            // Required dependencies fail fast with ArgumentNullException, so a missing
            // registration surfaces at construction rather than at load.
            this._pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
            this._deviceInfoProvider = deviceInfoProvider ?? throw new ArgumentNullException(nameof(deviceInfoProvider));
            this._pluginAvailableFinder = pluginAvailableFinder ?? throw new ArgumentNullException(nameof(pluginAvailableFinder));
            this._onboardingConfiguration = onboardingConfiguration ?? throw new ArgumentNullException(nameof(onboardingConfiguration));
            this._navigationHelper = navigationHelper ?? throw new ArgumentNullException(nameof(navigationHelper));
            this._log = log ?? throw new ArgumentNullException(nameof(log));
            // The two repositories are stored as given, null included.
            this._presenceDetectionRepository = presenceDetectionRepository;
            this._monitorRepository = monitorRepository;
        }

        /// <summary>
        /// Gets or sets current Page object.
        /// </summary>
        public object CurrentPage
        {
            get => _currentPage;
            // SetProperty raises PropertyChanged only when the new reference differs, so assigning
            // the same page again does not refresh the view.
            set => SetProperty(ref _currentPage, value);
        }

        /// <summary>
        /// OnLoaded action.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Routed event arguments.</param>
        public void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The home view model starts filling its item list asynchronously from its
                // constructor, so its pages may appear after CurrentPage is set. Any other
                // navigation type throws NotImplementedException, which the catch below absorbs.
                this.CurrentPage = this._navigationHelper.NavigationType switch
                {
                    OnboardingNavigationType.NewInstall => new OnboardingHomeViewModel(_pluginManager, this._onboardingConfiguration,
                    this._pluginAvailableFinder,
                    this._deviceInfoProvider,
                    this._log,
                    this._presenceDetectionRepository,
                    this._monitorRepository),
                    OnboardingNavigationType.UpgradeFromSytaNix => this.GetOnboardingUpgradeViewModel(Resources.Upgrade_SytaNix_Header, Resources.Upgrade_SytaNix_Description),
                    OnboardingNavigationType.UpgradeFromRalveZa => this.GetOnboardingUpgradeViewModel(Resources.Upgrade_DO_Title, Resources.Upgrade_DO_Description),
                    _ => throw new NotImplementedException()
                };
            }
            catch (Exception ex)
            {
                // Swallows the exception, so the view shows no page instead of crashing the
                // console.
                this._log.Error(ex, "Exception occurred while loading onboarding pages.");
            }
        }

        /// <summary>
        /// Create onboarding upgrade view model.
        /// </summary>
        /// <param name="header">Header text.</param>
        /// <param name="description">Description text.</param>
        /// <returns>New instance of IOnboardingUpgradeViewModel.</returns>
        private IOnboardingUpgradeViewModel GetOnboardingUpgradeViewModel(string header, string description) => new OnboardingUpgradeViewModel(
                                                                                                this._pluginManager,
                                                                                                this._onboardingConfiguration, 
                                                                                                this._presenceDetectionRepository)
        {
            Header = header,
            Description = description
        };
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Models;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.ViewModels
{
    /// <summary>
    /// Onboarding Home page view model.
    /// </summary>
    public class OnboardingHomeViewModel : ObservableRecipient, IOnboardingHomeViewModel
    {
        /// <summary>
        /// Milliseconds to wait before raising ActiveItem so the old page can finish its
        /// transition.
        /// </summary>
        private const int AnimationDelay = 300;
        private readonly ObservableCollection<IOnboardingModel> _items = new ObservableCollection<IOnboardingModel>();
        private readonly IShowPluginManager _showPluginManager;
        private readonly IOnboardingConfiguration _onboardingConfig;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        private readonly IMonitorRepository _monitorRepository;
        private readonly ILog _log;
        /// <summary>
        /// -1 means no page yet; ActiveItem returns null until Initialize adds the welcome page.
        /// </summary>
        private int _index = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="OnboardingHomeViewModel" /> class.
        /// </summary>
        /// <param name="showPluginManager">Common-plugin ShowPluginManager.</param>
        /// <param name="onboardingConfig">Onboarding Configuration.</param>
        /// <param name="pluginAvailableFinder">Plugin Available finder.</param>
        /// <param name="deviceInfoProvider">Device information provider.</param>
        /// <param name="log">The logger instance.</param>
        public OnboardingHomeViewModel(
            IShowPluginManager showPluginManager,
            IOnboardingConfiguration onboardingConfig,
            IPluginAvailableFinder pluginAvailableFinder,
            IDeviceInfoProvider deviceInfoProvider,
            ILog log,
            IPresenceDetectionRepository presenceDetectionRepository,
            IMonitorRepository monitorRepository)
        {
            _showPluginManager = showPluginManager;
            _onboardingConfig = onboardingConfig;
            _log = log;
            _presenceDetectionRepository = presenceDetectionRepository;
            _monitorRepository = monitorRepository;
            Initialize(pluginAvailableFinder, deviceInfoProvider);
        }

        /// <summary>
        /// async void so the constructor can start it; the welcome page is available at once and
        /// feature pages arrive after each await. Exceptions here are not observed by the caller.
        /// </summary>
        private async void Initialize(IPluginAvailableFinder pluginAvailableFinder, IDeviceInfoProvider deviceInfoProvider)
        {
            _items.Add(new OnboardingWelcomeModel(deviceInfoProvider));
            _index = 0;

            // Page order is fixed: welcome, purchased app, collaboration, power, presence,
            // display.
            if (pluginAvailableFinder.IsPurchaseAppPluginAvailable())
            {
                _items.Add(new OnboardingPurchasedAppModel());
            }

            if (await pluginAvailableFinder.IsCollaborationPluginAvailableAsync())
            {
                _items.Add(new OnboardingCollaborationModel());
            }

            if (await pluginAvailableFinder.IsPowerPluginAvailableAsync())
            {
                _items.Add(new OnboardingPowerModel());
            }

            if (await pluginAvailableFinder.IsPresenceDetectionPluginAvailableAsync())
            {
                _items.Add(new OnboardingPresenceModel());
            }

            // Raised before the display check so the first pages and Skip state show without
            // waiting for it; raised again after.
            UpdateProperties();

            if (await pluginAvailableFinder.IsDisplayPluginAvailableAsync())
            {
                _items.Add(new OnboardingDisplayModel());
            }

            UpdateProperties();
        }

        /// <summary>
        /// Gets Read only list of items.
        /// </summary>
        public IReadOnlyList<IOnboardingModel> Items => this._items;

        /// <summary>
        /// Gets or sets currently active index.
        /// </summary>
        public int ActiveIndex
        {
            get => _index;
            set
            {
                // Stepping past the last page, or Skip, completes setup instead of moving; _index
                // is left unchanged. With 3 pages, setting 3 completes.
                if (value >= _items.Count)
                {
                    _onboardingConfig.OnboardingCompleted = true;
                    // Presence detection is told only when the feature is installed and a
                    // repository was supplied.
                    if (RegistrySettingsHelper.IsFeatureInstalled("PresenceDetection") && _presenceDetectionRepository != null)
                    {
                        _presenceDetectionRepository.SetOnboardingCompleted(_onboardingConfig.OnboardingCompleted);
                        _log.Info("Setting Onboarding completion status in Presence Detection.");
                    }

                    _showPluginManager.ShowHomePage();
                    return;
                }

                // Back from the first page clamps to 0, so nothing changes and no event is raised.
                if (value < 0)
                {
                    value = 0;
                }

                // Dependent flags are raised only on a real change.
                if (SetProperty(ref _index, value))
                {
                    OnPropertyChanged(nameof(CanSkip));
                    OnPropertyChanged(nameof(GetStarted));
                    OnPropertyChanged(nameof(CanGoBack));
                    OnPropertyChanged(nameof(NextButtonName));

                    // Fire-and-forget on a worker thread; the change event for ActiveItem is
                    // raised from that thread after the delay.
                    _ = Task.Run(
                        async () =>
                        {
                            // using asnyc as binding may result in setting new active
                            // item before old one transition is complete
                            await Task.Delay(AnimationDelay);
                            OnPropertyChanged(nameof(ActiveItem));
                        });
                }
            }
        }

        /// <summary>
        /// Gets the currently active item.
        /// <seealso cref="ActiveIndex"/>.
        /// </summary>
        public IOnboardingModel ActiveItem => _index >= 0 ? _items[_index] : null;

        /// <summary>
        /// Gets a value indicating whether UI should enable Skip Guided Setup Button.
        /// </summary>
        public bool CanSkip => _index + 1 < _items.Count;

        /// <summary>
        /// Gets a value indicating whether UI should show Get start Button.
        /// </summary>
        public bool GetStarted => _index == 0;

        /// <summary>
        /// Gets a value indicating whether UI should enable navigation back button.
        /// </summary>
        public bool CanGoBack => _index > 0;

        /// <summary>
        /// Gets the Button display name string in active index.
        /// </summary>
        public string NextButtonName =>
            ActiveIndex == 0 ? Resources.Get_Start : Resources.Continue;

        /// <summary>
        /// Back button click action.
        /// </summary>
        public void OnBackClick() => --ActiveIndex;

        /// <summary>
        /// Forward button click action.
        /// </summary>
        public void OnNextClick() => ++ActiveIndex;

        /// <summary>
        /// Skip button click action.
        /// </summary>
        public void OnSkipClick()
        {
            // Count is one past the last index, which triggers the completion path in ActiveIndex.
            ActiveIndex = _items.Count;
            SendUiEvent("onboarding.skipWalkthroughButton");
        }

        /// <summary>
        /// Sends UI event data to the telemetry service.
        /// </summary>
        /// <param name="clickOn">Clicked On.</param>
        private void SendUiEvent(string clickOn)
        {
            // Telemetry failures are logged and swallowed so skipping still completes.
            try
            {
                var utcNow = DateTime.UtcNow;
                // With no monitor repository the result is null and only the log line is written.
                var result = _monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.SimpleClick,
                    Count = 1,
                    FirstTime = utcNow,
                    LastTime = utcNow
                });

                _log.Info($"SendUiEvent [{UiEventAction.SimpleClick} {clickOn}]: {result}");
            }
            catch (Exception exception)
            {
                _log.Error(exception, $"SendUiEvent [{UiEventAction.SimpleClick} {clickOn}]: failed");
            }
        }

        private void UpdateProperties()
        {
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(CanSkip));
            OnPropertyChanged(nameof(ActiveIndex));
            OnPropertyChanged(nameof(ActiveItem));
            OnPropertyChanged(nameof(GetStarted));
        }
    }
}

/*
 * Backs the collaboration touchpad settings page: its bindable properties mirror the touchpad
 * service, and the setters write new values back to that service. The constructor copies the
 * service values into fields, then seeds sticky-banner statuses in the repository. Banner
 * visibility is computed on each read from the stored status plus cached VoIP app states and
 * device state. Refresh messages arrive through the messenger and are handled on the UI thread;
 * each one re-reads one value or one cached state and raises change notifications. Close commands
 * mark a banner Disabled, and the two learn-more commands open takeover screens through the plugin
 * manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using Torritix.UUE.CollaborationPlugin.UI.Configurations;
using Torritix.UUE.CollaborationPlugin.UI.Interfaces;
using Torritix.UUE.CollaborationPlugin.UI.Languages;
using Torritix.UUE.CoreCommon.Collaboration.Models;
using Torritix.UUE.CoreCommon.Repositories.Interfaces;
using Torritix.UUE.CoreCommon.Repositories.Models;
using Torritix.UUE.CoreCommon.VoipApps.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.CollaborationPlugin.UI.ViewModel
{
    /// <summary>
    /// ObservableRecipient supplies the Messenger and the IsActive switch that triggers handler
    /// registration, along with PropertyChanged support from ObservableObject.
    /// </summary>
    public class CollaborationMainViewModel : ObservableRecipient, ICollaborationMainViewModel
    {
        /// <summary>
        /// The touchpad service is both the source of every initial value and the target of every
        /// setter, so the bool and int fields below are cached copies that must be re-read when the
        /// service reports a change.
        /// </summary>
        private readonly ICollaborationTouchpadService _collaborationTouchpadService;
        private readonly IVoipAppsService _voipAppsService;
        private readonly ICollaborationConfiguration _collaborationConfiguration;
        private readonly IShowPluginManager _showPluginManager;
        /// <summary>
        /// Stores a status per banner id and exposes a global enable switch, which
        /// GetStickyBannerStatus checks before reading any stored status.
        /// </summary>
        private readonly IStickyBannerRepository _stickyBannerRepository;

        /// <summary>
        /// Read from the localized resources once, when the instance is created.
        /// </summary>
        private string _collaborationPluginTitle = Resources.COLLABORATION_PLUGIN_TITLE;
        /// <summary>
        /// The initialiser and the message handlers write these fields directly, not through the
        /// setters, so a value just read from the service is not pushed back to it.
        /// </summary>
        private bool _enabled;
        private bool _videoIconEnabled;
        private bool _screenShareIconEnabled;
        private bool _chatIconEnabled;
        private bool _microphoneIconEnabled;
        private bool _chatEffectEnabled;
        private bool _doubleTapEnabled;
        private bool _hWMuteNotificationEnabled;
        private int _brightnessLevel;
        private bool _autoBrightnessEnabled;
        /// <summary>
        /// Starts as an empty map so the field is never null. InitializeProperties and
        /// UpdateVoipBannersStatus replace it with the VoIP service's map, and the visibility
        /// getters index this cached copy.
        /// </summary>
        private IReadOnlyDictionary<VoipAppProvider, VoipAppState> _voipAppsState = new Dictionary<VoipAppProvider, VoipAppState>();
        /// <summary>
        /// Fully qualified because the type is named State. This value drives the swipe-off and
        /// tablet-mode banners.
        /// </summary>
        private Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad.State _deviceState;
        private bool _hWMuteNotificationAvailable;
        private bool _isSupportBiDirectionSwipe;

        public string CollaborationPluginTitle
        {
            get => _collaborationPluginTitle;
            set => SetProperty(ref _collaborationPluginTitle, value);
        }

        /// <summary>
        /// Has no backing field: it reads and writes the configuration object directly. The change
        /// notification is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool CollaborationTouchpadExpanded
        {
            get => _collaborationConfiguration.CollaborationTouchpadExpanded;
            set
            {
                _collaborationConfiguration.CollaborationTouchpadExpanded = value;
                OnPropertyChanged("CollaborationTouchpadExpanded");
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // SetProperty raises PropertyChanged only when the value differs. The service
                // assignment on the next line still runs on every set, so the service receives the
                // value even when it is unchanged. The setters below follow the same pattern.
                SetProperty(ref _enabled, value);
                _collaborationTouchpadService.Enabled = _enabled;
            }
        }

        public bool VideoIconEnabled
        {
            get => _videoIconEnabled;
            set
            {
                SetProperty(ref _videoIconEnabled, value);
                _collaborationTouchpadService.VideoIconEnabled = _videoIconEnabled;
            }
        }

        public bool ScreenShareIconEnabled
        {
            get => _screenShareIconEnabled;
            set
            {
                SetProperty(ref _screenShareIconEnabled, value);
                _collaborationTouchpadService.ScreenShareIconEnabled = _screenShareIconEnabled;
            }
        }

        public bool ChatIconEnabled
        {
            get => _chatIconEnabled;
            set
            {
                SetProperty(ref _chatIconEnabled, value);
                _collaborationTouchpadService.ChatIconEnabled = _chatIconEnabled;
            }
        }

        public bool MicrophoneIconEnabled
        {
            get => _microphoneIconEnabled;
            set
            {
                SetProperty(ref _microphoneIconEnabled, value);
                _collaborationTouchpadService.MicrophoneIconEnabled = _microphoneIconEnabled;
            }
        }

        public bool ChatEffectEnabled
        {
            get => _chatEffectEnabled;
            set
            {
                SetProperty(ref _chatEffectEnabled, value);
                // Reads back through the getter, which returns the field that was just set. This
                // is equivalent to passing the field or the value, as the neighbouring setters do.
                _collaborationTouchpadService.ChatEffectEnabled = ChatEffectEnabled;
            }
        }

        public bool DoubleTapEnabled
        {
            get => _doubleTapEnabled;
            set
            {
                SetProperty(ref _doubleTapEnabled, value);
                _collaborationTouchpadService.DoubleTapEnabled = DoubleTapEnabled;
            }
        }

        public bool HWMuteNotificationEnabled
        {
            get => _hWMuteNotificationEnabled;
            set
            {
                SetProperty(ref _hWMuteNotificationEnabled, value);
                _collaborationTouchpadService.HWMuteNotificationEnabled = value;
            }
        }

        public int BrightnessLevel
        {
            get => _brightnessLevel;
            set
            {
                // No range check is made here, so whatever integer the binding supplies is stored
                // and handed to the service as is.
                SetProperty(ref _brightnessLevel, value);
                _collaborationTouchpadService.BrightnessLevel = _brightnessLevel;
            }
        }

        public bool AutoBrightnessEnabled
        {
            get => _autoBrightnessEnabled;
            set
            {
                SetProperty(ref _autoBrightnessEnabled, value);
                // The service names this setting AutoBrightness, and its refresh message uses the
                // same name.
                _collaborationTouchpadService.AutoBrightness = _autoBrightnessEnabled;
            }
        }

        /// <summary>
        /// Returns the cached map rather than the service's live one. No change notification is
        /// raised for this property itself; only the banner getters are re-raised.
        /// </summary>
        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> VoipAppsState => _voipAppsState;

        public Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad.State DeviceState => _deviceState;
        /// <summary>
        /// These two are set only in InitializeProperties, and no message handler in this class
        /// refreshes them. They therefore keep the values read at construction.
        /// </summary>
        public bool HWMuteNotificationAvailable => _hWMuteNotificationAvailable;
        public bool IsSupportBiDirectionSwipe => _isSupportBiDirectionSwipe;

        /// <summary>
        /// Banner getters index the dictionary directly, so a map without a Zoom or Teams key
        /// throws KeyNotFoundException when the binding evaluates. A banner shows only while its
        /// stored status is Active and the app state matches.
        /// </summary>
        public bool IsZoomOutOfDateVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationZoomOutOfDate) == StickyBannerStatus.Active &&
            VoipAppsState[VoipAppProvider.Zoom] == VoipAppState.PairedOutDated;

        /// <summary>
        /// The pairing banner covers two Teams states. For example, status Active with Teams in
        /// Logout yields true, while a Disabled status yields false whatever the Teams state is.
        /// </summary>
        public bool IsTeamsParingVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationTeamsPairing) == StickyBannerStatus.Active &&
            (VoipAppsState[VoipAppProvider.Teams] == VoipAppState.Pairing || VoipAppsState[VoipAppProvider.Teams] == VoipAppState.Logout);

        /// <summary>
        /// Shows only when Teams is in PairedBlock; its learn-more command opens a takeover screen.
        /// </summary>
        public bool IsTeamsPairedBlockVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationTeamsPairBlock) == StickyBannerStatus.Active &&
            VoipAppsState[VoipAppProvider.Teams] == VoipAppState.PairedBlock;

        /// <summary>
        /// Shown for the Paired state; closing it disables only this banner id.
        /// </summary>
        public bool IsTeamsDisconnectVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationTeamsDisconnect) == StickyBannerStatus.Active &&
            VoipAppsState[VoipAppProvider.Teams] == VoipAppState.Paired;

        /// <summary>
        /// Requires both apps to be Normal. For example, Zoom Normal with Teams Paired yields
        /// false.
        /// </summary>
        public bool IsZoomAndTeamsNotOnSystemVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationMissingOrIncompatibleZoomClient) == StickyBannerStatus.Active &&
            VoipAppsState[VoipAppProvider.Zoom] == VoipAppState.Normal &&
            VoipAppsState[VoipAppProvider.Teams] == VoipAppState.Normal;

        /// <summary>
        /// Depends on the device state rather than the VoIP map, so it is re-evaluated through
        /// UpdateDeviceBannersStatus.
        /// </summary>
        public bool IsDeviceSwipeOffVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationTemporaryOff) == StickyBannerStatus.Active &&
            DeviceState == Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad.State.OFF;

        public bool IsDeviceTabletModeVisible => 
            GetStickyBannerStatus(StickyBannerId.CollaborationTabletMode) == StickyBannerStatus.Active &&
            DeviceState == Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad.State.Tablet;

        /// <summary>
        /// Picks the message text by the swipe capability read at construction. No change
        /// notification is ever raised for it.
        /// </summary>
        public string DeviceSwipeDescription =>
            _isSupportBiDirectionSwipe ? Resources.COLLABORATION_ERRMSG_SWIPE_OFF_BIDIRECTION : Resources.COLLABORATION_ERRMSG_SWIPE_OFF;

        /// <summary>
        /// Each command wraps a parameterless method and has no CanExecute predicate, so
        /// RelayCommand always reports it as executable.
        /// </summary>
        public ICommand ZoomOutOfDateCloseCommand { get; }
        public ICommand ZoomAndTeamsNotOnSystemCloseCommand { get; }
        public ICommand TeamsParingCloseCommand { get; }
        public ICommand TeamsPairedBlockCloseCommand { get; }
        public ICommand TeamsDisconnectCloseCommand { get; }
        public ICommand TeamsPairedBlockLearnMoreCommand { get; }
        public ICommand TeamsDisconnectLearnMoreCommand { get; }
        public ICommand DeviceSwipeOffCloseCommand { get; }
        public ICommand DeviceTabletModeCloseCommand { get; }

        public CollaborationMainViewModel(
            ICollaborationTouchpadService collaborationTouchpadService,
            IVoipAppsService voipAppsService,
            ICollaborationConfiguration collaborationConfiguration,
            IShowPluginManager showPluginManager,
            IStickyBannerRepository stickyBannerRepository)
        {
            // Setting IsActive to true calls OnActivated, which registers the two message handlers
            // for this instance.
            IsActive = true;

            _collaborationTouchpadService = collaborationTouchpadService;
            _voipAppsService = voipAppsService;
            _collaborationConfiguration = collaborationConfiguration;
            _showPluginManager = showPluginManager;
            _stickyBannerRepository = stickyBannerRepository;

            ZoomOutOfDateCloseCommand = new RelayCommand(ZoomOutOfDateClose);
            ZoomAndTeamsNotOnSystemCloseCommand = new RelayCommand(ZoomAndTeamsNotOnSystemClose);
            TeamsParingCloseCommand = new RelayCommand(TeamsParingClose);
            TeamsPairedBlockCloseCommand = new RelayCommand(TeamsPairedBlockClose);
            TeamsDisconnectCloseCommand = new RelayCommand(TeamsDisconnectClose);
            DeviceSwipeOffCloseCommand = new RelayCommand(DeviceSwipeOffClose);
            DeviceTabletModeCloseCommand = new RelayCommand(DeviceTabletModeClose);
            TeamsPairedBlockLearnMoreCommand = new RelayCommand(TeamsPairedBlockLearnMoreClick);
            TeamsDisconnectLearnMoreCommand = new RelayCommand(TeamsDisconnectLearnMoreClick);

            // The fields are filled directly, so the setters' service writes do not run during
            // construction. The two seeding calls then write repository statuses, which the
            // visibility getters read when first bound.
            InitializeProperties();
            InitializeVoipBannersStatus();
            InitializeDeviceBannersStatus();
        }

        private void InitializeProperties()
        {
            _enabled = _collaborationTouchpadService.Enabled;
            _videoIconEnabled = _collaborationTouchpadService.VideoIconEnabled;
            _screenShareIconEnabled = _collaborationTouchpadService.ScreenShareIconEnabled;
            _chatIconEnabled = _collaborationTouchpadService.ChatIconEnabled;
            _microphoneIconEnabled = _collaborationTouchpadService.MicrophoneIconEnabled;
            _brightnessLevel = _collaborationTouchpadService.BrightnessLevel;
            _autoBrightnessEnabled = _collaborationTouchpadService.AutoBrightness;
            _chatEffectEnabled = _collaborationTouchpadService.ChatEffectEnabled;
            _doubleTapEnabled = _collaborationTouchpadService.DoubleTapEnabled;
            _hWMuteNotificationEnabled = _collaborationTouchpadService.HWMuteNotificationEnabled;
            _voipAppsState = _voipAppsService.VoipAppsState;
            _deviceState = _collaborationTouchpadService.State;
            _hWMuteNotificationAvailable = _collaborationTouchpadService.HWMuteNotificationAvailable;
            _isSupportBiDirectionSwipe = _collaborationTouchpadService.IsSupportBiDirectionSwipe;
        }

        /// <summary>
        /// Seeds each VoIP banner as Active while it reads Inactive. A banner the user already
        /// closed stays Disabled, because only Inactive is overwritten. When the repository reports
        /// sticky banners off, the status reads as Inactive, so this still writes Active.
        /// </summary>
        private void InitializeVoipBannersStatus()
        {
            // Seeds the five banners whose visibility depends on the VoIP app states; the two
            // device banners are seeded separately.
            new List<StickyBannerId>() {
                StickyBannerId.CollaborationMissingOrIncompatibleZoomClient,
                StickyBannerId.CollaborationZoomOutOfDate,
                StickyBannerId.CollaborationTeamsDisconnect,
                StickyBannerId.CollaborationTeamsPairing,
                StickyBannerId.CollaborationTeamsPairBlock
            }.ForEach(x =>
            {
                var status = GetStickyBannerStatus(x);
                if (status == StickyBannerStatus.Inactive)
                {
                    _stickyBannerRepository.SetStatus(x, StickyBannerStatus.Active);
                }
            });
        }

        private void UpdateVoipBannersStatus()
        {
            // Replaces the cached map first, then raises the five VoIP visibility names so
            // bindings re-run the getters against the new map. The names are plain strings and
            // must match the property names exactly.
            _voipAppsState = _voipAppsService.VoipAppsState;
            OnPropertyChanged("IsZoomOutOfDateVisible");
            OnPropertyChanged("IsZoomAndTeamsNotOnSystemVisible");
            OnPropertyChanged("IsTeamsParingVisible");
            OnPropertyChanged("IsTeamsPairedBlockVisible");
            OnPropertyChanged("IsTeamsDisconnectVisible");
        }

        /// <summary>
        /// Applies the same rule to the device banners: only an Inactive status is raised to
        /// Active, and a banner the user closed stays Disabled.
        /// </summary>
        private void InitializeDeviceBannersStatus()
        {
            new List<StickyBannerId>() {
                StickyBannerId.CollaborationTemporaryOff,
                StickyBannerId.CollaborationTabletMode
            }.ForEach(x =>
            {
                var status = GetStickyBannerStatus(x);
                if (status == StickyBannerStatus.Inactive)
                {
                    _stickyBannerRepository.SetStatus(x, StickyBannerStatus.Active);
                }
            });
        }

        private void UpdateDeviceBannersStatus()
        {
            // Re-reads the device state, then re-raises the two device banners. DeviceState itself
            // gets no notification.
            _deviceState = _collaborationTouchpadService.State;
            OnPropertyChanged("IsDeviceSwipeOffVisible");
            OnPropertyChanged("IsDeviceTabletModeVisible");
        }

        protected override void OnActivated()
        {
            // The handler receives the recipient r instead of capturing this. Dispatcher.Invoke
            // then runs the update synchronously on the UI thread, so fields change and
            // PropertyChanged fires there even when the message is sent from another thread.
            Messenger.Register<CollaborationMainViewModel, CollaborationRefreshSettings>(this, (r, m) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    r.OnCollaborationSettingsUpdated(m);
                });
            });

            // Uses the same pattern for VoIP app refreshes: the handler is dispatched to the UI
            // thread and then routed by setting name.
            Messenger.Register<CollaborationMainViewModel, VoipAppsRefreshSettings>(this, (r, m) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    r.OnVoipAppsSettingsUpdated(m);
                });
            });
        }

        private void OnCollaborationSettingsUpdated(CollaborationRefreshSettings refreshSetting)
        {
            // Matches exact setting-name strings, and any other name is ignored. Each case
            // re-reads one value from the service and raises the matching property name.
            switch (refreshSetting.SettingName)
            {
                // The State setting refreshes Enabled, not DeviceState; the device state arrives
                // through the GetCurrentState case.
                case "ICollaborationTouchpad.State":
                    _enabled = _collaborationTouchpadService.Enabled;
                    OnPropertyChanged("Enabled");
                    break;
                case "ICollaborationTouchpad.ChatIndication":
                    _chatEffectEnabled = _collaborationTouchpadService.ChatEffectEnabled;
                    OnPropertyChanged("ChatEffectEnabled");
                    break;
                case "ICollaborationTouchpad.MicrophoneButton":
                    _microphoneIconEnabled = _collaborationTouchpadService.MicrophoneIconEnabled;
                    OnPropertyChanged("MicrophoneIconEnabled");
                    break;
                case "ICollaborationTouchpad.ShareButton":
                    _screenShareIconEnabled = _collaborationTouchpadService.ScreenShareIconEnabled;
                    OnPropertyChanged("ScreenShareIconEnabled");
                    break;
                case "ICollaborationTouchpad.ChatButton":
                    _chatIconEnabled = _collaborationTouchpadService.ChatIconEnabled;
                    OnPropertyChanged("ChatIconEnabled");
                    break;
                case "ICollaborationTouchpad.CameraButton":
                    _videoIconEnabled = _collaborationTouchpadService.VideoIconEnabled;
                    OnPropertyChanged("VideoIconEnabled");
                    break;
                // ButtonMode maps to DoubleTapEnabled.
                case "ICollaborationTouchpad.ButtonMode":
                    _doubleTapEnabled = _collaborationTouchpadService.DoubleTapEnabled;
                    OnPropertyChanged("DoubleTapEnabled");
                    break;
                case "ICollaborationTouchpad.AutoBrightness":
                    _autoBrightnessEnabled = _collaborationTouchpadService.AutoBrightness;
                    OnPropertyChanged("AutoBrightnessEnabled");
                    break;
                case "ICollaborationTouchpad.BrightnessLevel":
                    _brightnessLevel = _collaborationTouchpadService.BrightnessLevel;
                    OnPropertyChanged("BrightnessLevel");
                    break;
                case "ICollaborationTouchpad.TouchpadHWMuteNotification":
                    _hWMuteNotificationEnabled = _collaborationTouchpadService.HWMuteNotificationEnabled;
                    OnPropertyChanged("HWMuteNotificationEnabled");
                    break;
                // Instead of a single setting, this refreshes the device state and both device
                // banners.
                case "ICollaborationTouchpad.GetCurrentState":
                    UpdateDeviceBannersStatus();
                    break;
            }
        }

        private void OnVoipAppsSettingsUpdated(VoipAppsRefreshSettings refreshMessage)
        {
            switch (refreshMessage.SettingName)
            {
                // Only this name is handled, and it refreshes the VoIP map along with all five
                // VoIP banners.
                case "IVoipApps.GetVoipAppState":
                    UpdateVoipBannersStatus();
                    break;
            }
        }

        private void ShowTakeoverScreen(String takeoverScreenId)
        {
            // Passes the id straight to the plugin manager, which shows the plugin with that id.
            _showPluginManager.ShowPluginById(takeoverScreenId);
        }

        /// <summary>
        /// When sticky banners are switched off in the repository, every banner reads as Inactive and
        /// is therefore hidden. The stored statuses are left untouched.
        /// </summary>
        private StickyBannerStatus GetStickyBannerStatus(StickyBannerId id)
        {
            // Stored statuses are consulted only while the global switch is on.
            if (_stickyBannerRepository.IsStickyBannerEnabled)
            {
                return _stickyBannerRepository.GetStatus(id);
            }
            else
            {
                return StickyBannerStatus.Inactive;
            }
        }

        /// <summary>
        /// Closing a banner writes Disabled. The seeding methods only overwrite Inactive, so a closed
        /// banner stays hidden across later runs as long as the repository keeps the status.
        /// </summary>
        public void DisableStickyBanner(StickyBannerId id)
        {
            _stickyBannerRepository.SetStatus(id, StickyBannerStatus.Disabled);
        }

        private void ZoomOutOfDateClose()
        {
            // The repository write runs on a thread-pool thread and the command returns at once.
            // The notification is raised on that thread after the write, so the getter already
            // reads Disabled and the banner hides. The task is not awaited, so an exception from
            // the write does not reach the command's caller.
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationZoomOutOfDate);
                OnPropertyChanged("IsZoomOutOfDateVisible");
            });
        }
        /// <summary>
        /// Follows the same pattern for the banner keyed by MissingOrIncompatibleZoomClient, whose
        /// getter requires both apps to be Normal.
        /// </summary>
        private void ZoomAndTeamsNotOnSystemClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationMissingOrIncompatibleZoomClient);
                OnPropertyChanged("IsZoomAndTeamsNotOnSystemVisible");
            });
        }
        /// <summary>
        /// Disabling this id hides the banner for both the Pairing and the Logout states.
        /// </summary>
        private void TeamsParingClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationTeamsPairing);
                OnPropertyChanged("IsTeamsParingVisible");
            });
        }
        /// <summary>
        /// Closes the PairedBlock banner; the learn-more command for the same banner only opens a
        /// takeover screen.
        /// </summary>
        private void TeamsPairedBlockClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationTeamsPairBlock);
                OnPropertyChanged("IsTeamsPairedBlockVisible");
            });
        }
        /// <summary>
        /// Closes the banner shown while Teams is Paired.
        /// </summary>
        private void TeamsDisconnectClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationTeamsDisconnect);
                OnPropertyChanged("IsTeamsDisconnectVisible");
            });
        }
        /// <summary>
        /// Hides the swipe-off banner by writing Disabled to the repository, whatever the device
        /// state is.
        /// </summary>
        private void DeviceSwipeOffClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationTemporaryOff);
                OnPropertyChanged("IsDeviceSwipeOffVisible");
            });
        }
        /// <summary>
        /// Hides the tablet-mode banner in the same way.
        /// </summary>
        private void DeviceTabletModeClose()
        {
            Task.Run(() =>
            {
                DisableStickyBanner(StickyBannerId.CollaborationTabletMode);
                OnPropertyChanged("IsDeviceTabletModeVisible");
            });
        }
        private void TeamsPairedBlockLearnMoreClick()
        {
            // Opens a takeover screen by a fixed id string and does not change the banner status,
            // so the banner stays visible.
            ShowTakeoverScreen("25FECF63-2A02-48A7-B74D-63F82F1B1BD2");
        }
        private void TeamsDisconnectLearnMoreClick()
        {
            // Same as above, with a different fixed id, for the disconnect banner's learn-more
            // action.
            ShowTakeoverScreen("349E7D1B-B219-4DB0-A9AB-E5ABF7BA01A0");
        }
    }
}

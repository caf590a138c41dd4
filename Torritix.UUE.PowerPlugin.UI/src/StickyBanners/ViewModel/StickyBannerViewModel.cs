/*
 * Decides which sticky banners the power page shows and handles closing them. Each banner's state
 * combines a source flag, taken from battery banner settings or the thermal repository, with a
 * closed flag. Battery health and fan failure closes are kept in this instance's fields, with one
 * pair of fields per battery, while the two dynamic charge lock closes go to IPowerConfiguration.
 * A BatteryInfoRefreshSettings message switches the selected battery, refreshes the banner
 * settings and re-raises change notices for every banner. StickyBannerVisibility collapses the
 * whole area when banners are disabled or none is on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.PowerPlugin.UI.StickyBanners.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PowerPlugin.UI.StickyBanners.ViewModel
{
    public class StickyBannerViewModel : ObservableRecipient, IStickyBannerViewModel
    {
        private readonly IThermalManagementRepository _thermalManagementRepository;
        private readonly IBatteryStickBannerSettings _batteryStickyBannerSettings;
        private readonly IPowerConfiguration _powerConfiguration;
        private readonly ILog _log;
        /// <summary>
        /// Index 0 selects the battery 1 closed flags; any other value selects the battery 2 flags.
        /// </summary>
        private int _selectedBatteryIndex;
        /// <summary>
        /// These closed flags live only in memory and start out false for each new instance.
        /// </summary>
        private bool _battery1PoorHealthStickyBannerAlreadyClosed = false;
        private bool _battery2PoorHealthStickyBannerAlreadyClosed = false;
        private bool _battery1UnknownOrErrorStickyBannerAlreadyClosed = false;
        private bool _battery2UnknownOrErrorStickyBannerAlreadyClosed = false;
        private bool _fanFailureStickyBannerAlreadyClosed = false;
        public StickyBannerViewModel(IThermalManagementRepository thermalManagementRepository,
                                    IBatteryStickBannerSettings batteryStickyBannerSettings,
                                    IPowerConfiguration powerConfiguration,
                                    ILog log)
        {
            // A null thermal repository makes construction fail with ArgumentNullException.
            _thermalManagementRepository = thermalManagementRepository ?? throw new ArgumentNullException(nameof(thermalManagementRepository));
            _batteryStickyBannerSettings = batteryStickyBannerSettings;
            _powerConfiguration = powerConfiguration;
            // _log must be assigned before IsActive is set, because OnActivated, which runs from
            // that setter, writes to the log.
            _log = log;
            IsActive = true;
            // Runs with index 0, the int default, because no refresh message has arrived yet.
            _batteryStickyBannerSettings.UpdateBatteryStickyBanners(SelectedBatteryIndex);
            PoorBatteryHealthStickyBannerCloseCommand = new RelayCommand(PoorBatteryHealthStickyBannerClose);
            UnknownBatteryHealthStickyBannerCloseCommand = new RelayCommand(UnknownBatteryHealthStickyBannerClose);
            ThermalManagementFanFailureStickyBannerCloseCommand = new RelayCommand(ThermalManagementFanFailureStickyBannerClose);
            ThreeYearsLockOnDynamicChargeStickyBannerCloseCommand = new RelayCommand(ThreeYearsLockOnDynamicChargeStickyBannerClose);
            AdvanceChargeLockOnDynamicChargeStickyBannerCloseCommand = new RelayCommand(AdvanceChargeLockOnDynamicChargeStickyBannerClose);
        }
        public ICommand PoorBatteryHealthStickyBannerCloseCommand { get; }
        public ICommand UnknownBatteryHealthStickyBannerCloseCommand { get; }
        public ICommand ThermalManagementFanFailureStickyBannerCloseCommand { get; }
        public ICommand ThreeYearsLockOnDynamicChargeStickyBannerCloseCommand { get; }
        public ICommand AdvanceChargeLockOnDynamicChargeStickyBannerCloseCommand { get; }

        /// <summary>
        /// The work runs on the thread pool through Task.Run. The closed flag is set before the
        /// change notices, so the getters that the notices trigger already read it as closed.
        /// StickyBannerVisibility is notified too because it depends on this banner.
        /// </summary>
        public void PoorBatteryHealthStickyBannerClose()
        {
            Task.Run(() =>
            {
                if (SelectedBatteryIndex == 0)
                {
                    _battery1PoorHealthStickyBannerAlreadyClosed = true;
                }
                else
                {
                    _battery2PoorHealthStickyBannerAlreadyClosed = true;
                }
                _batteryStickyBannerSettings.UpdateStickyBannerStatus(StickyBannerId.BatteryHealthPoorReminder, true, true);
                OnPropertyChanged("IsBatteryInfoPoorHealthStickyBannerOn");
                OnPropertyChanged("StickyBannerVisibility");
            });
        }

        /// <summary>
        /// Follows the same order as the poor health close, using the unknown-health flag for the
        /// selected battery and that banner's id.
        /// </summary>
        public void UnknownBatteryHealthStickyBannerClose()
        {
            Task.Run(() =>
            {
                if (SelectedBatteryIndex == 0)
                {
                    _battery1UnknownOrErrorStickyBannerAlreadyClosed = true;
                }
                else
                {
                    _battery2UnknownOrErrorStickyBannerAlreadyClosed = true;
                }
                _batteryStickyBannerSettings.UpdateStickyBannerStatus(StickyBannerId.BatteryHealthUnknownReminder, true, true);
                OnPropertyChanged("IsBatteryInfoUnknownHealthStickyBannerOn");
                OnPropertyChanged("StickyBannerVisibility");
            });
        }

        /// <summary>
        /// This close does not depend on the battery: a single flag covers the fan failure banner.
        /// </summary>
        public void ThermalManagementFanFailureStickyBannerClose()
        {
            Task.Run(() =>
            {
                _fanFailureStickyBannerAlreadyClosed = true;
                _batteryStickyBannerSettings.UpdateStickyBannerStatus(StickyBannerId.ThermalManagementFanFailure, true, true);
                OnPropertyChanged("IsFanFailureStickyBannerOn");
                OnPropertyChanged("StickyBannerVisibility");
            });
        }
        /// <summary>
        /// Bound to the fan failure banner. Like the battery health banners, a close is kept in
        /// memory only, so the banner comes back on the next instance of this view model.
        /// </summary>
        public bool IsFanFailureStickyBannerOn
        {
            // If IsFanFailure throws, the exception message is sent on the default messenger and
            // logged, and the getter returns true regardless of the closed flag. As a result,
            // StickyBannerVisibility also turns visible whenever banners are enabled.
            get
            {
                try
                {
                    return !_fanFailureStickyBannerAlreadyClosed && _thermalManagementRepository.IsFanFailure();
                }
                catch (Exception ex)
                {
                    WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(ex.Message));
                    _log.Error(ex, "StickyBannerViewModel: IsFanFailureStickyBannerOn raised an exception.");
                    return true;
                }
            }
        }

        protected override void OnActivated()
        {
            _log.Info("StickyBannerViewModel: OnActivated");
            // Incoming BatteryInfoRefreshSettings messages are routed to Receive.
            Messenger.Register<StickyBannerViewModel, BatteryInfoRefreshSettings>(this, (r, m) =>
            {
                r.Receive(m);
            });
        }
        /// <summary>
        /// The selected index is updated first, then the banner settings are refreshed for that
        /// index, and only then are the notices raised. This order lets every getter read the new
        /// battery's values. Example: Selectedindex 1 with battery 2's poor health flag closed
        /// keeps that banner off after the switch.
        /// </summary>
        public void Receive(BatteryInfoRefreshSettings refreshSettings)
        {
            _log.Info("PowerPlugin - StickyBannerViewModel - Receive - Enter");
            SelectedBatteryIndex = refreshSettings.Selectedindex;
            _batteryStickyBannerSettings.UpdateBatteryStickyBanners(SelectedBatteryIndex);
            OnPropertyChanged("SelectedBatteryIndex");
            OnPropertyChanged("IsFanFailureStickyBannerOn");
            OnPropertyChanged("IsBatteryInfoPoorHealthStickyBannerOn");
            OnPropertyChanged("IsBatteryInfoUnknownHealthStickyBannerOn");
            OnPropertyChanged("IsThreeYearsLockOnDynamicChargeStickyBannerOn");
            OnPropertyChanged("IsAdvanceChargeLockOnDynamicChargeStickyBannerOn");
            OnPropertyChanged("StickyBannerVisibility");
            _log.Info("PowerPlugin - StickyBannerViewModel - Receive - Exit");
        }

        public bool IsBatteryInfoPoorHealthStickyBannerOn
        {
            get
            {
                // Example: index 1 with _battery2PoorHealthStickyBannerAlreadyClosed true gives
                // false even when the settings flag is on.
                bool isPoorBatteryHealthStickyBannerAlreadyClosed = SelectedBatteryIndex == 0 ? _battery1PoorHealthStickyBannerAlreadyClosed : _battery2PoorHealthStickyBannerAlreadyClosed;
                return !isPoorBatteryHealthStickyBannerAlreadyClosed && _batteryStickyBannerSettings.IsBatteryInfoPoorHealthStickyBannerOn;
            }
        }

        public bool IsBatteryInfoUnknownHealthStickyBannerOn
        {
            get
            {
                bool isUnknownBatteryHealthBannerAlreadyClosed = SelectedBatteryIndex == 0 ? _battery1UnknownOrErrorStickyBannerAlreadyClosed : _battery2UnknownOrErrorStickyBannerAlreadyClosed;
                return !isUnknownBatteryHealthBannerAlreadyClosed && _batteryStickyBannerSettings.IsBatteryInfoUnknownHealthStickyBannerOn;
            }
        }

        public bool IsThreeYearsLockOnDynamicChargeStickyBannerOn
        {
            get
            {
                // The closed flag comes from configuration, so once this banner is closed it stays
                // off for later instances as well.
                return !_powerConfiguration.IsThreeYearsLockStickyBannerAlreadyClosed && _batteryStickyBannerSettings.IsThreeYearsLockOnDynamicChargeStickyBannerOn;
            }
        }

        public bool IsAdvanceChargeLockOnDynamicChargeStickyBannerOn
        {
            get
            {
                return !_powerConfiguration.IsAdvanceChargeLockStickyBannerAlreadyClosed && _batteryStickyBannerSettings.IsAdvanceChargeLockOnDynamicChargeStickyBannerOn;
            }
        }
        public Visibility StickyBannerVisibility
        {
            get
            {
                // The || chain short-circuits, so when the fan failure banner is on, the
                // repository is the only source consulted.
                bool anyStickyBannerAvailable = IsFanFailureStickyBannerOn || IsBatteryInfoPoorHealthStickyBannerOn || IsBatteryInfoUnknownHealthStickyBannerOn || IsAdvanceChargeLockOnDynamicChargeStickyBannerOn ||
                                                    IsThreeYearsLockOnDynamicChargeStickyBannerOn;
                // The ?: operator binds looser than ||, so the whole condition selects Collapsed.
                // Example: banners disabled yields Collapsed even with a banner on.
                return !_batteryStickyBannerSettings.IsStickyBannerEnabled || !anyStickyBannerAvailable ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// This is a plain property that raises no notice itself; Receive raises PropertyChanged
        /// for it by name.
        /// </summary>
        public int SelectedBatteryIndex
        {
            get { return _selectedBatteryIndex; }
            set { _selectedBatteryIndex = value; }
        }

        /// <summary>
        /// Runs synchronously, unlike the health and fan closes. It persists the closed flag and
        /// also clears the settings flag, then notifies this banner and the overall visibility.
        /// </summary>
        private void ThreeYearsLockOnDynamicChargeStickyBannerClose()
        {
            _powerConfiguration.IsThreeYearsLockStickyBannerAlreadyClosed = true;
            _batteryStickyBannerSettings.IsThreeYearsLockOnDynamicChargeStickyBannerOn = false;
            OnPropertyChanged("IsThreeYearsLockOnDynamicChargeStickyBannerOn");
            OnPropertyChanged("StickyBannerVisibility");
        }
        /// <summary>
        /// Follows the same steps as the three-year lock close, applied to the advance charge lock
        /// banner.
        /// </summary>
        private void AdvanceChargeLockOnDynamicChargeStickyBannerClose()
        {
            _powerConfiguration.IsAdvanceChargeLockStickyBannerAlreadyClosed = true;
            _batteryStickyBannerSettings.IsAdvanceChargeLockOnDynamicChargeStickyBannerOn = false;
            OnPropertyChanged("IsAdvanceChargeLockOnDynamicChargeStickyBannerOn");
            OnPropertyChanged("StickyBannerVisibility");
        }


    }
}

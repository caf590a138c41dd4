/*
 * Backs the charging-mode card. It reads the first battery's info and charge mode from
 * IBatterySettings, and exposes the supported modes, the custom start and stop limits, and the
 * enabled and visible states of the card and its Dynamic Charge toggle. The constructor derives
 * the starting states from the current mode. The ChargingMode setter and UpdateDynamicCharge
 * recompute those states and raise change notifications. Power-toggle, peak-shift and refresh
 * messages feed the same paths, and a custom range is saved on a background task once a slider
 * drag ends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.Core.Models;
using Torritix.UUE.PowerPlugin.UI.ChargingMode.Interfaces;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.PowerPlugin.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.ViewModels
{
    public class ChargingModeViewModel : ObservableRecipient, IChargingModeViewModel
    {
        /// <summary>
        /// Dynamic Charge is shown only for these plugin states (working, or held by the charge mode);
        /// a dependency failure and any other state hide it.
        /// </summary>
        private readonly List<DynamicChargeStatus> _displayableStatus = new() {
            DynamicChargeStatus.Normal,
            DynamicChargeStatus.CustomChargeMode,
            DynamicChargeStatus.AdvancedChargeMode
        };

        /// <summary>
        /// First battery reported by the settings, or null when there is none; getters treat null
        /// as unsupported and fall back to defaults.
        /// </summary>
        private IBatteryInfoModel batteryProperty;
        private IBatterySettings _batterySettings;
        private bool _isChargeModeCustomEnabled;
        private bool _isDynamicChargeCanEnabled;
        private BatteryChargeModeModel _chargingMode;
        /// <summary>
        /// Whether the charge-mode selector may be used: false while Dynamic Charge is on or the
        /// mode is LongLifeWarranty.
        /// </summary>
        private bool _isChargeModeEnabled;
        private readonly IPowerConfiguration _powerConfiguration;
        private bool _isCustomPowerSliderVisible;
        private bool _cardEnabled;
        private bool _chargingModeCardEnabled;
        private bool _isDynamicChargeEnable { get; set; }

        public ChargingModeViewModel(IBatterySettings batterySettings, IPowerConfiguration powerConfiguration)
        {
            // Setting IsActive on an ObservableRecipient calls OnActivated, which registers the
            // message handlers.
            IsActive = true;
            _batterySettings = batterySettings;
            _powerConfiguration = powerConfiguration;
            // This must run first, because IsBatteryLongLifeWarranty and ChargingMode read the
            // mode from this battery.
            batteryProperty = _batterySettings.GetAllBatteryInfo().FirstOrDefault();
            // Dynamic Charge starts off in LongLifeWarranty mode even if the settings say it is
            // on; the next line reads this value back.
            _isDynamicChargeEnable = !IsBatteryLongLifeWarranty && _batterySettings.DynamicChargeEnabled;
            _isChargeModeEnabled = !IsDynamicChargeEnabled && !IsBatteryLongLifeWarranty;
            _chargingMode = _batterySettings.ChargingMode;
            _isChargeModeCustomEnabled = _chargingMode == BatteryChargeModeModel.Custom || IsBatteryLongLifeWarranty;
            CardEnabled = _powerConfiguration.ModuleEnabled && !IsBatteryLongLifeWarranty;
            // The Dynamic Charge toggle is unavailable in Custom mode and whenever the card is
            // disabled.
            IsDynamicChargeCanEnabled = CardEnabled && ChargingMode != BatteryChargeModeModel.Custom;
            ChargingModeCardEnabled = (_chargingMode == BatteryChargeModeModel.Custom) || CardEnabled;
            _isCustomPowerSliderVisible = _chargingMode == BatteryChargeModeModel.Custom;
        }

        /// <summary>
        /// With no battery the null-conditional yields null and this returns 0; otherwise it
        /// returns the battery's dead band.
        /// </summary>
        public int CustomChargingDeadband => batteryProperty?.CustomChargeModeSettings.DeadBand == null ? 0 : batteryProperty.CustomChargeModeSettings.DeadBand;

        public int CustomChargingMinimumLimitInt => batteryProperty?.CustomChargeModeSettings.Minimum == null ? 0 : batteryProperty.CustomChargeModeSettings.Minimum;

        public int CustomChargingMaximumLimitInt => batteryProperty?.CustomChargeModeSettings.Maximum == null ? 0 : batteryProperty.CustomChargeModeSettings.Maximum;

        public string CustomChargingMinimumLimit => CustomChargingMinimumLimitInt.ToString() + "%";

        public string CustomChargingMaximumLimit => CustomChargingMaximumLimitInt.ToString() + "%";

        /// <summary>
        /// Each of these mode-support flags is true only when a battery is present and lists that
        /// mode among its available charge modes.
        /// </summary>
        public bool IsAdaptiveChargeModeSupport => batteryProperty?.AvailableChargeModes.Contains(BatteryChargeModeModel.Adaptive) ?? false;

        public bool IsCustomChargeModeSupport => batteryProperty?.AvailableChargeModes.Contains(BatteryChargeModeModel.Custom) ?? false;

        public bool IsPreACChargeModeSupport => batteryProperty?.AvailableChargeModes.Contains(BatteryChargeModeModel.PrimarilyAC) ?? false;

        public bool IsExpressChargeModeSupport => batteryProperty?.AvailableChargeModes.Contains(BatteryChargeModeModel.ExpressCharge) ?? false;

        public bool IsStandardChargeModeSupport => batteryProperty?.AvailableChargeModes.Contains(BatteryChargeModeModel.Standard) ?? false;

        public int CustomChargingCurrentStart
        {
            // A stored start of -1 marks it as unset, and a missing battery counts the same way;
            // in either case the getter returns 95.
            get => batteryProperty?.CustomChargeModeSettings.Start is int start && start != -1 ? start : 95;
            set
            {
                // This updates the cached battery model; the range is sent through
                // IBatterySettings when a drag ends, in OnRangeSliderMouseUp.
                batteryProperty.CustomChargeModeSettings.Start = value;
                OnPropertyChanged(nameof(CustomChargingCurrentStart));
            }
        }

        public int CustomChargingCurrentEnd
        {
            // An unset stop (-1) falls back to the maximum limit, so a Maximum of 100 shows 100.
            get => batteryProperty?.CustomChargeModeSettings.Stop is int stop && stop != -1 ? stop : CustomChargingMaximumLimitInt;
            set
            {
                batteryProperty.CustomChargeModeSettings.Stop = value;
                OnPropertyChanged(nameof(CustomChargingCurrentEnd));
            }
        }

        public bool IsCustomPowerSliderVisible
        {
            get => _isCustomPowerSliderVisible;
            set
            {
                SetProperty(ref _isCustomPowerSliderVisible, value);
            }
        }

        /// <summary>
        /// Null settings count as DependencyFailure, which is not in the displayable list, so the
        /// section hides; it also hides with no battery.
        /// </summary>
        public bool DynamicChargeVisibility
            => _displayableStatus.Contains(_batterySettings?.DynamicChargePluginStatus ?? DynamicChargeStatus.DependencyFailure) && batteryProperty != null ? true : false;

        public bool IsDynamicChargeEnabled
        {
            get => _isDynamicChargeEnable;
            set
            {
                if (_isDynamicChargeEnable != value)
                {
                    UpdateDynamicCharge(value);
                    // UpdateDynamicCharge has just recomputed _isChargeModeEnabled, so turning
                    // Dynamic Charge on disables the charging-mode card and turning it off
                    // re-enables it unless the mode is LongLifeWarranty.
                    ChargingModeCardEnabled = _isChargeModeEnabled;
                    if (value)
                    {
                        WeakReferenceMessenger.Default.Send(new DynamicChargeUpdated(value));
                    }
                }
            }
        }

        public bool DynamicChargeExpanded
        {
            get => _powerConfiguration.DynamicChargeExpanded;
            set
            {
                _powerConfiguration.DynamicChargeExpanded = value;
                OnPropertyChanged(nameof(DynamicChargeExpanded));
            }
        }

        public bool IsBatteryLongLifeWarranty => ChargingMode == BatteryChargeModeModel.LongLifeWarranty;

        public bool IsDynamicChargeCanBeDisabled => ChargingMode == BatteryChargeModeModel.LongLifeWarranty ||
            ChargingMode == BatteryChargeModeModel.Advanced;

        public string DynamicChargeDisabledToolTip
        {
            get => ChargingMode switch
            {
                BatteryChargeModeModel.LongLifeWarranty => Languages.Resources.DYNAMIC_CHARGE_THREEYEARWARRANTYLOCKEDTEXT,
                BatteryChargeModeModel.Advanced => Languages.Resources.Power_DynamicCharge_Info_AdvancedChargeMode,
                _ => string.Empty
            };
        }

        public bool IsChargingModeSupported => batteryProperty != null;

        public bool IsChargeModeCustomEnabled
        {
            // The getter recomputes the field from ChargingMode on each read, so a value set
            // through the setter lasts only until the next read.
            get => _isChargeModeCustomEnabled = ChargingMode == BatteryChargeModeModel.Custom || IsBatteryLongLifeWarranty;
            set
            {
                SetProperty(ref _isChargeModeCustomEnabled, value);
            }
        }

        /// <summary>
        /// The card is shown only when the mode is known and at most one battery is reported; two
        /// batteries, or none, collapse it.
        /// </summary>
        public Visibility ChargeModeVisibility
            => ChargingMode != BatteryChargeModeModel.ChargeModeUnknown && _batterySettings.GetAllBatteryInfo().Count() <= 1 ? Visibility.Visible : Visibility.Collapsed;

        public BatteryChargeModeModel ChargingMode
        {
            get => IsChargingModeSupported ? batteryProperty.CurrentChargeMode : BatteryChargeModeModel.ChargeModeUnknown;
            set
            {
                // Nothing happens without a battery or when the mode is unchanged, which also
                // stops RefreshSettings from reapplying the same mode.
                if (batteryProperty != null && batteryProperty.CurrentChargeMode != value)
                {
                    batteryProperty.CurrentChargeMode = value;
                    _chargingMode = value;
                    OnPropertyChanged(nameof(ChargingMode));
                    // The new mode is saved through the settings, and then the first battery is
                    // reloaded for the getters.
                    _batterySettings.ChargingMode = _chargingMode;
                    batteryProperty = _batterySettings.GetAllBatteryInfo()?.FirstOrDefault();
                    // In this chained assignment, the IsChargeModeCustomEnabled setter runs first
                    // and its value is then stored straight into the slider field.
                    _isCustomPowerSliderVisible = IsChargeModeCustomEnabled = (ChargingMode == BatteryChargeModeModel.Custom);
                    IsDynamicChargeCanEnabled = CardEnabled && ChargingMode != BatteryChargeModeModel.Custom;
                    OnPropertyChanged(nameof(ChargingMode));
                    OnPropertyChanged(nameof(IsChargeModeCustomEnabled));
                    OnPropertyChanged(nameof(IsCustomPowerSliderVisible));
                    OnPropertyChanged(nameof(IsDynamicChargeCanEnabled));
                    OnPropertyChanged(nameof(CustomChargingCurrentEnd));
                    OnPropertyChanged(nameof(CustomChargingCurrentStart));

                    // The settings are reinitialized before Dynamic Charge is read back; that
                    // setter acts only on a changed value.
                    _batterySettings.InitValues();

                    IsDynamicChargeEnabled = _batterySettings.DynamicChargeEnabled;
                }
            }
        }

        public bool CardEnabled
        {
            get => _cardEnabled;
            set
            {
                SetProperty(ref _cardEnabled, value);
            }
        }

        public bool IsDynamicChargeCanEnabled
        {
            get => _isDynamicChargeCanEnabled;
            set
            {
                SetProperty(ref _isDynamicChargeCanEnabled, value);
            }
        }

        public bool ChargingModeCardEnabled
        {
            get => _chargingModeCardEnabled;
            set
            {
                SetProperty(ref _chargingModeCardEnabled, value);
            }
        }
        private void UpdateDynamicCharge(bool value, bool isPeakShiftToggleUpdate = false)
        {
            // This chained assignment writes the new state to the settings and to the local field
            // together, and the charge-mode availability is then recomputed from it.
            _isDynamicChargeEnable = _batterySettings.DynamicChargeEnabled = value;
            _isChargeModeEnabled = !IsDynamicChargeEnabled && !IsBatteryLongLifeWarranty;
            OnPropertyChanged(nameof(IsDynamicChargeEnabled));

            if (isPeakShiftToggleUpdate) //Update only when it is through toggle option instead of peakshift view default initialization.
            {
                ChargingModeCardEnabled = _isChargeModeEnabled;
            }
        }

        public void OnRangeSliderMouseUp(object sender, DragCompletedEventArgs e)
        {
            // Start and End are read here because WPF controls can only be accessed from their
            // owning thread; the casts truncate, so 79.6 becomes 79.
            var slider = sender as Slider;
            var Start = (int)slider.SelectionStart;
            var End = (int)slider.SelectionEnd;
            Task.Run(() =>
            {
                // Only start and stop come from the slider; maximum, minimum and dead band are
                // passed back unchanged from the cached battery.
                _batterySettings.SetBatteryCustomChargeMode(
                Start, End, batteryProperty.CustomChargeModeSettings.Maximum,
                batteryProperty.CustomChargeModeSettings.Minimum, batteryProperty.CustomChargeModeSettings.DeadBand);
                // The battery is reloaded after saving so the getters read the stored range, and
                // then the view is notified from this background task.
                batteryProperty = _batterySettings.GetAllBatteryInfo().FirstOrDefault();
                OnPropertyChanged(nameof(CustomChargingCurrentStart));
                OnPropertyChanged(nameof(CustomChargingCurrentEnd));
            });
        }

        protected override void OnActivated()
        {
            Messenger.Register<ChargingModeViewModel, PeakShiftUpdated>(this, (r, m) =>
            {
                r.OnPeakShiftUpdated();
            });
            Messenger.Register<ChargingModeViewModel, PowerToggleUpdated>(this, (r, m) =>
            {
                r.OnPowerToggleUpdated(m);
            });
            Messenger.Register<ChargingModeViewModel, ChargingModeRefreshSettings>(this, (r, m) =>
            {
                r.RefreshSettings(m);
            });
        }

        private void OnPowerToggleUpdated(PowerToggleUpdated message)
        {
            // The card needs the power toggle on and a mode other than LongLifeWarranty; the
            // Dynamic Charge toggle also needs a non-Custom mode.
            CardEnabled = (message.IsPowerToggleUpdated && !IsBatteryLongLifeWarranty);
            IsDynamicChargeCanEnabled = CardEnabled && ChargingMode != BatteryChargeModeModel.Custom;
            // Custom mode keeps the charging-mode card enabled; otherwise the card needs power on
            // and Dynamic Charge saved as off in the power configuration.
            ChargingModeCardEnabled = ChargingMode == BatteryChargeModeModel.Custom || (message.IsPowerToggleUpdated && !_powerConfiguration.DynamicChargeEnabled);
            if (message.IsPowerToggleUpdated)
            {
                UpdateDynamicCharge(_powerConfiguration.DynamicChargeEnabled);
            }
            else
            {
                // The current Dynamic Charge state is saved before it is forced off, so turning
                // power back on can restore it.
                _powerConfiguration.DynamicChargeEnabled = IsDynamicChargeEnabled;
                UpdateDynamicCharge(false);
            }
        }

        private void OnPeakShiftUpdated()
        {
            // Peak Shift acts only while Dynamic Charge is on, turning it off and re-enabling the
            // charge-mode card.
            if (!IsDynamicChargeEnabled)
            {
                return;
            }
            UpdateDynamicCharge(false, true); //Update setting with true for isPeakShiftToggleUpdate.
        }

        public void RefreshSettings(ChargingModeRefreshSettings refreshSetting)
        {
            var name = refreshSetting.SettingName;
            // Names are matched exactly and any other name is ignored; both branches go through
            // setters that skip unchanged values.
            if (name == "ISystemPowerConfiguration.ChargingMode")
            {
                ChargingMode = _batterySettings.ChargingMode;
            }
            else if (name == "IDynamicCharge.State")
            {
                IsDynamicChargeEnabled = _batterySettings.DynamicChargeEnabled;
            }
        }
    }
}

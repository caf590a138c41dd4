/*
 * Presents the selected battery's details as fields ready for binding. RefreshData reads every
 * battery from IBatterySettings, takes the one at BatterySelectionIndex and assigns it to
 * InfoData, whose setter raises change notifications for each computed field. The field getters
 * build new BatteryInfoField objects from InfoData on every read, translating enums through the
 * lookup dictionaries and the placeholder rules in ParticularValueStringWithChargeStatus.
 * Refreshes happen at construction, when the selection changes and, while the view is visible, on
 * each aggregate battery report. The collapsed state of the details section is held in
 * IPowerConfiguration, and collapsing it pushes a click event to the monitor repository.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.PresenceDetection.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Interfaces;
using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Languages;
using Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.UICommon.Helpers;

namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.ViewModel
{
    public class BatteryInfoViewModel : ObservableObject, IBatteryInfoViewModel
    {
        /// <summary>
        /// Charge level treated as full. Together with IsPluggedIn it switches RemainTime to
        /// time-to-full and makes the rate and time cards show "--".
        /// </summary>
        public const int FullChargeValue = 100;
        public const int LowBatteryValue = 20;

        private readonly IBatterySettings _batterySettings;
        private readonly IPowerConfiguration _powerConfiguration;
        private readonly IMonitorRepository _monitorRepository;
        private readonly ILog _log;

        /// <summary>
        /// Model of the battery currently shown; it stays null until a refresh finds a battery at
        /// the selected index.
        /// </summary>
        private IBatteryInfoModel _infoData;
        private ICommand _buttonClickCommand;
        /// <summary>
        /// RefreshData sets this to Visible when more than one battery is reported. It also feeds
        /// the multiple-battery "--" rule in ParticularValueStringWithChargeStatus.
        /// </summary>
        private Visibility _multipleBatteryVisibility = Visibility.Collapsed;
        private int _batterySelectionIndex;

        public BatteryInfoViewModel(
            IBatterySettings batterySettings,
            IPowerConfiguration powerConfiguration,
            IMonitorRepository monitorRepository,
            ILog log)
        {
            _batterySettings = batterySettings;
            _powerConfiguration = powerConfiguration;
            _monitorRepository = monitorRepository;
            _log = log;

            // Loads data immediately so bindings have values when the view first attaches;
            // RefreshData catches its own exceptions, so this call does not make construction
            // throw.
            RefreshData();
        }

        /// <summary>
        /// Visible only while a battery model is loaded.
        /// </summary>
        public Visibility BatteryVisibility => InfoData != null ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Stored in IPowerConfiguration rather than in a field, so the collapsed state lives in
        /// that configuration object; the setter raises a notification even when the value does not
        /// change.
        /// </summary>
        public bool PowerBatteryDetailsCollapsed
        {
            get => _powerConfiguration.IsBatteryDetailsCollapsed;
            set
            {
                _powerConfiguration.IsBatteryDetailsCollapsed = value;
                OnPropertyChanged(nameof(PowerBatteryDetailsCollapsed));
            }
        }

        /// <summary>
        /// Created lazily on first read and reused afterwards.
        /// </summary>
        public ICommand ButtonClickCommand => _buttonClickCommand ??= new RelayCommand(ExecuteButtonClick);

        /// <summary>
        /// Index into the array returned by GetAllBatteryInfo.
        /// </summary>
        public int BatterySelectionIndex
        {
            get => _batterySelectionIndex;
            // Setting it reloads all batteries rather than raising a change for this property; an
            // index past the end of the array leaves InfoData as it was.
            set
            {
                _batterySelectionIndex = value;
                RefreshData();
            }
        }

        public Visibility MultipleBatteryVisibility
        {
            get => _multipleBatteryVisibility;
            set => SetProperty(ref _multipleBatteryVisibility, value);
        }

        public IBatteryInfoModel InfoData
        {
            get => _infoData;
            set
            {
                SetProperty(ref _infoData, value);

                // The null-conditional comparison is false when InfoData is null. A zero rate
                // forces the estimate to zero on the model itself, so RemainTime goes through the
                // zero-value placeholder rules instead of formatting a time.
                if (_infoData?.ChargeRate == 0)
                {
                    _infoData.EstimatedRemainTime = 0;
                }

                // Every field property is computed on read, so each one must be announced here for
                // bindings to pick up the new battery.
                OnPropertyChanged(nameof(Manufacturer));
                OnPropertyChanged(nameof(SerialNumber));
                OnPropertyChanged(nameof(PiecePartId));
                OnPropertyChanged(nameof(IsTorritix));
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(Location));
                OnPropertyChanged(nameof(AcConnection));
                OnPropertyChanged(nameof(Health));
                OnPropertyChanged(nameof(ChargingRate));
                OnPropertyChanged(nameof(RemainTime));
                OnPropertyChanged(nameof(ChargeState));
            }
        }

        public BatteryInfoField AcConnection
        {
            get
            {
                if (InfoData == null) return null;

                string value = string.Format(InfoData.IsPluggedIn ? Resources.Power_Info_AC_Connected : Resources.Power_Info_AC_Disconnected);
                // The toggle icon is hidden when the adapter is connected and visible when it is
                // not, decided by comparing against the connected text.
                string toggleIcon = value == Resources.Power_Info_AC_Connected ? "Hidden" : "Visible";

                return new BatteryInfoField(Resources.Power_Info_AC_Connection, value, "AcConnection")
                {
                    ValueColorBrush = "GeneralIconColorBrush",
                    AcConnectionToggleIcon = toggleIcon
                };
            }
        }

        public BatteryInfoField Health
        {
            get
            {
                if (InfoData == null) return null;

                // Both the value and the tooltip come from one entry; a health value missing from
                // the map makes the indexer throw KeyNotFoundException out of this getter.
                var nameMaps = _healthStateToNameMaps[InfoData.Health];
                return new BatteryInfoField(Resources.Power_Info_Battery_Health, nameMaps["value"], "Health")
                {
                    Tooltip = nameMaps["tooltip"]
                };
            }
        }

        public BatteryInfoField Manufacturer => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Manufacturer, InfoData.Manufacturer, "Manufacturer")
            : null;

        public BatteryInfoField SerialNumber => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Serial_Number, InfoData.SerialNumber, "SerialNumber")
            : null;

        public BatteryInfoField PiecePartId => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Piece_Part_ID, InfoData.PiecePartId, "PiecePartId")
            : null;

        public BatteryInfoField IsTorritix => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Torritix_Battery,
                InfoData.IsTorritix ? Resources.Power_Info_Yes : Resources.Power_Info_No, "IsTorritix")
            : null;

        /// <summary>
        /// Type and Location translate through their maps on each read; as with Health, a value
        /// missing from the map throws.
        /// </summary>
        public BatteryInfoField Type => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Battery_Type, _batteryTypeMaps[InfoData.Type], "Type")
            : null;

        public BatteryInfoField Location => InfoData != null
            ? new BatteryInfoField(Resources.Power_Info_Connection, _batteryLocationMaps[InfoData.Location], "Location")
            : null;

        public BatteryInfoField ChargingRate
        {
            get
            {
                if (InfoData == null) return null;

                // The placeholder helper decides first, and the rate is formatted only when it
                // returns null. Math.Abs drops any sign, so the direction comes from the label
                // instead. For example, a rate of -12 while Discharging, with Good health and not
                // full on AC, fills the per-hour format with "12".
                string particularValue = ParticularValueStringWithChargeStatus(InfoData.ChargingStatus, InfoData.Health, InfoData.ChargeRate)
                    ?? string.Format(Resources.Power_Info_Charging_Rate_Hour, Math.Abs(InfoData.ChargeRate).ToString());

                // Idle and Charging get the charge-rate label and icon; every other status,
                // including Discharging, gets the discharge-rate ones.
                return InfoData.ChargingStatus == BatteryChargeStatusModel.Idle || InfoData.ChargingStatus == BatteryChargeStatusModel.Charging
                    ? new BatteryInfoField(Resources.Power_Info_Charge_Rate, particularValue, "ChargingRate")
                    {
                        CardIcon = "ChargingRateIcon",
                        ValueColorBrush = "GeneralIconColorBrush"
                    }
                    : new BatteryInfoField(Resources.Power_Info_Discharge_Rate, particularValue, "ChargingRate")
                    {
                        CardIcon = "DischargingRateIcon",
                        ValueColorBrush = "GeneralIconColorBrush"
                    };
            }
        }

        public BatteryInfoField RemainTime
        {
            get
            {
                if (InfoData == null) return null;

                // Only Discharging shows time to empty; any other status shows time to full.
                bool showTimeToEmpty = InfoData.ChargingStatus == BatteryChargeStatusModel.Discharging;
                // A full battery on AC shows time to full even if the status still reads
                // Discharging.
                if (InfoData.ChargeLevel == FullChargeValue && InfoData.IsPluggedIn)
                {
                    showTimeToEmpty = false;
                }

                string label = showTimeToEmpty ? Resources.Power_Info_Time_To_Empty : Resources.Power_Info_Time_To_Full_Charge;
                // EstimatedRemainTime is taken as seconds, as the FromSeconds call below treats
                // it.
                string particularValue = ParticularValueStringWithChargeStatus(InfoData.ChargingStatus, InfoData.Health, InfoData.EstimatedRemainTime);

                if (particularValue == null)
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds(InfoData.EstimatedRemainTime);
                    var stringBuilder = new StringBuilder();
                    // Worked example: 9000 seconds is 2 h 30 min, which gives the plural hours
                    // text for 2, a space, then the minutes text for 30. 5400 seconds is 1 h 30
                    // min and uses the singular hour text instead. Under an hour, only minutes are
                    // shown.
                    if (timeSpan.Hours > 1)
                    {
                        stringBuilder.Append(string.Format(Resources.Power_Info_Hours, timeSpan.Hours.ToString()));
                        stringBuilder.Append(" ");
                    }
                    else if (timeSpan.Hours == 1)
                    {
                        stringBuilder.Append(Resources.Power_Info_Hour_Singular);
                    }
                    stringBuilder.Append(string.Format(Resources.Power_Info_Minutes, timeSpan.Minutes.ToString()));
                    particularValue = stringBuilder.ToString();
                }

                return new BatteryInfoField(label, particularValue, "RemainTime")
                {
                    CardIcon = "RemainTimeIcon",
                    ValueColorBrush = "GeneralIconColorBrush"
                };
            }
        }

        public BatteryInfoChargeState ChargeState
        {
            get
            {
                BatteryInfoChargeState chargeState = null;
                if (InfoData != null)
                {
                    // IsCharging is true only for Charging, not for Idle (plugged in, not
                    // charging).
                    bool isCharging = InfoData.ChargingStatus == BatteryChargeStatusModel.Charging;
                    BatteryHealthStateModel health = InfoData.Health;
                    // Error and StateUnknown count as not operational, matching the health map's
                    // not-operational text and the "--" rule for rate and time.
                    bool isOperational = health != BatteryHealthStateModel.Error &&
                                         health != BatteryHealthStateModel.StateUnknown;

                    chargeState = new BatteryInfoChargeState
                    {
                        ChargeLevel = InfoData.ChargeLevel,
                        IsPluggedIn = InfoData.IsPluggedIn,
                        IsCharging = isCharging,
                        IsOperational = isOperational
                    };
                }
                // Null when no battery is loaded.
                return chargeState;
            }
        }

        public ColorThemeType? CurrentTheme => ApplicationHelper.GetCurrentTheme();

        /// <summary>
        /// Maps each health state to its display text under the key "value" and its tooltip under
        /// "tooltip"; StateUnknown and Error share the not-operational strings. Resource strings
        /// are read once per instance, when the fields are initialised.
        /// </summary>
        private readonly Dictionary<BatteryHealthStateModel, Dictionary<string, string>> _healthStateToNameMaps = new Dictionary<BatteryHealthStateModel, Dictionary<string, string>>
        {
            {
                BatteryHealthStateModel.StateUnknown,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_NotOperational },
                    { "tooltip", Resources.Power_Info_Status_NotOperational_Tooltip }
                }
            },
            {
                BatteryHealthStateModel.Error,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_NotOperational },
                    { "tooltip", Resources.Power_Info_Status_NotOperational_Tooltip }
                }
            },
            {
                BatteryHealthStateModel.Poor,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_Poor },
                    { "tooltip", Resources.Power_Info_Status_Poor_Tooltip }
                }
            },
            {
                BatteryHealthStateModel.Fair,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_Fair },
                    { "tooltip", Resources.Power_Info_Status_Fair_Tooltip }
                }
            },
            {
                BatteryHealthStateModel.Good,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_Good },
                    { "tooltip", Resources.Power_Info_Status_Good_Tooltip }
                }
            },
            {
                BatteryHealthStateModel.Excellent,
                new Dictionary<string, string>
                {
                    { "value", Resources.Power_Info_Status_Excellent },
                    { "tooltip", Resources.Power_Info_Status_Excellent_Tooltip }
                }
            }
        };

        /// <summary>
        /// Display names for the battery connection location, read by the Location property.
        /// </summary>
        private readonly Dictionary<BatteryLocationModel, string> _batteryLocationMaps = new Dictionary<BatteryLocationModel, string>
        {
            { BatteryLocationModel.Primary, Resources.Power_Info_Location_Primary },
            { BatteryLocationModel.BatterySlice, Resources.Power_Info_Location_BatterySlice },
            { BatteryLocationModel.ModuleBay, Resources.Power_Info_Location_ModularBay },
            { BatteryLocationModel.Unknown, Resources.Power_Info_Location_Unknown }
        };

        /// <summary>
        /// Display names for the battery type, read by the Type property.
        /// </summary>
        private readonly Dictionary<BatteryTypeModel, string> _batteryTypeMaps = new Dictionary<BatteryTypeModel, string>
        {
            { BatteryTypeModel.UnknownTypeBattery, Resources.Power_Info_BatteryType_Unknown },
            { BatteryTypeModel.StandardTypeBattery, Resources.Power_Info_BatteryType_Standard },
            { BatteryTypeModel.EnhancedTypeBattery, Resources.Power_Info_BatteryType_Enhanced },
            { BatteryTypeModel.Warranty3yrTypeBattery, Resources.Power_Info_BatteryType_Extended }
        };

        private void ExecuteButtonClick()
        {
            // Toggles the stored collapsed flag; a usage event is recorded only when the toggle
            // leaves it true.
            PowerBatteryDetailsCollapsed = !PowerBatteryDetailsCollapsed;
            if (PowerBatteryDetailsCollapsed)
            {
                SendUiEvent("power.batteryDetails");
            }

        }

        private void SendUiEvent(string clickOn)
        {
            try
            {
                // Using one timestamp for both the first and last time, with Count 1, records a
                // single click.
                DateTime utcNow = DateTime.UtcNow;
                // flag is null when no monitor repository was supplied, and the log line then
                // shows it as empty.
                bool? flag = _monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = UiEventAction.Click,
                    Count = 1,
                    FirstTime = utcNow,
                    LastTime = utcNow
                });
                _log.Info($"SendUiEvent [{UiEventAction.Click} {clickOn}]: {flag}");
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown; the toggle has already taken effect by
                // this point.
                _log.Error(ex, $"SendUiEvent [{UiEventAction.Click} {clickOn}]: failed");
            }
        }


        [ExcludeFromCodeCoverage]
        public void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // NewValue carries the new boolean state. The handler subscribes to aggregate battery
            // reports while the panel is shown and unsubscribes when it is hidden, so
            // report-driven refreshes run only for a visible panel.
            if ((bool)args.NewValue)
            {
                Windows.Devices.Power.Battery.AggregateBattery.ReportUpdated += Battery_ReportUpdated;
            }
            else
            {
                Windows.Devices.Power.Battery.AggregateBattery.ReportUpdated -= Battery_ReportUpdated;
            }
        }

        private void RefreshData()
        {
            try
            {
                // Each refresh re-reads all batteries; a null or empty result is logged and leaves
                // InfoData and the selection untouched.
                var batteryInfoModelArray = _batterySettings.GetAllBatteryInfo();
                if (batteryInfoModelArray == null || batteryInfoModelArray.Length == 0)
                {
                    _log.Warning("There is no battery details found in this machine.");
                    return;
                }

                if (batteryInfoModelArray.Length > 1)
                {
                    MultipleBatteryVisibility = Visibility.Visible;
                }

                // An index past the end is ignored without any message being sent.
                if (_batterySelectionIndex < batteryInfoModelArray.Length)
                {
                    InfoData = batteryInfoModelArray[_batterySelectionIndex];
                    // Announces the selection index to other recipients after InfoData has been
                    // updated.
                    WeakReferenceMessenger.Default.Send(new BatteryInfoRefreshSettings(_batterySelectionIndex));
                }
            }
            catch (Exception ex)
            {
                // Errors from reading the batteries or from the InfoData setter's notifications
                // are reported through the messenger and logged, not rethrown. This covers the
                // calls made from the constructor and from the battery event handler.
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(
                         "Refreshing Battery information failed" + ex.Message));
                _log.Error(ex, "BatteryInfoViewModel: RefreshData raised an exception.");
            }
        }

        private void Battery_ReportUpdated(Windows.Devices.Power.Battery sender, object args)
        {
            // Each battery report triggers a full reload of all batteries.
            RefreshData();
        }

        /// <summary>
        /// Returns a fixed placeholder text for the rate or time card, or null when the caller
        /// should format value itself. It reads InfoData directly, so callers must check that it is
        /// non-null first.
        /// </summary>
        private string ParticularValueStringWithChargeStatus(BatteryChargeStatusModel status, BatteryHealthStateModel health, decimal value)
        {
            // Health is checked first, so an unusable battery shows "--" whatever its status or
            // value.
            if (health == BatteryHealthStateModel.StateUnknown || health == BatteryHealthStateModel.Error)
            {
                return "--";
            }
            if (InfoData.ChargeLevel == FullChargeValue && InfoData.IsPluggedIn)
            {
                return "--";
            }
            // Any nonzero value is real data and is formatted by the caller.
            if (value != 0)
            {
                return null;
            }
            // When everything is zero while discharging and several batteries are present, "--" is
            // shown instead of the calculating text.
            if (InfoData.ChargeRate == 0 && InfoData.EstimatedRemainTime == 0 && status == BatteryChargeStatusModel.Discharging && MultipleBatteryVisibility == Visibility.Visible)
            {
                return "--";
            }
            // A zero value while charging or discharging otherwise shows the calculating text. For
            // example, a Good battery at 50% that is Charging with a rate of 0 ends here.
            if (status == BatteryChargeStatusModel.Charging || status == BatteryChargeStatusModel.Discharging)
            {
                return Resources.Power_Info_Value_Calculating;
            }

            // Idle with a zero value shows "--"; any other status returns null, and the caller
            // formats the zero.
            return status == BatteryChargeStatusModel.Idle || status == BatteryChargeStatusModel.Idle
                ? "--"
                : null;
        }

    }
}

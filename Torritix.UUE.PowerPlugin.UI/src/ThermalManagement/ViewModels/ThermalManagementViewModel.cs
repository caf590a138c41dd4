/*
 * Exposes thermal mode state to the UI and keeps it in step with two stores. The thermal mode and
 * the sync flag are read from and written to the thermal management settings, while the expanded
 * state and a saved copy of the sync flag live in the power configuration. Messenger handlers
 * registered on activation update these values: a payload can set the mode when sync is on, a
 * power toggle message saves or restores the sync flag, and refresh messages reload a value from
 * settings without writing it back.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.UI.ThermalManagement.Interfaces;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.UI.Events;

namespace Torritix.UUE.PowerPlugin.UI.ThermalManagement.ViewModels;

public class ThermalManagementViewModel : ObservableRecipient, IThermalManagementViewModel
{
    private readonly IThermalManagementSettings _thermalManagementSettings;
    private readonly IPowerConfiguration _powerConfiguration;
    private Visibility _thermalModesVisibility;
    private string _thermalModeValue = string.Empty;
    private bool _isThermalModePowerSliderSyncEnabled;

    public ThermalManagementViewModel(IThermalManagementSettings thermalManagementSettings, IPowerConfiguration powerConfiguration)
    {
        _thermalManagementSettings = thermalManagementSettings ?? throw new ArgumentNullException(nameof(thermalManagementSettings));
        _powerConfiguration = powerConfiguration ?? throw new ArgumentNullException(nameof(powerConfiguration));
        // Fields are set directly here, so no change notifications fire during construction; the
        // visibility comes from IsUSTTSupported.
        _thermalModesVisibility = _thermalManagementSettings.IsUSTTSupported() ? Visibility.Visible : Visibility.Collapsed;
        _isThermalModePowerSliderSyncEnabled = _thermalManagementSettings.SyncThermalModeAndPowerSlider;
        _thermalModeValue = _thermalManagementSettings.ThermalMode;
        // Setting IsActive to true makes ObservableRecipient call OnActivated, which registers the
        // messenger handlers below.
        IsActive = true;
    }

    // @PublicApi
    public Visibility ThermalModesVisibility
    {
        get => _thermalModesVisibility;
        set => SetProperty(ref _thermalModesVisibility, value);
    }

    // @PublicApi
    public string ThermalModeValue
    {
        get
        {
            // When the modes are collapsed, for example because IsUSTTSupported returned false,
            // bindings see an empty string whatever mode is stored.
            if (ThermalModesVisibility == Visibility.Visible)
            {
                return _thermalModeValue;
            }
            return string.Empty;
        }
        set
        {
            // The value is written to settings first and then read back, so the field holds what
            // the settings return rather than the raw input.
            _thermalManagementSettings.ThermalMode = value;
            SetProperty(ref _thermalModeValue, _thermalManagementSettings.ThermalMode);
        }
    }

    // @PublicApi
    public bool IsThermalModePowerSliderSyncEnabled
    {
        get => _isThermalModePowerSliderSyncEnabled;
        set
        {
            // The settings write below runs on every set, even when SetProperty finds the value
            // unchanged and raises no notification.
            SetProperty(ref _isThermalModePowerSliderSyncEnabled, value);
            _thermalManagementSettings.SyncThermalModeAndPowerSlider = value;
        }
    }

    // @PublicApi
    public bool ThermalManagementExpanded
    {
        // No backing field: the value lives in the power configuration, and the setter raises
        // PropertyChanged on every set, even for an equal value.
        get { return _powerConfiguration.ThermalManagementExpanded; }
        set
        {
            _powerConfiguration.ThermalManagementExpanded = value;
            OnPropertyChanged(nameof(ThermalManagementExpanded));
        }
    }

    /// <summary>
    /// Gets a value indicating whether Quiet mode is supported.
    /// </summary>
    public bool IsQuietModeSupported => _thermalManagementSettings.SupportedThermalMode?.Contains("Quiet") ?? false;

    /// <summary>
    /// Gets a value indicating whether Cool mode is supported.
    /// </summary>
    public bool IsCoolModeSupported => _thermalManagementSettings.SupportedThermalMode?.Contains("Cool") ?? false;

    /// <summary>
    /// Gets a value indicating whether Optimized mode is supported.
    /// </summary>
    public bool IsOptimizedModeSupported => _thermalManagementSettings.SupportedThermalMode?.Contains("Optimized") ?? false;

    /// <summary>
    /// Gets a value indicating whether Ultra mode is supported.
    /// </summary>
    public bool IsUltraModeSupported => _thermalManagementSettings.SupportedThermalMode?.Contains("Ultra") ?? false;

    protected override void OnActivated()
    {
        Messenger.Register<ThermalManagementViewModel, ThermalManagementPayload>(this, (r, m) => r.Receive(m));
        Messenger.Register<ThermalManagementViewModel, PowerToggleUpdated>(this, (r, m) => r.ReceivePluginToggleButtonStatus(m));
        Messenger.Register<ThermalManagementViewModel, ThermalManagementRefreshsettings>(this, (r, m) => r.RefreshSettings(m));
    }

    // @PublicApi
    public void Receive(ThermalManagementPayload thermalManagement)
    {
        // Mode updates from the payload are ignored while sync is off; when it is on, the mode's
        // string form goes through the setter and so into settings.
        if (IsThermalModePowerSliderSyncEnabled)
        {
            ThermalModeValue = thermalManagement.ThermalMode.ToString();
        }
    }

    public void ReceivePluginToggleButtonStatus(PowerToggleUpdated toggleButtonStatus)
    {
         // When the toggle is updated, the sync flag saved in the power configuration is restored.
         if (toggleButtonStatus.IsPowerToggleUpdated)
         {
             IsThermalModePowerSliderSyncEnabled = _powerConfiguration.IsThermalModePowerSliderSyncEnabled;
         }
         else
         {
             // The current flag is saved before sync is turned off; in the other order the saved
             // copy would always be false. Example: sync on, then a message with false stores true
             // and disables sync, and a later message with true turns sync back on.
             _powerConfiguration.IsThermalModePowerSliderSyncEnabled = IsThermalModePowerSliderSyncEnabled;
             IsThermalModePowerSliderSyncEnabled = false;
         }
    }

    public void RefreshSettings(ThermalManagementRefreshsettings refreshSettingse)
    {
        switch (refreshSettingse.SettingName)
        {
            // Reloading into the field skips the setter, so the value is not written back to
            // settings; the notification fires even if the value is unchanged.
            case "ISystemPowerConfiguration.ThermalMode":
                _thermalModeValue = _thermalManagementSettings.ThermalMode;
                OnPropertyChanged(nameof(ThermalModeValue));
                return;
            // Any setting name other than these two is ignored.
            case "ISystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider":
                _isThermalModePowerSliderSyncEnabled = _thermalManagementSettings.SyncThermalModeAndPowerSlider;
                OnPropertyChanged(nameof(IsThermalModePowerSliderSyncEnabled));
                return;
        }
    }
}

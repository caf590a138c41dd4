/*
 * View model for the intelligent battery extender section. It takes the initial enabled and locked
 * state from IBatterySettings, writes enabled changes back there, and keeps the section's
 * expansion state in IPowerConfiguration. Setting IsActive in the constructor runs OnActivated,
 * which subscribes to power toggle and battery extender refresh messages. When the power toggle
 * turns off, the current choice is stashed in configuration and the extender is switched off; when
 * it turns on, the stashed choice is applied again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.Core.Models;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.UUE.PowerPlugin.UI.Constants;
using Torritix.UUE.PowerPlugin.UI.Events;
using Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Powermodel = Torritix.UUE.CoreCommon.Power.Models;

namespace Torritix.UUE.PowerPlugin.UI.IntelligentBatteryExtender.ViewModels
{
    public class IntelligentBatteryExtenderViewModel : ObservableRecipient, IIntelligentBatteryExtenderViewModel
    {
        private readonly IPowerConfiguration _powerConfiguration;
        private readonly IBatterySettings _batterySettings;
        /// <summary>
        /// Only a Normal status lets the section show; every other status hides it.
        /// </summary>
        private readonly List<IntelligentBatteryExtenderStatus> _displayableStatus = [IntelligentBatteryExtenderStatus.Normal];
        public IntelligentBatteryExtenderViewModel(IBatterySettings batterySettings, IPowerConfiguration powerConfiguration)
        {
            // Setting IsActive to true makes ObservableRecipient call OnActivated, which registers
            // the message handlers.
            IsActive = true;
            _batterySettings = batterySettings;
            _powerConfiguration = powerConfiguration;
            // The backing field is assigned directly so that construction neither writes back to
            // battery settings nor raises PropertyChanged.
            _isIntelligentBatteryExtenderEnabled = batterySettings.IntelligentBatteryExtenderEnabled;
            IsIntelligentBatteryExtenderLocked = batterySettings.IsIntelligentBatteryExtenderLocked;
        }

        private bool _isIntelligentBatteryExtenderEnabled;
        public bool IsIntelligentBatteryExtenderEnabled
        {
            get => _isIntelligentBatteryExtenderEnabled;
            set
            {
                // The equality guard means re-applying the current value never writes to battery
                // settings.
                if (_isIntelligentBatteryExtenderEnabled != value)
                {
                    SetProperty(ref _isIntelligentBatteryExtenderEnabled, value);
                    _batterySettings.IntelligentBatteryExtenderEnabled = value;
                }
            }
        }

        public bool IntelligentBatteryExtenderExpanded
        {
            get => _powerConfiguration.IntelligentBatteryExtenderExpanded;
            set
            {
                _powerConfiguration.IntelligentBatteryExtenderExpanded = value;
                OnPropertyChanged(nameof(IntelligentBatteryExtenderExpanded));
            }
        }
        public bool IsIntelligentBatteryExtenderLocked { get; }

        public bool IntelligentBatteryExtenderVisibility
        { // displayable status and there is only one battery in the system 
            // If battery settings is null, the status falls back to SoftDependencyFailure, which
            // is not displayable. The && then short-circuits before GetAllBatteryInfo is called.
            // Example: status Normal with two batteries returns false.
            get => _displayableStatus.Contains(_batterySettings?.IntelligentBatteryExtenderStatus ?? IntelligentBatteryExtenderStatus.SoftDependencyFailure)  
                    && _batterySettings.GetAllBatteryInfo().Count() == 1;
        }

        protected override void OnActivated()
        {
            Messenger.Register<IntelligentBatteryExtenderViewModel, PowerToggleUpdated>(this, (r, m) => r.OnPowerToggleUpdated(m));
            Messenger.Register<IntelligentBatteryExtenderViewModel, Powermodel.BatteryExtenderRefreshSettings>(this, (r, m) => r.RefreshSettings(m));
        }

        /// <summary>
        /// When the toggle goes off, the current value is saved before it is cleared; doing it the
        /// other way round would save false. Example: enabled true, toggle off, so configuration
        /// holds true and the extender turns off; toggle on, so true is restored.
        /// </summary>
        private void OnPowerToggleUpdated(PowerToggleUpdated message)
        {
            if (message.IsPowerToggleUpdated)
            {
                IsIntelligentBatteryExtenderEnabled = _powerConfiguration.IntelligentBatteryExtenderEnabled;
            }
            else
            {
                _powerConfiguration.IntelligentBatteryExtenderEnabled = IsIntelligentBatteryExtenderEnabled;
                IsIntelligentBatteryExtenderEnabled = false;
            }
        }
        public void RefreshSettings(Powermodel.BatteryExtenderRefreshSettings refreshSettingse)
        {
            // Only this setting name reloads the state; every other refresh message is ignored.
            // The reload goes through the setter, so an unchanged value causes no write.
            if(refreshSettingse.SettingName == "IBatteryExtender.State")
            {
                IsIntelligentBatteryExtenderEnabled = _batterySettings.IntelligentBatteryExtenderEnabled;
            }
        }

    }
}

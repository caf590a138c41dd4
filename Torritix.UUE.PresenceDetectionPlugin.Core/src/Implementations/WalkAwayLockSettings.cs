/*
 * Maps the walk-away lock switch and its two timers directly onto settings repository keys, with
 * no capability gating and no range checks on the timer values.
 */
using System;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.Core.Settings;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class WalkAwayLockSettings : IWalkAwayLockSettings
    {
        private readonly IRepository _repository;

        public WalkAwayLockSettings(IRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public bool WalkAwayLock
        {
            get => _repository.GetSettingsValue<bool>(SystemConfigurationSettings.WalkAwayLock);
            set => _repository.SetSettingsValue(SystemConfigurationSettings.WalkAwayLock, value);
        }

        public int SnoozeTimer
        {
            // Uses the SnoozeTimer key, which is distinct from the onlooker snooze key
            // IProximitySensor.ODSnoozeTimer.
            get => _repository.GetSettingsValue<int>(SystemConfigurationSettings.SnoozeTimer);
            set => _repository.SetSettingsValue(SystemConfigurationSettings.SnoozeTimer, value);
        }

        public int LockTimer
        {
            // Stored under the WalkAwayLockTimer key; values are passed as given, so zero or
            // negative values reach the repository unchanged.
            get => _repository.GetSettingsValue<int>(SystemConfigurationSettings.WalkAwayLockTimer);
            set => _repository.SetSettingsValue(SystemConfigurationSettings.WalkAwayLockTimer, value);
        }
    }
}

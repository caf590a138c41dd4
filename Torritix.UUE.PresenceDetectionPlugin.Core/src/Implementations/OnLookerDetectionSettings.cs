/*
 * Backs the onlooker detection page: the toggle, snooze timer, prompt and notification flags and
 * the screen effect are read from and written to repositories, and snooze start and stop go to the
 * onlooker repository. Nearly every getter is gated on IsSupportOnlookerDetect and returns false,
 * 0, an empty string or unlocked when it is not set, while every setter writes unconditionally.
 * Settings are addressed by literal keys with the IProximitySensor prefix instead of the shared
 * constants class.
 */
using System;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class OnLookerDetectionSettings : IOnLookerDetectionSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        private readonly IOnLookerDetectionRepository _onLookerDetectionRepository;

        public OnLookerDetectionSettings(
            IRepository repository,
            IPresenceDetectionRepository presenceDetectionRepository,
            IOnLookerDetectionRepository onLookerDetectionRepository)

        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _presenceDetectionRepository = presenceDetectionRepository ?? throw new ArgumentNullException(nameof(presenceDetectionRepository));
            _onLookerDetectionRepository = onLookerDetectionRepository ?? throw new ArgumentNullException(nameof(onLookerDetectionRepository));
        }

        public bool CanShowOnLookerDetection => _presenceDetectionRepository.IsSupportOnlookerDetect;

        public bool OnlookerDetect
        {
            get => _presenceDetectionRepository.IsSupportOnlookerDetect && _repository.GetSettingsValue<bool>("IProximitySensor.OnlookerDetection");
            set => _repository.SetSettingsValue("IProximitySensor.OnlookerDetection", value);
        }

        /// <summary>
        /// Returns the onlooker repository's result unchanged; unlike the property getters, no
        /// support check is made here.
        /// </summary>
        public bool StartOdSnooze()
        {
            return _onLookerDetectionRepository.StartOdSnooze();
        }

        public void StopOdSnooze()
        {
            _onLookerDetectionRepository.StopOdSnooze();
        }

        public bool? ScreenEffectLocked => _presenceDetectionRepository.IsSupportOnlookerDetect ? _repository.IsSettingsLocked("IProximitySensor.ODScreenEffect") : false;

        public bool? OnlookerDetectLocked => _presenceDetectionRepository.IsSupportOnlookerDetect ? _repository.IsSettingsLocked("IProximitySensor.OnlookerDetection") : false;

        public int OdSnooze
        {
            // An unsupported device reports 0 instead of the stored timer, so a caller cannot tell
            // unsupported from a stored zero.
            get => _presenceDetectionRepository.IsSupportOnlookerDetect ? _repository.GetSettingsValue<int>("IProximitySensor.ODSnoozeTimer") : 0;
            set => _repository.SetSettingsValue("IProximitySensor.ODSnoozeTimer", value);
        }

        public bool? OdSnoozeTimerLocked => _presenceDetectionRepository.IsSupportOnlookerDetect ? _repository.IsSettingsLocked("IProximitySensor.ODSnoozeTimer") : false;

        public string ScreenEffect
        {
            // Three outcomes: unsupported returns an empty string, supported with no stored effect
            // returns Texturize, otherwise the stored name. The conditional binds looser than ??,
            // so the Texturize fallback applies only on the supported branch.
            get => _presenceDetectionRepository.IsSupportOnlookerDetect ? _onLookerDetectionRepository.ScreenEffect ?? "Texturize" : string.Empty;
            // A null assignment stores Texturize instead, so the repository never receives null
            // from this setter.
            set => _onLookerDetectionRepository.ScreenEffect = value ?? "Texturize";
        }

        public bool IsOdSnoozeEnabled => _presenceDetectionRepository.IsSupportOnlookerDetect && _onLookerDetectionRepository.IsOdSnoozeEnabled;

        /// <summary>
        /// Depends only on the external-webcam-on-ADL flag, not on IsSupportOnlookerDetect.
        /// </summary>
        public bool IsODEnabled => _presenceDetectionRepository.IsExternalWebCamConnectedOnAdl;

        public bool OdPrompt
        {
            get => _presenceDetectionRepository.IsSupportOnlookerDetect && _repository.GetSettingsValue<bool>("IProximitySensor.ODPrompt");
            set => _repository.SetSettingsValue("IProximitySensor.ODPrompt", value);
        }

        public bool OdNotification
        {
            get => _presenceDetectionRepository.IsSupportOnlookerDetect && _repository.GetSettingsValue<bool>("IProximitySensor.ODNotification");
            set => _repository.SetSettingsValue("IProximitySensor.ODNotification", value);
        }

        public bool OdNotificationFrequent
        {
            get => _presenceDetectionRepository.IsSupportOnlookerDetect && _repository.GetSettingsValue<bool>("IProximitySensor.ODNotificationFrequent");
            set => _repository.SetSettingsValue("IProximitySensor.ODNotificationFrequent", value);
        }

        /// <summary>
        /// Requires both onlooker support and the onlooker repository's own capability flag.
        /// </summary>
        public bool SupportSafeScreen => _presenceDetectionRepository.IsSupportOnlookerDetect && _onLookerDetectionRepository.IsSetSafeScreenSupported;
    }
}

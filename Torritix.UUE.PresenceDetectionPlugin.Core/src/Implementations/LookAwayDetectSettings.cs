/*
 * Exposes the look-away detection switch, combining hardware capability flags from the presence
 * detection repository with the stored value and lock state in the general settings repository.
 * Capability properties pass straight through, while the switch and its lock read as off whenever
 * camera vision is unsupported.
 */
using System;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.Core.Settings;


namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class LookAwayDetectSettings : ILookAwayDetectSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        
        public LookAwayDetectSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _presenceDetectionRepository = presenceDetectionRepository ?? throw new ArgumentNullException(nameof(presenceDetectionRepository));
        }

        public bool IsExternalWebCamConnectedOnAdl => _presenceDetectionRepository.IsExternalWebCamConnectedOnAdl;

        public bool IsSupportCameraVision => _presenceDetectionRepository.IsSupportCameraVision;

        public bool LookAwayDetect
        {
            // The stored value is read only when camera vision is supported; otherwise false is
            // returned without touching the repository.
            get => IsSupportCameraVision && _repository.GetSettingsValue<bool>(SystemConfigurationSettings.LookAwayDetect);
            // Writes regardless of support, so on unsupported hardware a stored true still reads
            // back as false.
            set => _repository.SetSettingsValue(SystemConfigurationSettings.LookAwayDetect, value);
        }

        /// <summary>
        /// Unsupported hardware reports unlocked (false) instead of asking the repository.
        /// </summary>
        public bool? LookAwayDetectLocked => IsSupportCameraVision ? _repository.IsSettingsLocked(SystemConfigurationSettings.LookAwayDetect) : false; 

        public bool IsExternalSensorConnected => _presenceDetectionRepository.IsExternalSensorConnected;
    }
}

/*
 * Reads and writes two presence detection preferences, working with an external monitor and
 * camera-based detection, through the settings repository, and passes through two capability
 * flags. Only the camera-based preference is gated by hardware support.
 */
using System;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.Core.Settings;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class PreferencesSettings : IPreferencesSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;

        public PreferencesSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _presenceDetectionRepository = presenceDetectionRepository ?? throw new ArgumentNullException(nameof(presenceDetectionRepository));
        }

        public bool IsSupportCameraBased => _presenceDetectionRepository.IsSupportCameraBased;

        public bool IsShownExternalMonitorOption => _presenceDetectionRepository.IsShownExternalMonitorOption;

        public bool EnableWithExternalMonitor
        {
            // Not gated by IsShownExternalMonitorOption; the stored value is returned even when
            // that option is hidden.
            get => _repository.GetSettingsValue<bool>(SystemConfigurationSettings.EnableWithExternalMonitor);
            set => _repository.SetSettingsValue(SystemConfigurationSettings.EnableWithExternalMonitor, value);
        }

        public bool EnableWithCameraBasedDetection
        {
            // Stored under the CameraBasedDetection key, not the EnableWithCameraBasedDetection
            // constant.
            get => IsSupportCameraBased && _repository.GetSettingsValue<bool>(SystemConfigurationSettings.CameraBasedDetection);
            set
            {
                // Unlike most setters in these classes, a write on hardware without camera-based
                // support is dropped silently and the stored value is left as it was.
                if (IsSupportCameraBased)
                {
                    _repository.SetSettingsValue(SystemConfigurationSettings.CameraBasedDetection, value);
                }
            }
        }
    }
}

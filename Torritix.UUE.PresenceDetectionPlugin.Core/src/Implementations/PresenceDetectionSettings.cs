/*
 * Supplies read-only status for the presence detection plugin: sensor type and connection flags
 * from the presence detection repository, a version string from the registry, and one combined
 * flag saying whether any detection feature is switched on.
 */
using System;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.Core.Settings;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class PresenceDetectionSettings : IPresenceDetectionSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;

        public PresenceDetectionSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _presenceDetectionRepository = presenceDetectionRepository ?? throw new ArgumentNullException(nameof(presenceDetectionRepository));
        }

        public string UpdSensorType => _presenceDetectionRepository.UpdSensorType;

        public bool IsExternalWebcamConnectedOnADL => _presenceDetectionRepository.IsExternalWebCamConnectedOnAdl;

        /// <summary>
        /// Read through the registry helper on every access, using the key path and value name from
        /// SystemConfigurationSettings; nothing is cached.
        /// </summary>
        public string DPeMVersion => RegistrySettingsHelper.GetRegistryValue<string>(SystemConfigurationSettings.KeyPath, SystemConfigurationSettings.ValueName);

        public bool IsIcstServiceRunning
        {
            get
            {
                // Onlooker and look-away values count only when the hardware supports them, while
                // walk-away lock and wake-on-approach are always read. Example: onlooker
                // unsupported, camera vision supported and LookAwayDetect true gives true; all
                // four stored values false gives false.
                var result = false;
                if(_presenceDetectionRepository.IsSupportOnlookerDetect)
                {
                    result = _repository.GetSettingsValue<bool>("IProximitySensor.OnlookerDetection");
                }

                if (_presenceDetectionRepository.IsSupportCameraVision)
                {
                    result = result || _repository.GetSettingsValue<bool>(SystemConfigurationSettings.LookAwayDetect);
                }
                // Because || short-circuits, the remaining repository reads are skipped once a
                // true is found.
                return result
                    || _repository.GetSettingsValue<bool>(SystemConfigurationSettings.WalkAwayLock)
                    || _repository.GetSettingsValue<bool>(SystemConfigurationSettings.WakeOnApproach);
            }
        }

        public bool IsExternalSensorConnected => _presenceDetectionRepository.IsExternalSensorConnected;
    }
}

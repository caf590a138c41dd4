/*
 * Wraps the wake-on-approach switch stored in the settings repository and reports whether Windows
 * Hello face sign-in is enrolled, as given by the presence detection repository.
 */
using System;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
using Torritix.UUE.PresenceDetectionPlugin.Core.Settings;

namespace Torritix.UUE.PresenceDetectionPlugin.Core.Implementations
{
    public class WakeOnApproachSettings : IWakeOnApproachSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;

        public WakeOnApproachSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _presenceDetectionRepository = presenceDetectionRepository ?? throw new ArgumentNullException(nameof(presenceDetectionRepository));
        }

        public bool WakeOnApproach
        {
            // Read and written without any hardware support check, unlike look-away and onlooker
            // detection.
            get => _repository.GetSettingsValue<bool>(SystemConfigurationSettings.WakeOnApproach);
            set => _repository.SetSettingsValue(SystemConfigurationSettings.WakeOnApproach, value);
        }

        /// <summary>
        /// Passed through unchanged; the setter above does not check it, so enabling
        /// wake-on-approach is not blocked here when no face is enrolled.
        /// </summary>
        public bool IsWindowsHelloFaceEnrolled => _presenceDetectionRepository.IsWindowsHelloFaceEnrolled;
    }
}

using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;

namespace Torritix.UUE.SystrayPlugin.Core.Implementations
{
    public class PresenceDetectionSettings : PresenceDetectionPlugin.Core.Implementations.PresenceDetectionSettings, IPresenceDetectionSettings
    {
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;

        public PresenceDetectionSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository)
            : base(repository, presenceDetectionRepository)
        {
            _presenceDetectionRepository = presenceDetectionRepository;
        }

        public void ResetConfiguration() => _presenceDetectionRepository.ReInitialize();
    }
}

using System;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;

namespace Torritix.UUE.SystrayPlugin.Core.Implementations
{
    public class OnLookerDetectionSettings : PresenceDetectionPlugin.Core.Implementations.OnLookerDetectionSettings, IOnLookerDetectionSettings
    {
        private readonly IRepository _repository;
        private readonly IPresenceDetectionRepository _presenceDetectionRepository;
        private readonly IOnLookerDetectionRepository _onLookerDetectionRepository;

        public OnLookerDetectionSettings(IRepository repository, IPresenceDetectionRepository presenceDetectionRepository, IOnLookerDetectionRepository onLookerDetectionRepository)
            : base(repository, presenceDetectionRepository, onLookerDetectionRepository)
        {
            _repository = repository;
            _presenceDetectionRepository = presenceDetectionRepository;
            _onLookerDetectionRepository = onLookerDetectionRepository;
        }

        /// <summary>
        /// The repository keeps a failed client until it is reset, so asking for the proximity contract shows whether the last connection failed.
        /// </summary>
        public bool IsCommandRouterClientConnected(ref string errorMessage)
        {
            try
            {
                return _repository.GetConfiguration<IProximitySensor>() != null;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public void ReInitialize()
        {
            _presenceDetectionRepository.ReInitialize();
            _onLookerDetectionRepository.ReInitialize();
        }
    }
}

using Torritix.UUE.CoreCommon.Network.Interfaces;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;

namespace Torritix.UUE.SystrayPlugin.Core.Implementations
{
    public class NetworkSettings : INetworkSettings
    {
        private readonly INetworkRepository _networkRepository;

        public NetworkSettings(INetworkRepository networkRepository)
        {
            _networkRepository = networkRepository;
        }
    }
}

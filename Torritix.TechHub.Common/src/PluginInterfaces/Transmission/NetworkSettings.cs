using System.Net;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>The network configuration handed to the transmitters: the traffic they may send and the proxy to send it through.</summary>
public abstract class NetworkSettings
{
    public abstract NetworkTrafficRules AllowedNetworkTraffic { get; }

    public abstract IWebProxy WebProxy { get; }
}

using System.Net;
using System.Net.NetworkInformation;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Network availability and the system proxy.</summary>
public interface INetworkHelper
{
    /// <summary>How network availability is checked.</summary>
    enum AvailabilityCheckStrategy
    {
        DotnetApi,
    }

    Task<bool> IsNetworkAvailableAsync(AvailabilityCheckStrategy strategy);

    IWebProxy GetWebProxy();
}

/// <inheritdoc />
public class NetworkHelper : INetworkHelper
{
    public Task<bool> IsNetworkAvailableAsync(INetworkHelper.AvailabilityCheckStrategy strategy) =>
        Task.FromResult(NetworkInterface.GetIsNetworkAvailable());

    public IWebProxy GetWebProxy() => WebRequest.GetSystemWebProxy();
}

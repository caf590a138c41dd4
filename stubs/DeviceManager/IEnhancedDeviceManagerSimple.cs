// Stands in for the framework's device-management plugin contract: the device's registration token (JWT) from a
// device registration (DMF) server, and re-registration.
using System.Net;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Plugin.DeviceManager.Interfaces
{
    public interface IEnhancedDeviceManagerSimple : IFrameworkPlugin
    {
        /// <summary>The device's token from the server, registering the device there first if it isn't yet.</summary>
        Task<string> GetJwt(string server, IWebProxy proxy);

        /// <summary>Registers the device with the server anew.</summary>
        Task Reregister(string server, IWebProxy proxy);
    }
}

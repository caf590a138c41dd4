// Stands in for the framework's device-management plugin: registers the device with the registration server
// (POST <server>/api/devices/register {DeviceId}) and keeps the token it answers; the Astra server stand-in answers it.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;

namespace Torritix.Client.Framework.Plugin.DeviceManager
{
    [Plugin("{6f3c1a2e-8b47-4d95-a0e2-5c7d9b1f4e38}", "Device Manager (stand-in)")]
    [PublishedInterface(typeof(IEnhancedDeviceManagerSimple))]
    public sealed class DeviceManagerPlugin : IEnhancedDeviceManagerSimple
    {
        private readonly string _deviceId = Guid.NewGuid().ToString();
        private readonly Dictionary<string, string> _tokens = new();

        public async Task<string> GetJwt(string server, IWebProxy proxy)
        {
            lock (_tokens)
            {
                if (_tokens.TryGetValue(server, out var token)) { return token; }
            }
            await Reregister(server, proxy).ConfigureAwait(false);
            lock (_tokens) { return _tokens[server]; }
        }

        public async Task Reregister(string server, IWebProxy proxy)
        {
            using var client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null });
            var body = new StringContent(JsonConvert.SerializeObject(new { DeviceId = _deviceId }), Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(new Uri(new Uri(server), "api/devices/register"), body).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var token = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), new { Token = "" })!.Token;
            lock (_tokens) { _tokens[server] = token; }
        }
    }
}

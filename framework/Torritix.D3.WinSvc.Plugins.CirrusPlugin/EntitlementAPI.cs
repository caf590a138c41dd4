using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.D3.Core.Helpers;

namespace Torritix.D3.WinSvc.Plugins.CirrusPlugin
{
    /// <summary>An entitlement as the entitlement service sends it; lower camel case to match its JSON.</summary>
    public class EntitlementJson
    {
        public Guid entitlementId { get; set; }
        public string name { get; set; }
        public string downloadFileName { get; set; }
        public string downloadFileUrl { get; set; }
        public string installerName { get; set; }
        public string silentCommandArgs { get; set; }
        public string interactiveCommandArgs { get; set; }
        public bool isSilentInstall { get; set; }
        public string hash { get; set; }
    }

    /// <summary>
    /// The entitlement service's calls. Its address is chosen on each call by the same setting that
    /// chooses the guidance service's (Debug_UseSWAServerEnv=LocalMock: the local mock).
    /// </summary>
    public class EntitlementAPI
    {
        public const string BaseUrl = "https://client.service.cirrus.example/cirrus/api/v1/";
        public const string BaseUrlLocalMock = "http://127.0.0.1:4011/cirrus/api/v1/";
        static readonly HttpClient Client = new HttpClient();

        static string CurrentBaseUrl => AppConfigurationHelper.GetAppSetting("Debug_UseSWAServerEnv") == "LocalMock" ? BaseUrlLocalMock : BaseUrl;

        public async Task<EntitlementJson[]> GetEntitlements(string serviceTag) =>
            JsonConvert.DeserializeObject<EntitlementJson[]>(await Send(HttpMethod.Get, $"servicetag/{serviceTag}/entitlements"));

        /// <summary>The service answers with the entitlement carrying its new download address.</summary>
        public async Task<string> GetNewDownloadUrl(string entitlementId) =>
            JsonConvert.DeserializeObject<EntitlementJson>(await Send(HttpMethod.Post, $"entitlements/{entitlementId}/download-url")).downloadFileUrl;

        public Task SendStatus(string entitlementId, object status) => Send(HttpMethod.Post, $"entitlements/{entitlementId}/status", status);

        static async Task<string> Send(HttpMethod method, string path, object body = null)
        {
            using var request = new HttpRequestMessage(method, CurrentBaseUrl + path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await Client.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}

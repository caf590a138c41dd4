/*
 * Builds the two values a guidance API client needs from app settings: a Basic-auth token and the
 * base URL of the selected server environment. CreateConnection must be called first; until then
 * AuthToken and BaseUrl are null.
 */
using System;
using System.ComponentModel.Composition;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Helpers;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI
{
    [Export(typeof(IGuidanceAPIConnection))]
    [Export(typeof(GuidanceAPIConnection))]
    public class GuidanceAPIConnection : IGuidanceAPIConnection
    {
        private string _userName;
        private string _password;
        private readonly ILog _log;
        private readonly IRegistryHelper _registryHelper;

        [ImportingConstructor]
        public GuidanceAPIConnection(ILog log, IRegistryHelper registryHelper)
        {
            _log = log;
            _registryHelper = registryHelper;
        }

        public string AuthToken { get; set; }
        public string BaseUrl { get; set; }

        public void CreateConnection()
        {
            AuthToken = GetAuthToken();
            BaseUrl = GetConnectionString();
        }

        private string GetAuthToken()
        {
            // Joins the SwaCred and SwaValue settings with a colon, then ASCII-encodes and
            // Base64-encodes the result, the form a Basic authorization header carries.
            return Convert.ToBase64String(
                System.Text.Encoding.ASCII.GetBytes(
                    $"{AppConfigurationHelper.GetAppSetting("SwaCred")}:{AppConfigurationHelper.GetAppSetting("SwaValue")}"));
        }

        public string GetConnectionString()
        {
            // Matching is exact and case-sensitive: "Test" picks the test URL, but "test", an
            // empty value or a missing setting all fall through to the production URL.
            var url = AppConfigurationHelper.GetAppSetting(GuidanceConstants.ConfigKey.Debug_UseSWAServerEnv) switch
            {
                "Test" => GuidanceConstants.SWABaseUrlTest,
                "Dev" => GuidanceConstants.SWABaseUrlDev,
                "LocalMock" => GuidanceConstants.SWABaseUrlLocalMock,
                _ => GuidanceConstants.SWABaseUrl
            };

            _log?.Info($"GuidanceAPIConnection - GetConnectionString - Connecting to Service URL");
            return url;
        }
    }
}

/*
 * Holds the guidance server base URLs for production, test, dev and a local mock, plus the
 * app-setting key that picks among them. Each URL ends with a slash so request paths can be
 * appended directly.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin
{
    [ExcludeFromCodeCoverage]
    internal static class GuidanceConstants
    {
        public const string SWABaseUrl = "https://client.service.swa.example/softwareassistant/api/v1/";
        public const string SWABaseUrlTest = "https://client.service.test.swa.example/softwareassistant/api/v1/";
        public const string SWABaseUrlDev = "https://client.service.dev.swa.example/softwareassistant/api/v1/";
        public const string SWABaseUrlLocalMock = "http://127.0.0.1:4010/softwareassistant/api/v1/";

        public static class ConfigKey
        {
            public static readonly string Debug_UseSWAServerEnv = "Debug_UseSWAServerEnv";
        }
    }
}

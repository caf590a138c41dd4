using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    public static class HttpClientHelper
    {
        /// <summary>Whether the text is an absolute http(s) URL.</summary>
        public static bool IsValidUrl(string? url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public static class JsonHelper
    {
        /// <summary>The payload that stands for an upload: its stored location, or the reason it failed.</summary>
        public static JToken MessageUpload(string? value) => new JValue(value);
    }

    public static class ApplictionHelper
    {
        public static string? SDKAppVersion { get; } = typeof(ApplictionHelper).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
    }
}

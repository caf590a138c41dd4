using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>How the SDK reaches the server and where it keeps its files.</summary>
    public class ClientConfiguration
    {
        public string? ServerURL { get; set; }

        public string? FolderPath { get; set; }

        public SDKLogConfiguration? SDKLogConfig { get; set; }

        public DeviceProfile? DeviceProfile { get; set; }

        public string? CollectorAppVersion { get; set; }

        public ProxySettings? UserProxy { get; set; }

        /// <summary>Whether the SDK rethrows the errors it handles.</summary>
        public bool BubbleSdkExceptions { get; set; }

        public RetryEntities? RetryEntities { get; set; }

        /// <summary>A server address that is an absolute http(s) URL and a folder for the SDK's files.</summary>
        public bool IsValidConfiguration =>
            Uri.TryCreate(ServerURL, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && !string.IsNullOrWhiteSpace(FolderPath);
    }
}

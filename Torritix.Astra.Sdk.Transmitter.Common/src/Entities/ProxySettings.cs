using System.Net;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>The proxy a request goes through.</summary>
    public class ProxySettings
    {
        public IWebProxy? Proxy { get; set; }
    }
}

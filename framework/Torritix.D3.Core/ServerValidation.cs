using System;
using System.Net.Http;
using System.Net.Security;

namespace Torritix.D3.Core.ServerValidation
{
    public interface IServerValidator
    {
        string SwaBaseUrl { get; set; }
        bool ValidateSwa();
    }

    /// <summary>
    /// Checks the guidance server before requests go to it: an https server must present a certificate that
    /// validates; plain http is allowed only to a loopback endpoint (the local service a setting selects).
    /// </summary>
    public class ServerValidator : IServerValidator
    {
        public string SwaBaseUrl { get; set; }

        public bool ValidateSwa()
        {
            var uri = new Uri(SwaBaseUrl);
            if (uri.Scheme == Uri.UriSchemeHttp)
                return uri.IsLoopback;
            bool valid = false;
            using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, errors) => valid = errors == SslPolicyErrors.None };
            using var client = new HttpClient(handler);
            try { client.Send(new HttpRequestMessage(HttpMethod.Head, uri)).Dispose(); } catch (HttpRequestException) { }
            return valid;
        }
    }
}

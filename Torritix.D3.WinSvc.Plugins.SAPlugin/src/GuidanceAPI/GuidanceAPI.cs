/*
 * Calls a guidance web service: one method posts a request for guidance for a service tag and
 * locale, and the other fetches that tag's result. Both build a message with a Basic authorization
 * header from AuthToken and have the server validator check BaseURL before anything is sent. They
 * then send through the single HttpClient built in the constructor and turn selected status codes
 * into WebException. The proxy is chosen once, at construction. BaseURL and AuthToken are read on
 * each call, so they must be set before either method runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Helpers;
using Torritix.D3.Core.ServerValidation;

namespace Torritix.D3.WinSvc.Plugins.SAPlugin.GuidanceAPI
{
    [Export(typeof(IGuidanceAPI))]
    [Export(typeof(GuidanceAPI))]
    internal class GuidanceAPI : IGuidanceAPI
    {
        private const string DesiredRequestGuidanceReturnError = "Debug_DesiredRequestGuidanceReturn";
        private const string DesiredGetRequestedGuidanceReturnError = "Debug_DesiredGetRequestedGuidanceReturn";

        private readonly IRegistryHelper _registryHelper;
        private readonly IServerValidator _serverValidator;
        private readonly ILog _log;
        private readonly HttpClient _client;
        private readonly HttpClientHandler _clientHandler;
        private WebProxy _proxy;

        [ImportingConstructor]
        public GuidanceAPI(
            IRegistryHelper registryHelper,
            IServerValidator serverValidator,
            ILog log
        )
        {
            _registryHelper = registryHelper;
            _serverValidator = serverValidator;
            _log = log;
            // A static setting, so it applies to the whole process and not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // EnableProxy must run before the handler is built because it is what fills _proxy;
            // when it returns false the handler keeps its default proxy behaviour.
            if (EnableProxy())
            {
                _clientHandler = new HttpClientHandler()
                {
                    Proxy = _proxy
                };
            }
            else
            {
                _clientHandler = new HttpClientHandler();
            }
            _client = new HttpClient(_clientHandler);
        }

        public string BaseURL { get; set; }
        public string AuthToken { get; set; }

        /// <summary>
        /// Returns true and sets _proxy when a system proxy is found for a fixed probe URL. A null
        /// result or any exception leaves _proxy unset and returns false, so proxy lookup never
        /// makes the constructor throw.
        /// </summary>
        private bool EnableProxy()
        {
            Uri systemProxy = null;

            //Impersonate the user - This is done because HttpWebRequest does not attempt to use user proxy if run as a service
            try
            {
                if (!ImpersonationHelper.RunImpersonated(() =>
                {
                    systemProxy = NetworkHelper.GetSystemProxy(_log, "http://updater.example/noauth/pingURL");
                }, "Getting Proxy", _log))
                {
                    // We didn't impersonate, so we are already the correct user
                    systemProxy = NetworkHelper.GetSystemProxy(_log, "http://updater.example/noauth/pingURL");
                }

                if (systemProxy != null)
                {
                    // The second argument makes local addresses bypass the proxy.
                    var webProxy = new WebProxy(systemProxy, true);
                    _proxy = webProxy;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public async Task RequestGuidance(string serviceTag, string locale)
        {
            // Example: tag ABC and locale en-US produce {"ServiceTag": "ABC", "Locale": "en-US"}
            // across four lines.
            string request = $"{{\n" +
                             $"  \"ServiceTag\": \"{serviceTag}\",\n" +
                             $"  \"Locale\": \"{locale}\"\n" +
                             $"}}";

            var requestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(BaseURL + "request-guidance"),
            };
            requestMessage.Headers.Add("Authorization", $"Basic {AuthToken}");

            requestMessage.Content = new StringContent(request)
            {
                Headers =
                {
                    ContentType = new MediaTypeHeaderValue("application/json")
                }
            };

            // Validation runs before the send, so a failed check throws SecureChannelFailure
            // without any request being made.
            _serverValidator.SwaBaseUrl = BaseURL;
            if (!_serverValidator.ValidateSwa())
            {
                throw new WebException("Failed Certificate Validation", WebExceptionStatus.SecureChannelFailure);
            }

            using (var response = await _client.SendAsync(requestMessage))
            {
                // 201 is the expected success, 400 throws with the response body as its message,
                // and 409 means a request for this tag already exists. Every other code goes
                // through EnsureSuccessStatusCode, so another 2xx such as 200 passes silently and
                // a non-2xx such as 500 throws HttpRequestException.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        throw new WebException(await response.Content.ReadAsStringAsync());
                    case HttpStatusCode.Conflict:
                        throw new WebException("Conflict - Guidance Request Already Exists for ServiceTag",
                            WebExceptionStatus.ProtocolError);
                    case HttpStatusCode.Created:
                        break;
                    default:
                        response.EnsureSuccessStatusCode();
                        break;
                }
            }
        }

        public async Task<string> GetRequestedGuidance(string serviceTag)
        {
            string requestUrl = BaseURL + $"servicetag/{serviceTag}/" +
                                "get-requested-guidance";
            string message = string.Empty;

            // The shared client is used, with the same proxy handler as
            // RequestGuidance.
            var client = _client;
            var requestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(requestUrl),
                Headers = { { "Authorization", $"Basic {AuthToken}" } }
            };

            _serverValidator.SwaBaseUrl = BaseURL;
            if (!_serverValidator.ValidateSwa())
            {
                throw new WebException("Failed Certificate Validation", WebExceptionStatus.SecureChannelFailure);
            }

            using (var response = await client.SendAsync(requestMessage))
            {
                // The body is read before the status check, so it is available for every code; for
                // 204 it is normally empty and that empty string is returned.
                message = await response.Content.ReadAsStringAsync();
                // 200 and 204 return the body, 404 means no job exists for the tag, and 417 means
                // the job has not finished. Other 2xx codes also return the body, while other
                // non-2xx codes throw from EnsureSuccessStatusCode.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        throw new WebException(await response.Content.ReadAsStringAsync());
                    case HttpStatusCode.NotFound:
                        throw new WebException("Not Found - Guidance Request Job does not exist for ServiceTag",
                            WebExceptionStatus.ProtocolError);
                    case HttpStatusCode.ExpectationFailed:
                        throw new WebException("Expectation Failed - Guidance Request Job is not Complete",
                            WebExceptionStatus.ProtocolError);
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.NoContent:
                        break;
                    default:
                        response.EnsureSuccessStatusCode();
                        break;
                }
            }

            return message;
        }
    }
}

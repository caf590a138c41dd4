// Stands in for the Astra cloud service on 127.0.0.1: registers devices and hands out their tokens
// (POST api/devices/register), answers the endpoint lookup (POST api/endpoints) with the intake addresses below, answers
// the configuration requests (POST api/configurations, nothing enabled), and takes what the transmitter sends with a
// registered token: messages and upload metadata (POST intake/events) and payloads and files (PUT intake/blobs/<name>).
// Point the transmitter at it with the ASTRA_SERVER_URL setting.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AstraServer
{
    public sealed class AstraServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly ConcurrentDictionary<string, string> _tokens = new();

        public AstraServerStandIn(int port)
        {
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        /// <summary>The bodies posted to the event intake, in arrival order.</summary>
        public ConcurrentQueue<string> Events { get; } = new();

        /// <summary>The payloads and files put into the blob intake, by name.</summary>
        public ConcurrentDictionary<string, byte[]> Blobs { get; } = new();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.Trim('/');
            using var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var (status, answer) = (request.HttpMethod, path) switch
            {
                ("POST", "api/devices/register") => Register(body.ToArray()),
                _ when !Authorized(request) => (401, null),
                ("POST", "api/endpoints") => (200, Endpoints()),
                ("POST", "api/configurations") => (200, new JsonObject { ["Enable"] = false }),
                ("POST", "intake/events") => Take(() => Events.Enqueue(Encoding.UTF8.GetString(body.ToArray()))),
                ("PUT", _) when path.StartsWith("intake/blobs/") => PutBlob(Uri.UnescapeDataString(path["intake/blobs/".Length..]), body.ToArray()),
                _ => (404, null)
            };
            context.Response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
            }
            context.Response.Close();
        }

        private bool Authorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ") && _tokens.ContainsKey(header["Bearer ".Length..]);
        }

        private (int, JsonNode?) Register(byte[] body)
        {
            var deviceId = JsonNode.Parse(body)?["DeviceId"]?.GetValue<string>();
            if (string.IsNullOrWhiteSpace(deviceId)) { return (400, null); }
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
            _tokens[token] = deviceId;
            return (200, new JsonObject { ["Token"] = token });
        }

        private JsonNode Endpoints() => new JsonObject
        {
            ["PayloadRouteType"] = 2,
            ["SmallPayloadSizeLimitInBytes"] = 256 * 1024,
            ["DEventIntakePolicy"] = new JsonObject { ["Url"] = new Uri(BaseUri, "intake/events").ToString() },
            ["DBlobInatkePolicy"] = new JsonObject
            {
                ["Url"] = new Uri(BaseUri, "intake/blobs").ToString(),
                ["ServiceManagementPolicy"] = new JsonObject
                {
                    ["SupportedFileTypes"] = "TXT,LOG,JSON,XML,CSV,ZIP,GZ",
                    ["MaxOriginalFileSizeInBytes"] = 100L * 1024 * 1024,
                    ["MaxCompressedFileSizeInBytes"] = 100L * 1024 * 1024,
                    ["FileNameType"] = 2,
                },
            },
        };

        private static (int, JsonNode?) Take(Action store)
        {
            store();
            return (200, null);
        }

        private (int, JsonNode?) PutBlob(string name, byte[] content)
        {
            Blobs[name] = content;
            return (201, new JsonObject { ["FolderPath"] = "intake/blobs/", ["FileKey"] = "intake/blobs/" + name });
        }

        public void Dispose() => _listener.Close();
    }
}

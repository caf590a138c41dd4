// Stand-in for the software-assistant guidance web service (request-guidance / get-requested-guidance) that
// the D3 SA plugin (141) calls. It listens on 127.0.0.1 only and answers from the guidance data it is given:
// a JSON object mapping each service tag to its array of guidance instances.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GuidanceService
{
    public sealed class GuidanceServer : IDisposable
    {
        public const string BasePath = "/softwareassistant/api/v1/";
        readonly HttpListener _listener = new HttpListener();
        readonly JObject _guidanceByServiceTag;
        readonly ConcurrentDictionary<string, string> _requests = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public GuidanceServer(int port, JObject guidanceByServiceTag)
        {
            _guidanceByServiceTag = guidanceByServiceTag;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}{BasePath}");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    Answer(context);
                }
            });
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(BasePath.Length);
            int status; string body = "";
            if (request.Headers["Authorization"] is not { } auth || !auth.StartsWith("Basic "))
                status = 401;
            else if (request.HttpMethod == "POST" && path == "request-guidance")
            {
                var json = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var tag = (string)json["ServiceTag"];
                if (string.IsNullOrEmpty(tag)) { status = 400; body = "ServiceTag missing"; }
                else status = _requests.TryAdd(tag, (string)json["Locale"]) ? 201 : 409;
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("servicetag/") && path.EndsWith("/get-requested-guidance"))
            {
                var tag = path.Split('/')[1];
                if (!_requests.ContainsKey(tag)) status = 404;
                else if (_guidanceByServiceTag[tag] is JArray guidance) { status = 200; body = guidance.ToString(); }
                else status = 204;
            }
            else status = 404;
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            if (status != 204)
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}

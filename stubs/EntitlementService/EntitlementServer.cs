// Stand-in for the entitlement service (the maker's record of what each computer's buyer paid for) that the D3
// CirrusPlugin calls. It listens on 127.0.0.1 only and holds no entitlement until one is added for a service tag
// (Add, or a POST of the entitlement's JSON to servicetag/<tag>/entitlements); it hands out a new download address
// (the entitlement's address with a new auth query) on request and keeps the statuses it is sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EntitlementService
{
    public sealed class EntitlementServer : IDisposable
    {
        public const string BasePath = "/cirrus/api/v1/";
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, JArray> _entitlementsByServiceTag = new ConcurrentDictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The last status sent for each entitlement id.</summary>
        public ConcurrentDictionary<string, JObject> Statuses { get; } = new ConcurrentDictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public EntitlementServer(int port) => _listener.Prefixes.Add($"http://127.0.0.1:{port}{BasePath}");

        public void Add(string serviceTag, JObject entitlement)
        {
            var entitlements = _entitlementsByServiceTag.GetOrAdd(serviceTag, _ => new JArray());
            lock (entitlements)
                entitlements.Add(entitlement);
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

        JObject Find(string id)
        {
            foreach (var entitlements in _entitlementsByServiceTag.Values)
                lock (entitlements)
                    if (entitlements.OfType<JObject>().FirstOrDefault(e => string.Equals((string)e["entitlementId"], id, StringComparison.OrdinalIgnoreCase)) is { } entitlement)
                        return entitlement;
            return null;
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(BasePath.Length).Split('/');
            int status = 200; string body = "";
            if (path.Length == 3 && path[0] == "servicetag" && path[2] == "entitlements")
            {
                if (request.HttpMethod == "POST")
                    Add(path[1], JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()));
                else if (_entitlementsByServiceTag.TryGetValue(path[1], out var entitlements))
                    lock (entitlements) body = entitlements.ToString();
                else
                    body = "[]";
            }
            else if (path.Length == 3 && path[0] == "entitlements" && request.HttpMethod == "POST" && Find(path[1]) is { } entitlement)
            {
                if (path[2] == "download-url")
                {
                    entitlement["downloadFileUrl"] = new UriBuilder((string)entitlement["downloadFileUrl"]) { Query = "auth=" + Guid.NewGuid() }.Uri.ToString();
                    body = entitlement.ToString();
                }
                else if (path[2] == "status")
                    Statuses[path[1]] = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                else status = 404;
            }
            else status = 404;
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}

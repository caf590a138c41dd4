// Stands in for the update catalog server (catalogs and update packages served over HTTP): serves the
// files of a local folder on 127.0.0.1 only. Point the update client at it with the
// BRADBURY_CATALOG_LOCATION setting (or the catalog location argument of the update API).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UpdateCatalogServer
{
    public sealed class CatalogServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Root;

        public CatalogServer(string root, int port)
        {
            _Root = Path.GetFullPath(root);
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            _Listener.Prefixes.Add(BaseUri.ToString());
            _Listener.Start();
            Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        private async Task ServeAsync()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _Listener.GetContextAsync();
                }
                catch (Exception) when (!_Listener.IsListening)
                {
                    return;
                }
                string file = Path.GetFullPath(Path.Combine(_Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'))));
                if (file.StartsWith(_Root, StringComparison.Ordinal) && File.Exists(file))
                {
                    using (FileStream stream = File.OpenRead(file))
                    {
                        context.Response.ContentLength64 = stream.Length;
                        await stream.CopyToAsync(context.Response.OutputStream);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _Listener.Close();
    }
}

// Stand-in for the software-assistant guidance web service: runs GuidanceServer on 127.0.0.1.
// Usage: GuidanceService <guidance.json> [port]   (port 4010 is where the D3 code's LocalMock setting points)
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GuidanceService
{
    static class Program
    {
        static void Main(string[] args)
        {
            var data = JObject.Parse(File.ReadAllText(args[0]));
            int port = args.Length > 1 ? int.Parse(args[1]) : 4010;
            using var server = new GuidanceServer(port, data);
            server.Start();
            Console.WriteLine($"Guidance service on http://127.0.0.1:{port}{GuidanceServer.BasePath} - Ctrl+C stops it");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}

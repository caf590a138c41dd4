// Stand-in for the entitlement service: runs EntitlementServer on 127.0.0.1.
// Usage: EntitlementService [port]   (port 4011 is where the D3 code's LocalMock setting points)
using System;
using System.Threading;

namespace EntitlementService
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4011;
            using var server = new EntitlementServer(port);
            server.Start();
            Console.WriteLine($"Entitlement service on http://127.0.0.1:{port}{EntitlementServer.BasePath} (no entitlements; POST one to servicetag/<tag>/entitlements) - Ctrl+C stops it");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}

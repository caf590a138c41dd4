// Stands in for the update catalog server: `UpdateCatalogServer <folder> [port]` serves <folder> on 127.0.0.1.
using System;
using System.Threading;

namespace UpdateCatalogServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var server = new CatalogServer(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 8089))
            {
                Console.WriteLine("Serving " + server.BaseUri);
                using (var stop = new ManualResetEventSlim())
                {
                    Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
                    stop.Wait();
                }
            }
        }
    }
}

// Stands in for the Astra cloud service: `AstraServer [port]` listens on 127.0.0.1 until Ctrl+C.
namespace AstraServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using var server = new AstraServerStandIn(args.Length > 0 ? int.Parse(args[0]) : 8091);
            Console.WriteLine("Astra server stand-in on " + server.BaseUri);
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
        }
    }
}

// Stand-in IPTV portal (not a real one): runs PortalServer on 127.0.0.1 until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace PortalStub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var dataPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "portal-data.json");
            using var server = PortalServer.Start(port, dataPath);
            Console.WriteLine($"Stand-in portal on {server.BaseUrl}/ serving {dataPath}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

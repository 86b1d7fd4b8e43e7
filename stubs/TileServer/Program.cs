// Stand-in for the tile, geocoding and coordinate services that MapLib calls; see Server.cs.
// Usage: mono TileServer.exe <port>
using System;
using System.Threading;

namespace TileServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8123);
            server.Start();
            Console.WriteLine("TileServer listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

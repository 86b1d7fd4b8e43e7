using System.Linq;
using System.Net;

namespace MapLib.Tests
{
    /// <summary>
    /// Starts stubs/TileServer once in this process on a free loopback port and sends every web
    /// request of the library to it as the proxy.
    /// </summary>
    public static class StandIn
    {
        private static TileServer.Server server;

        public static TileServer.Server Start()
        {
            if (server == null)
            {
                server = new TileServer.Server(0);
                server.Start();
            }
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
            return server;
        }

        public static int Count(string part)
        {
            return server.Requests.Count(r => r.Contains(part));
        }
    }
}

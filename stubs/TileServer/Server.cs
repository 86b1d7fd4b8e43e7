// Stand-in for the tile, geocoding and coordinate services that MapLib calls: Google's and Baidu's
// tile hosts, Google's KML geocoder and Baidu's geoconv service. It answers HTTP proxy requests on
// 127.0.0.1, whose request line carries the whole URL, and computes every answer from that URL:
// tiles are drawn for their layer, x, y and zoom; a geocoding query written as "lat,lon" gives that
// place and any other query none (there is no gazetteer); coordinates are converted between
// longitude/latitude and spherical Mercator metres.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TileServer
{
    public class Server
    {
        private const double EarthRadius = 6378137;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly object Drawing = new object();

        private readonly TcpListener listener;
        private readonly List<string> requests = new List<string>();

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started.
        /// </summary>
        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The URL of every request answered so far.
        /// </summary>
        public string[] Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        public void Start()
        {
            listener.Start();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                // A thread of its own, so callers in the same process that hold the pool's threads
                // while they wait for an answer cannot starve the server. A client that goes away
                // mid-answer ends only its own thread.
                Thread serve = new Thread(() =>
                {
                    try { Serve(client); } catch (IOException) { }
                });
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                string host = "";
                string header;
                while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                {
                    if (header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = header.Substring(5).Trim();
                    }
                }
                if (requestLine == null)
                {
                    return;
                }
                string[] parts = requestLine.Split(' ');
                string target = parts.Length > 1 ? parts[1] : "/";
                Uri url;
                if (!Uri.TryCreate(target.StartsWith("http://") ? target : "http://" + host + target, UriKind.Absolute, out url))
                {
                    return;
                }
                lock (requests)
                {
                    requests.Add(url.OriginalString);
                }

                string type;
                byte[] body = Answer(url, out type);
                string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\n"
                    + "Content-Type: " + (body == null ? "text/plain" : type) + "\r\n"
                    + "Content-Length: " + (body == null ? 0 : body.Length) + "\r\n"
                    + "Connection: close\r\nProxy-Connection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null)
                {
                    stream.Write(body, 0, body.Length);
                }
                stream.Flush();
            }
        }

        /// <summary>
        /// The answer for a URL, or null for 404.
        /// </summary>
        private static byte[] Answer(Uri url, out string type)
        {
            type = "image/png";
            Dictionary<string, string> p = Parameters(url.PathAndQuery);
            string host = url.Host.ToLowerInvariant();
            string path = url.AbsolutePath;
            int x, y, z;

            if (Regex.IsMatch(host, @"^mt[0-3]\.google\.cn$") && path.StartsWith("/vt/") && p.ContainsKey("lyrs")
                && Ints(p, "x", "y", "zoom", out x, out y, out z))
            {
                // The code sends 17 minus its level as zoom.
                return Tile(p["lyrs"][0], (17 - z) + "/" + x + "/" + y);
            }
            if (Regex.IsMatch(host, @"^online[0-3]\.map\.bdimg\.com$") && path.StartsWith("/tile/") && Ints(p, "x", "y", "z", out x, out y, out z))
            {
                string styles;
                return Tile(p.TryGetValue("styles", out styles) && styles == "sl" ? 'h' : 'm', z + "/" + x + "/" + y);
            }
            if (Regex.IsMatch(host, @"^shangetu[0-3]\.map\.bdimg\.com$") && path.StartsWith("/it/") && Ints(p, "x", "y", "z", out x, out y, out z))
            {
                return Tile('s', z + "/" + x + "/" + y);
            }
            if (host == "maps.google.com" && path == "/maps" && p.ContainsKey("q"))
            {
                type = "application/vnd.google-earth.kml+xml";
                return Encoding.UTF8.GetBytes(Kml(p["q"]));
            }
            if (host == "api.map.baidu.com" && path.StartsWith("/geoconv/v1"))
            {
                type = "application/json";
                return Encoding.UTF8.GetBytes(Convert(p));
            }
            return null;
        }

        /// <summary>
        /// Pairs of name=value from the path and query, split at / ? &amp; and ;. A Baidu
        /// satellite path starts with "u=x=..".
        /// </summary>
        private static Dictionary<string, string> Parameters(string pathAndQuery)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (string part in pathAndQuery.Split('/', '?', '&', ';'))
            {
                string pair = part.StartsWith("u=") ? part.Substring(2) : part;
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    p[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            return p;
        }

        private static bool Ints(Dictionary<string, string> p, string a, string b, string c, out int x, out int y, out int z)
        {
            x = y = z = 0;
            string sa, sb, sc;
            return p.TryGetValue(a, out sa) && p.TryGetValue(b, out sb) && p.TryGetValue(c, out sc)
                && int.TryParse(sa, out x) && int.TryParse(sb, out y) && int.TryParse(sc, out z);
        }

        /// <summary>
        /// The background colour of a layer: m road map, s satellite, t terrain; the label layer
        /// h has none.
        /// </summary>
        public static Color Background(char layer)
        {
            switch (layer)
            {
                case 's': return Color.FromArgb(46, 74, 38);
                case 't': return Color.FromArgb(222, 214, 186);
                case 'h': return Color.Transparent;
                default: return Color.FromArgb(242, 239, 233);
            }
        }

        /// <summary>
        /// A 256x256 PNG: the layer's background, a border and the tile's text; the label layer is
        /// transparent but for its text.
        /// </summary>
        private static byte[] Tile(char layer, string text)
        {
            // libgdiplus draws text through pango, which crashes when two threads draw at once.
            lock (Drawing)
            using (Bitmap bmp = new Bitmap(256, 256, PixelFormat.Format32bppArgb))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(FontFamily.GenericSansSerif, 14f))
                {
                    g.Clear(Background(layer));
                    if (layer != 'h')
                    {
                        g.DrawRectangle(Pens.Gray, 0, 0, 255, 255);
                    }
                    g.DrawString(text, font, Brushes.Black, 12f, 12f);
                }
                bmp.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        private static string Kml(string query)
        {
            string[] latLon = query.Split(',');
            double lat, lon;
            string placemark = "";
            if (latLon.Length == 2
                && double.TryParse(latLon[0], NumberStyles.Float, Invariant, out lat) && Math.Abs(lat) <= 90
                && double.TryParse(latLon[1], NumberStyles.Float, Invariant, out lon) && Math.Abs(lon) <= 180)
            {
                string la = lat.ToString("R", Invariant), lo = lon.ToString("R", Invariant);
                placemark = "<Placemark><address>" + la + "," + lo + "</address>"
                    + "<Point><coordinates>" + lo + "," + la + ",0</coordinates></Point>"
                    + "<LookAt><longitude>" + lo + "</longitude><latitude>" + la + "</latitude></LookAt></Placemark>";
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><kml xmlns=\"http://earth.google.com/kml/2.0\"><Response><name>"
                + SecurityElement.Escape(query) + "</name>" + placemark + "</Response></kml>";
        }

        /// <summary>
        /// from=5&amp;to=6: longitude and latitude to spherical Mercator metres; from=6&amp;to=5:
        /// the inverse. Anything it cannot read gives status 1.
        /// </summary>
        private static string Convert(Dictionary<string, string> p)
        {
            string coords, from, to;
            double a, b;
            if (!p.TryGetValue("coords", out coords) || !p.TryGetValue("from", out from) || !p.TryGetValue("to", out to))
            {
                return "{\"status\":1}";
            }
            string[] ab = coords.Split(',');
            if (ab.Length != 2 || !double.TryParse(ab[0], NumberStyles.Float, Invariant, out a) || !double.TryParse(ab[1], NumberStyles.Float, Invariant, out b))
            {
                return "{\"status\":1}";
            }
            double x, y;
            if (from == "5" && to == "6" && Math.Abs(b) < 90)
            {
                x = EarthRadius * a * Math.PI / 180;
                y = EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + b * Math.PI / 360));
            }
            else if (from == "6" && to == "5")
            {
                x = a / EarthRadius * 180 / Math.PI;
                y = (2 * Math.Atan(Math.Exp(b / EarthRadius)) - Math.PI / 2) * 180 / Math.PI;
            }
            else
            {
                return "{\"status\":1}";
            }
            return "{\"status\":0,\"result\":[{\"x\":" + x.ToString("R", Invariant) + ",\"y\":" + y.ToString("R", Invariant) + "}]}";
        }
    }
}

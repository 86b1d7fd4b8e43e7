// MapDemo: MapLib's two map views side by side, a list of map tools and a region download.
// Usage: MapDemo.exe [lon lat zoom]; run.sh beside this file starts the stand-in map services first.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GoogleMapLab;
using MapLib.Files;
using MapLib.Sky.Tools;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;

namespace MapDemo
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            double lon = args.Length > 2 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 116.39;
            double lat = args.Length > 2 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 39.91;
            int zoom = args.Length > 2 ? int.Parse(args[2]) : 10;

            // Every folder that the library reads or writes lies under data/ beside the program,
            // and is set before any view or store is made.
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            MapFile.MapFilePath = Path.Combine(data, "files");
            MapFile.DownLoadPath = Path.Combine(data, "download");
            MapFile.MapCachePath = Path.Combine(data, "cache");
            Sky.Map.MapFile = Path.Combine(data, "tiles");
            MapFile.CreatedFile();

            Form form = new Form { Text = "MapDemo", ClientSize = new Size(1230, 555) };
            Panel panel = new Panel { Location = new Point(10, 45), Size = new Size(600, 500) };
            PictureBox picture = new PictureBox { Location = new Point(620, 45), Size = new Size(600, 500) };
            ComboBox tools = new ComboBox { Location = new Point(10, 12), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
            Button download = new Button { Location = new Point(170, 10), Width = 100, Text = "Download" };
            ProgressBar bar = new ProgressBar { Location = new Point(280, 12), Width = 300 };
            Label status = new Label { Location = new Point(620, 15), AutoSize = true };
            form.Controls.AddRange(new Control[] { panel, picture, tools, download, bar, status });

            Sky.Map map = new Sky.Map(panel);
            map.AddLayer(new GoogleMap(GoogleMap.TileType.Normal));
            Maps maps = new Maps(picture);
            maps.ToolChange += (s, e) => picture.Cursor = maps.MapCursor;

            foreach (MapAction action in Enum.GetValues(typeof(MapAction)))
            {
                tools.Items.Add(action);
            }
            tools.SelectedIndexChanged += (s, e) =>
            {
                map.MapTool = (MapAction)tools.SelectedItem;
                maps.MapTool = (MapAction)tools.SelectedItem;
            };
            download.Click += (s, e) => Download(maps, picture, bar, status);
            form.Shown += (s, e) =>
            {
                map.SetCenter(lon, lat, zoom);
                maps.SetCenter(lon, lat, zoom);
                tools.SelectedItem = MapAction.Pan;
            };
            Application.Run(form);
        }

        /// <summary>
        /// Downloads the road map under the picture box, at its zoom and the next one, into
        /// data/download on a worker thread.
        /// </summary>
        private static void Download(Maps maps, PictureBox picture, ProgressBar bar, Label status)
        {
            LonLat topLeft = maps.ScreenPointToLonLat(new Point(0, 0));
            LonLat bottomRight = maps.ScreenPointToLonLat(new Point(picture.Width, picture.Height));
            GMapDownLoader loader = new GMapDownLoader(topLeft.Lon, topLeft.Lat, bottomRight.Lon, bottomRight.Lat,
                maps.Zoom, maps.Zoom + 2, MapFile.DownLoadPath, new List<MapType> { MapType.roadmap });
            loader.SetProgressBar(bar);
            loader.boolStart = true;
            loader.Completed += (s, e) => status.BeginInvoke(new Action(() =>
                status.Text = loader.CompletedNum + " tiles saved in " + Path.Combine(MapFile.DownLoadPath, loader.TaskName)));
            status.Text = "Downloading " + loader.strAllNum + " tiles (" + loader.strDiskSpace + ")";
            new Thread(loader.Start) { IsBackground = true }.Start();
        }
    }
}

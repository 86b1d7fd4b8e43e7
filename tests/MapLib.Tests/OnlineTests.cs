using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GoogleMapLab;
using MapLib.Files;
using MapLib.Sky.Help;
using MapLib.Sky.Tools;
using Sky;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;
using Xunit;

namespace MapLib.Tests
{
    public class OnlineTests
    {
        private static readonly LonLat Beijing = SkyMapTests.Beijing;

        private static int Requests
        {
            get { return StandIn.Start().Requests.Length; }
        }

        [Fact]
        public void MissingSkyTilesAreFetchedSavedAndThenReadFromDisk()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                Panel panel, second;
                GoogleMap layer = new GoogleMap(GoogleMap.TileType.Normal);
                SkyMapTests.ShowMap(layer, new Size(600, 400), 10, out panel);
                Assert.True(TestForms.Pump(() => layer.Grid.Values.All(c => c.ImageBox.Image != null)));
                Assert.Equal(15, Directory.GetFiles(Path.Combine(Map.MapFile, "10"), "10_*.gif").Length);
                Color road = TileServer.Server.Background('m');
                Assert.All(layer.Grid.Values, c => Assert.Equal(road.ToArgb(), ((Bitmap)c.ImageBox.Image).GetPixel(200, 200).ToArgb()));

                int requests = Requests;
                GoogleMap layer2 = new GoogleMap(GoogleMap.TileType.Normal);
                SkyMapTests.ShowMap(layer2, new Size(600, 400), 10, out second);
                Assert.All(layer2.Grid.Values, c => Assert.NotNull(c.ImageBox.Image));
                Assert.Equal(requests, Requests);
                panel.FindForm().Close();
                second.FindForm().Close();
            }
        }

        private static Maps ShowMaps(out PictureBox box)
        {
            box = new PictureBox { Size = new Size(600, 400) };
            TestForms.Show(box);
            return new Maps(box);
        }

        /// <summary>
        /// Waits, as a user would, until every tile of the view is drawn and stored, so that no
        /// download is left running.
        /// </summary>
        private static void Settle(Maps maps)
        {
            Assert.True(TestForms.Pump(() => maps.TileGrid.Values.All(t => t.Img != null && maps.MapDB.Contains(t.Row, t.Col, t.Zoom))));
            TestForms.Pump(() => false, 300);
        }

        [Fact]
        public void MapsViewFetchesStoresAndRereadsTiles()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                PictureBox box;
                Maps maps = ShowMaps(out box);
                ProgressBar bar = new ProgressBar();
                box.Parent.Controls.Add(bar);
                int loads = 0;
                maps.Load += (s, e) => loads++;
                maps.SetProgressBar(bar);

                maps.SetCenter(Beijing.Lon, Beijing.Lat, 10);
                Assert.True(TestForms.Pump(() => loads == 1));
                Settle(maps);
                Assert.Equal(15, maps.TileGrid.Count);
                Assert.Same(maps.resultImg, box.Image);
                Assert.True(File.Exists(Path.Combine(MapFile.MapCachePath, "roadmap.db")));

                int requests = Requests;
                PictureBox box2;
                Maps again = ShowMaps(out box2);
                // A new view takes a centre before it has one.
                again.LgCenter = Beijing;
                again.SetCenter(Beijing.Lon, Beijing.Lat, 10);
                Assert.All(again.TileGrid.Values, t => Assert.NotNull(t.Img));
                Assert.NotNull(box2.Image);
                Assert.Equal(requests, Requests);

                // Satellite tiles are the imagery with the label layer over it, kept in their own store.
                int labels = StandIn.Count("lyrs=h@");
                maps.Maptype = MapType.satellite;
                maps.LoadMap();
                Settle(maps);
                Assert.Equal(labels + 15, StandIn.Count("lyrs=h@"));
                Assert.True(new SaveMap(Path.Combine(MapFile.MapCachePath, "satellite.db")).Contains(maps.TileGrid.Values.First().Row, maps.TileGrid.Values.First().Col, 10));
                Assert.Equal(2, loads);

                int before = Requests;
                maps.Updata(Beijing, Beijing);
                Assert.Equal(before + 2, Requests);
                Settle(maps);

                // With the Baidu flag set, Baidu satellite tiles come from Baidu's hosts.
                GMapDownLoader.IsBaiduMap = true;
                try
                {
                    int baidu = StandIn.Count("map.bdimg.com/it/u=x=");
                    maps.Maptype = MapType.baidusatemap;
                    maps.LoadMap();
                    Settle(maps);
                    Assert.Equal(baidu + 15, StandIn.Count("map.bdimg.com/it/u=x="));
                }
                finally
                {
                    GMapDownLoader.IsBaiduMap = false;
                }
            }
        }

        [Fact]
        public void MapsMouseToolsPanZoomAndGoBackToPan()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                PictureBox box;
                Maps maps = ShowMaps(out box);
                int changes = 0;
                maps.ToolChange += (s, e) => changes++;
                maps.SetCenter(Beijing.Lon, Beijing.Lat, 10);
                Settle(maps);

                maps.MapTool = MapAction.Pan;
                Assert.Equal(1, changes);
                Assert.NotEqual(Cursors.Arrow, maps.MapCursor);
                Assert.Equal(new Size(32, 32), maps.MapCursor.Size);
                Pixel pressed = maps.ScreenPointToProjectPixelPoint(new Point(100, 100));
                Mouse.Down(box, 100, 100);
                Mouse.Up(box, 160, 130);
                Pixel released = maps.ScreenPointToProjectPixelPoint(new Point(160, 130));
                Assert.Equal(new[] { pressed.X, pressed.Y }, new[] { released.X, released.Y });
                Settle(maps);

                maps.MapTool = MapAction.ZoomIn;
                LonLat point = maps.ScreenPointToLonLat(new Point(450, 250));
                Mouse.Click(box, 450, 250);
                Assert.Equal(11, maps.Zoom);
                Settle(maps);
                SkyMapTests.AssertNear(point, maps.ScreenPointToLonLat(new Point(300, 200)), 11);
                maps.MapTool = MapAction.ZoomOut;
                point = maps.ScreenPointToLonLat(new Point(150, 150));
                Mouse.Click(box, 150, 150);
                Assert.Equal(10, maps.Zoom);
                SkyMapTests.AssertNear(point, maps.ScreenPointToLonLat(new Point(300, 200)), 10);
                Settle(maps);

                // A box a quarter of the view each way zooms in two levels about its middle.
                maps.MapTool = MapAction.MoveZoomIn;
                point = maps.ScreenPointToLonLat(new Point(175, 150));
                Mouse.Down(box, 100, 100);
                Mouse.Move(box, 200, 170);
                Mouse.Up(box, 250, 200);
                Assert.Equal(12, maps.Zoom);
                Settle(maps);
                SkyMapTests.AssertNear(point, maps.LgCenter, 10);
                maps.MapTool = MapAction.MoveZoomOut;
                Mouse.Down(box, 300, 200);
                Mouse.Up(box, 320, 220);
                Assert.Equal(9, maps.Zoom);
                Settle(maps);
                maps.MapTool = MapAction.MoveZoomIn;
                Mouse.Down(box, 100, 50);
                Mouse.Up(box, 500, 350);
                Assert.Equal(10, maps.Zoom);

                int changed = changes;
                Mouse.Down(box, 50, 50, MouseButtons.Right);
                Mouse.Down(box, 50, 50, MouseButtons.Right);
                Assert.Equal(MapAction.Pan, maps.MapTool);
                Assert.Equal(changed + 1, changes);

                Point screen = maps.LonLatToScreenPoint(maps.ScreenPointToLonLat(new Point(123, 77)));
                Assert.InRange(screen.X, 122, 124);
                Assert.InRange(screen.Y, 76, 78);
                maps.DrawingPoint(100, 100, 16, Color.Red);
                Settle(maps);
            }
        }

        private static GMapDownLoader Download(string save, string name, List<MapType> types, List<string> completed)
        {
            GMapDownLoader loader = new GMapDownLoader(116.40, 40.00, 116.45, 39.95, 10, 12, save, types);
            loader.TaskName = name;
            loader.boolStart = true;
            loader.Completed += (s, e) => completed.Add(name);
            loader.Start();
            return loader;
        }

        [Fact]
        public void RegionDownloadWritesTheTaskAndKeepsTheSharedStoreInStep()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                string save = dirs.PathOf("tasks");
                Directory.CreateDirectory(save);
                List<string> completed = new List<string>();
                int requests = Requests;
                GMapDownLoader loader = Download(save, "Beijing", new List<MapType> { MapType.roadmap, MapType.satellite }, completed);

                // The snapped right and bottom edges fall on the next tile, which is taken too: 2 by 2
                // tiles at level 10 and 4 by 4 at level 11.
                Assert.Equal(new[] { 20, 40 }, new[] { loader.TaskNum, loader.AllNum });
                Assert.Equal("40", loader.strAllNum);
                Assert.Equal("1280KB", loader.strDiskSpace);
                Assert.Equal(2, completed.Count);
                Assert.Equal(requests + 60, Requests);

                string[] log = File.ReadAllLines(Path.Combine(save, "Beijing.dat"));
                Assert.Equal(4, log.Length);
                Assert.StartsWith("TaskInfo," + save + ",Beijing,", log[0]);
                Assert.Equal("TaskType,roadmap,satellite,", log[1]);
                Assert.EndsWith(",roadmap,", log[2]);
                Assert.EndsWith(",roadmap,satellite,", log[3]);
                Assert.Equal(log, File.ReadAllLines(Path.Combine(Application.StartupPath, "LastSave.dat")));

                foreach (string type in new[] { "roadmap", "satellite" })
                {
                    string folder = Path.Combine(save, "Beijing", type);
                    Assert.True(File.Exists(Path.Combine(folder, type + ".db")));
                    Assert.True(new FileInfo(Path.Combine(folder, type + ".GCPS")).Length > 0);
                    Assert.Equal("1", File.ReadAllLines(Path.Combine(folder, type + ".GCP"))[0]);
                    Assert.True(File.Exists(Path.Combine(folder, "1", "387", "10_843_387.jpg")));
                    Assert.Equal(16, Directory.GetFiles(Path.Combine(folder, "0"), "11_*.jpg", SearchOption.AllDirectories).Length);
                }

                SaveMap shared = new SaveMap(Path.Combine(MapFile.MapCachePath, "roadmap.db"));
                Assert.False(shared.Contains(843, 387, 10));
                requests = Requests;
                Download(save, "Beijing", new List<MapType> { MapType.roadmap }, completed);
                Assert.Equal(requests, Requests);
                Assert.True(shared.Contains(843, 387, 10));
                Assert.True(shared.Contains(1687, 775, 11));

                // Dispose stops the task before its next type.
                GMapDownLoader stopped = new GMapDownLoader(116.40, 40.00, 116.45, 39.95, 10, 11, save, new List<MapType> { MapType.terrain, MapType.location });
                stopped.TaskName = "Stopped";
                stopped.boolStart = true;
                stopped.Completed += (s, e) => { completed.Add("Stopped"); stopped.Dispose(); };
                stopped.Start();
                Assert.Equal(1, completed.Count(c => c == "Stopped"));
                Assert.False(Directory.Exists(Path.Combine(save, "Stopped", "location")));

                // The second type of a task writes the same .GCPS as a task of that type alone.
                Download(save, "Satellite", new List<MapType> { MapType.satellite }, completed);
                Assert.Equal(File.ReadAllBytes(Path.Combine(save, "Satellite", "satellite", "satellite.GCPS")),
                    File.ReadAllBytes(Path.Combine(save, "Beijing", "satellite", "satellite.GCPS")));
            }
        }

        [Fact]
        public void ResumedTaskRunsFromItsOwnStoreWithoutFetching()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                string save = dirs.PathOf("tasks");
                Directory.CreateDirectory(save);
                List<string> completed = new List<string>();
                Download(save, "Resume", new List<MapType> { MapType.terrain }, completed);
                int requests = Requests;

                GMapDownLoader resumed = new GMapDownLoader(new FileTask(Path.Combine(save, "Resume.dat")));
                resumed.boolStart = true;
                resumed.Completed += (s, e) => completed.Add("resumed");
                resumed.Start();

                Assert.Equal(new[] { "Resume", "resumed" }, completed);
                Assert.Equal(requests, Requests);
                Assert.Equal(20, resumed.TaskNum);
                Assert.EndsWith(",terrain,", File.ReadAllLines(Path.Combine(save, "Resume.dat")).Last());
            }
        }

        [Fact]
        public void BaiduRegionDownloadConvertsCornersAndFetchesTiles()
        {
            StandIn.Start();
            using (TestFolders dirs = new TestFolders())
            {
                try
                {
                    string save = dirs.PathOf("tasks");
                    Directory.CreateDirectory(save);
                    int conversions = StandIn.Count("api.map.baidu.com/geoconv");
                    GMapDownLoader loader = new GMapDownLoader(116.40, 39.95, 116.45, 39.90, 10, 11, save, new List<MapType> { MapType.baidumap });
                    Assert.True(GMapDownLoader.IsBaiduMap);
                    Assert.Equal(conversions + 4, StandIn.Count("api.map.baidu.com/geoconv"));
                    Assert.Equal(5, loader.TaskNum);

                    int completed = 0;
                    loader.TaskName = "Baidu";
                    loader.boolStart = true;
                    loader.Completed += (s, e) => completed++;
                    int tiles = StandIn.Count("map.bdimg.com/tile/");
                    loader.Start();

                    Assert.Equal(1, completed);
                    Assert.Equal(tiles + 5, StandIn.Count("map.bdimg.com/tile/"));
                    string folder = Path.Combine(save, "Baidu", "baidumap");
                    Assert.True(File.Exists(Path.Combine(folder, "1", "74", "10_197_74.jpg")));
                    Assert.Equal(4, Directory.GetFiles(Path.Combine(folder, "0"), "11_*.jpg", SearchOption.AllDirectories).Length);
                    Assert.True(File.Exists(Path.Combine(folder, "baidumap.GCPS")));
                    Assert.True(File.Exists(Path.Combine(folder, "baidumap.GCP")));
                    Assert.EndsWith(",baidumap,", File.ReadAllLines(Path.Combine(save, "Baidu.dat")).Last());

                    // A corner that the service cannot convert, such as the pole, is retried ten
                    // times, then the task is refused.
                    conversions = StandIn.Count("api.map.baidu.com/geoconv");
                    Assert.Throws<System.Exception>(() => new GMapDownLoader(116.40, 90, 116.45, 39.90, 10, 11, save, new List<MapType> { MapType.baidumap }));
                    Assert.Equal(conversions + 12, StandIn.Count("api.map.baidu.com/geoconv"));
                }
                finally
                {
                    GMapDownLoader.IsBaiduMap = false;
                }
            }
        }

        [Fact]
        public void GeocoderReadsTheAnswerForALatLonQuery()
        {
            StandIn.Start();
            GoogleGeocoder geocoder = new GoogleGeocoder();
            geocoder.seekCoords("39.91,116.39");
            geocoder.getCoords(0);
            Assert.Equal(39.91, geocoder.latitude);
            Assert.Equal(116.39, geocoder.longitude);
            Assert.Equal("116.39,39.91,0", geocoder.coordinates[0].InnerText);

            geocoder.seekCoords("");
            geocoder.seekCoords("Beijing");
            Assert.Equal(0, geocoder.longitudes.Count);
            geocoder.getCoords(0);
            Assert.Equal(39.91, geocoder.latitude);
        }
    }
}

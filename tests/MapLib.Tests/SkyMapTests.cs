using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MapLib.Sky.Tools;
using Sky;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;
using Sky.Tiles;
using Xunit;

namespace MapLib.Tests
{
    public class SkyMapTests
    {
        internal static readonly LonLat Beijing = new LonLat(116.39, 39.91);

        internal static int Colour(int x, int y, int zoom)
        {
            return Color.FromArgb(255, x % 256, y % 256, zoom * 10).ToArgb();
        }

        /// <summary>
        /// Puts tiles of edge 'size', coloured by their x, y and zoom, around the centre into
        /// folder as name(zoom, x, y).
        /// </summary>
        internal static void PutTiles(string folder, int zoom, LonLat centre, int radius, int size, System.Func<int, int, string> name)
        {
            Pixel p = Utils.LonlatToProjectPixelPoint(centre, zoom);
            Directory.CreateDirectory(folder);
            for (int x = p.X / size - radius; x <= p.X / size + radius; x++)
            {
                for (int y = p.Y / size - radius; y <= p.Y / size + radius; y++)
                {
                    using (Bitmap tile = SaveMapTests.Plain(Color.FromArgb(Colour(x, y, zoom)), size))
                    {
                        tile.Save(Path.Combine(folder, name(x, y)), ImageFormat.Png);
                    }
                }
            }
        }

        internal static void PutSkyTiles(int zoom, LonLat centre, int radius)
        {
            PutTiles(Path.Combine(Map.MapFile, zoom.ToString()), zoom, centre, radius, 256, (x, y) => zoom + "_" + x + "_" + y + ".gif");
        }

        /// <summary>
        /// Every cell has its own tile's image and sits where the layer centre falls mid-panel.
        /// </summary>
        internal static void AssertLaidOut(GoogleMap layer, int tiles, int size = 256)
        {
            Assert.Equal(tiles, layer.Grid.Count);
            Assert.Equal(tiles, layer.TileContainer.Controls.Count);
            foreach (GoogleTile cell in layer.Grid.Values)
            {
                Assert.NotNull(cell.ImageBox.Image);
                Assert.Equal(layer.Width / 2 - layer.ProjectPixelCenter.X + cell.Row * size, cell.ImageBox.Left);
                Assert.Equal(layer.Height / 2 - layer.ProjectPixelCenter.Y + cell.Col * size, cell.ImageBox.Top);
                Assert.Equal(Colour(cell.Row, cell.Col, layer.Zoom), ((Bitmap)cell.ImageBox.Image).GetPixel(5, 5).ToArgb());
            }
        }

        /// <summary>
        /// A shown panel of the given size holding a Sky.Map with one layer, centred on Beijing.
        /// </summary>
        internal static Map ShowMap(GoogleMap layer, Size size, int zoom, out Panel panel)
        {
            panel = new Panel { Size = size };
            TestForms.Show(panel);
            Map map = new Map(panel);
            map.AddLayer(layer);
            map.SetCenter(Beijing.Lon, Beijing.Lat, zoom);
            return map;
        }

        internal static void AssertNear(LonLat expected, LonLat actual, int zoom)
        {
            double pixel = 360.0 / (256 << zoom);
            Assert.InRange(actual.Lon, expected.Lon - pixel, expected.Lon + pixel);
            Assert.InRange(actual.Lat, expected.Lat - pixel, expected.Lat + pixel);
        }

        [Fact]
        public void TilesOnDiskAreShownAroundTheCentre()
        {
            using (TestFolders dirs = new TestFolders())
            {
                PutSkyTiles(10, Beijing, 4);
                PutSkyTiles(11, Beijing, 5);
                Panel panel;
                GoogleMap layer = new GoogleMap(GoogleMap.TileType.Normal);
                Map map = ShowMap(layer, new Size(600, 400), 10, out panel);
                AssertLaidOut(layer, 15);
                AssertNear(Beijing, map.ScreenPointToLonLat(new Point(300, 200)), 10);

                map.Pan(200, -100);
                AssertLaidOut(layer, 15);
                map.ZoomTo(11);
                Assert.Equal(11, map.Zoom);
                AssertLaidOut(layer, 15);

                List<string> cells = layer.Grid.Keys.ToList();
                map.SetCenter(Beijing.Lon, Beijing.Lat, 3);
                map.ZoomTo(18);
                Assert.Equal(11, layer.Zoom);
                Assert.Equal(cells, layer.Grid.Keys.ToList());

                // The pixel form takes its centre at the zoom it is given.
                Pixel at10 = Utils.LonlatToProjectPixelPoint(Beijing, 10);
                layer.SetCenter(at10.X, at10.Y, 10);
                AssertNear(Beijing, layer.GetCenter(), 10);

                // A narrower panel keeps the same map point in its middle.
                Pixel centre = layer.ScreenPointToProjectPixelPoint(new Point(300, 200));
                panel.Width = 400;
                Pixel after = layer.ScreenPointToProjectPixelPoint(new Point(200, 200));
                Assert.Equal(new[] { centre.X, centre.Y }, new[] { after.X, after.Y });
                panel.FindForm().Close();
            }
        }

        [Fact]
        public void ToolsPanByTheDragAndZoomAboutThePressedPoint()
        {
            using (TestFolders dirs = new TestFolders())
            {
                for (int zoom = 9; zoom <= 11; zoom++) PutSkyTiles(zoom, Beijing, 4);
                Panel panel;
                GoogleMap layer = new GoogleMap(GoogleMap.TileType.Normal);
                Map map = ShowMap(layer, new Size(600, 400), 10, out panel);
                Assert.IsType<global::Sky.Tools.Pan>(map.CurTool);

                map.MapTool = MapAction.Pan;
                Pixel pressed = layer.ScreenPointToProjectPixelPoint(new Point(100, 100));
                Mouse.Down(panel, 100, 100);
                Mouse.Up(panel, 160, 130);
                Pixel released = layer.ScreenPointToProjectPixelPoint(new Point(160, 130));
                Assert.Equal(new[] { pressed.X, pressed.Y }, new[] { released.X, released.Y });
                AssertLaidOut(layer, 15);

                // Mono gives a press over a tile box in the box's own coordinates.
                Point at = panel.PointToScreen(new Point(200, 150));
                PictureBox box = layer.Grid.Values.Select(c => c.ImageBox)
                    .First(b => b.RectangleToScreen(b.ClientRectangle).Contains(at));
                pressed = layer.ScreenPointToProjectPixelPoint(new Point(200, 150));
                Mouse.Down(panel, 200, 150, MouseButtons.Left, box);
                Mouse.Up(panel, 150, 170);
                released = layer.ScreenPointToProjectPixelPoint(new Point(150, 170));
                Assert.Equal(new[] { pressed.X, pressed.Y }, new[] { released.X, released.Y });

                map.MapTool = MapAction.ZoomIn;
                LonLat point = map.ScreenPointToLonLat(new Point(450, 250));
                Mouse.Click(panel, 450, 250);
                Assert.Equal(11, map.Zoom);
                AssertNear(point, map.ScreenPointToLonLat(new Point(300, 200)), 11);

                map.MapTool = MapAction.ZoomOut;
                point = map.ScreenPointToLonLat(new Point(150, 150));
                Mouse.Click(panel, 150, 150);
                Assert.Equal(10, map.Zoom);
                AssertNear(point, map.ScreenPointToLonLat(new Point(300, 200)), 10);
                AssertLaidOut(layer, 15);

                // Select and the rectangle tool draw without moving the map.
                map.MapTool = MapAction.Select;
                Pixel centre = layer.ProjectPixelCenter;
                int x = centre.X, y = centre.Y;
                Mouse.Down(panel, 10, 10);
                Mouse.Up(panel, 80, 60);
                map.CurTool = new global::Sky.Tools.DrawRetangle();
                Mouse.Down(panel, 80, 60);
                Mouse.Up(panel, 10, 10);
                Assert.Equal(new[] { x, y }, new[] { layer.ProjectPixelCenter.X, layer.ProjectPixelCenter.Y });
                Assert.Equal(panel.Size, map.TempLayer.Size);
                Assert.False(map.TempLayer.Enabled);
                panel.FindForm().Close();
            }
        }
    }
}

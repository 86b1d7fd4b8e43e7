/*
 * Exercises the tile-file tools: packing a zoom folder into index and data files, cutting
 * 256-pixel tiles into sixteen 64-pixel ones, the hashed tile cache, and the single-colour checks.
 * Most tests work under a fresh TestFolders root. Fixed drive paths are served by folders named
 * "D:" and "E:" in the current directory. Work that reports through a progress bar is waited on by
 * pumping the UI thread until the bar shows every file done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sky;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;
using Xunit;

namespace MapLib.Tests
{
    public class TileFileTests
    {
        /// <summary>
        /// Copies the file into memory first, so the bitmap doesn't hold the file open while the
        /// test reads it.
        /// </summary>
        private static Bitmap Load(string file)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(file)));
        }

        [Fact]
        public void PackedOfflineTilesAreShownByTheMinLayer()
        {
            using (TestFolders dirs = new TestFolders())
            {
                string png = dirs.PathOf("png");
                SkyMapTests.PutTiles(Path.Combine(png, "12"), 12, SkyMapTests.Beijing, 4, 64, (x, y) => x + "_" + y + ".png");
                // The loader reads the fixed D:\offline\Min, served by a D: folder here.
                string cwd = Environment.CurrentDirectory;
                string packed = Path.Combine(cwd, "D:", "offline", "Min");
                // Removes a packed tree left by an earlier run, so the index holds only this run's
                // tiles.
                if (Directory.Exists(Path.Combine(cwd, "D:"))) Directory.Delete(Path.Combine(cwd, "D:"), true);

                new GMapOffLineDataXYMaker(png, packed, "beijing", new[] { "12" }, 0, 0, 0, 0).Start();

                string[] index = File.ReadAllLines(Path.Combine(packed, "12", "beijing.idx"));
                // The index must have exactly 81 lines, one per packed tile.
                Assert.Equal(81, index.Length);
                long data = new FileInfo(Path.Combine(packed, "12", "beijing.dat")).Length;
                string[] last = index.Last().Split(':', ';');
                // The second and third fields of the last entry must add up to the data file's
                // length, so the last record ends exactly at the end of the file.
                Assert.Equal(data, long.Parse(last[1]) + long.Parse(last[2]));

                string link = "D:\\offline\\Min\\12";
                if (File.Exists(link)) File.Delete(link);
                // Makes a symbolic link whose name is the literal backslash path, so the layer's
                // lookup of that path finds the packed zoom-12 folder.
                Process.Start(new ProcessStartInfo("ln", "-s D:/offline/Min/12 \"" + link + "\"") { UseShellExecute = false, WorkingDirectory = cwd }).WaitForExit();

                Panel panel;
                GoogleMap layer = new GoogleMap(GoogleMap.TileType.Min);
                SkyMapTests.ShowMap(layer, new Size(256, 192), 12, out panel);
                SkyMapTests.AssertLaidOut(layer, 35, 64);
                // Closing the form releases the shown panel before the folders are deleted.
                panel.FindForm().Close();
            }
        }

        [Fact]
        public void SplitterCutsSixteenNamedTilesAndReducesGifColours()
        {
            using (TestFolders dirs = new TestFolders())
            {
                string source = dirs.PathOf("source");
                string save = dirs.PathOf("split");
                Directory.CreateDirectory(source);
                using (Bitmap tile = new Bitmap(256, 256))
                {
                    for (int x = 0; x < 256; x++)
                        for (int y = 0; y < 256; y++)
                            tile.SetPixel(x, y, Color.FromArgb(x, y, (x * 7 + y * 3) % 256));
                    tile.Save(Path.Combine(source, "3_5.png"), ImageFormat.Png);
                }
                ProgressBar bar = new ProgressBar();
                Form form = TestForms.Show(bar);
                GTileSpliter spliter = new GTileSpliter(source, save);
                spliter.DestFormat = "gif";
                spliter.SetProgressBar(bar);
                spliter.Start();
                // A maximum and value of 1 mean that the one source file has been split.
                Assert.True(TestForms.Pump(() => bar.Maximum == 1 && bar.Value == 1));

                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        // Source tile 3_5 splits into columns 12 to 15 and rows 20 to 23, which is
                        // 3*4+i and 5*4+j. For example, i=1 and j=2 give 13_22.
                        string name = (12 + i) + "_" + (20 + j);
                        // The tile path uses backslashes, which are turned into separators this
                        // file system accepts.
                        string folder = Utils.GetTilePath((12 + i).ToString(), (20 + j).ToString()).Replace('\\', '/');
                        using (Bitmap cut = Load(Path.Combine(save, folder, name + ".gif")))
                        {
                            Assert.Equal(new Size(64, 64), cut.Size);
                            HashSet<int> colours = new HashSet<int>();
                            for (int x = 0; x < 64; x++)
                                for (int y = 0; y < 64; y++)
                                    colours.Add(cut.GetPixel(x, y).ToArgb());
                            // The GIF must still show several colours but at most 255, which
                            // proves the palette was reduced without flattening the image.
                            Assert.InRange(colours.Count, 2, 255);
                            Color corner = cut.GetPixel(10, 20);
                            // Pixel (10,20) of piece (i,j) comes from source pixel (i*64+10,
                            // j*64+20). For i=1 and j=2 that expects red near 74 and green near
                            // 148, within 24 either way to allow for palette loss.
                            Assert.InRange(corner.R, i * 64 + 10 - 24, i * 64 + 10 + 24);
                            Assert.InRange(corner.G, j * 64 + 20 - 24, j * 64 + 20 + 24);
                        }
                    }
                }
                form.Close();
            }
        }

        [Fact]
        public void RenamedSplitNumbersTilesAcrossFilesAndStepsOncePerFile()
        {
            using (TestFolders dirs = new TestFolders())
            {
                string source = dirs.PathOf("source");
                string save = dirs.PathOf("split");
                SkyMapTests.PutTiles(source, 1, new LonLat(0, 0), 0, 256, (x, y) => x + "_" + y + ".png");
                // Adds a second source file, so the numbering has to continue from one file into
                // the next.
                File.Copy(Path.Combine(source, "1_1.png"), Path.Combine(source, "0_0.png"));
                ProgressBar bar = new ProgressBar();
                Form form = TestForms.Show(bar);
                GTileSpliter spliter = new GTileSpliter(source, save);
                spliter.ReNameed = true;
                spliter.SetProgressBar(bar);
                spliter.Start();
                // Two files mean two steps: the bar should end at 2 of 2, not at 32.
                Assert.True(TestForms.Pump(() => bar.Maximum == 2 && bar.Value == 2));

                Assert.Equal(32, spliter.num);
                // Sixteen pieces from each of two files gives the names 0 to 31, written directly
                // into the save folder.
                Assert.Equal(Enumerable.Range(0, 32).Select(n => n + ".png").OrderBy(n => n),
                    Directory.GetFiles(save).Select(Path.GetFileName).OrderBy(n => n));
                form.Close();
            }
        }

        [Fact]
        public void HashedCacheFileKeepsTilesAcrossReopenAndIsParsed()
        {
            string e = Path.Combine(Environment.CurrentDirectory, "E:");
            // Any open cache instance is closed first, so the next GetInstance opens the files in
            // the fresh E: folder.
            if (MapCache.IsWorking) MapCache.GetInstance().Close();
            if (Directory.Exists(e)) Directory.Delete(e, true);
            Directory.CreateDirectory(e);
            byte[] red = SaveMapTests.Png(Color.Red, 16);
            byte[] blue = SaveMapTests.Png(Color.Blue, 16);

            MapCache cache = MapCache.GetInstance();
            Assert.True(MapCache.IsWorking);
            cache.SaveImage(1, 2, 5, red);
            cache.SaveImage(2, 1, 5, blue);
            Assert.Equal(red, cache.GetImageBytes(1, 2, 5));
            // Two tiles of one zoom that start their search at the same slot keep their own bytes.
            cache.SaveImage(10, 13, 5, red);
            // The slot already holds the red tile, yet a lookup for the other key must still find
            // nothing.
            Assert.Null(cache.GetImageBytes(17, 10, 5));
            // The large record's final byte is set, so a truncated read would fail the comparison.
            byte[] big = new byte[40000];
            big[39999] = 7;
            cache.SaveImage(17, 10, 5, big);
            Assert.Equal(big, cache.GetImageBytes(17, 10, 5));
            // A key that was never saved gives null from the index lookup, the byte read and the
            // image read.
            Assert.Null(cache.FindImageIndex(7, 7, 7));
            Assert.Null(cache.GetImageBytes(7, 7, 7));
            Assert.Null(cache.GetImage(7, 7, 7));
            cache.Close();
            Assert.False(MapCache.IsWorking);

            // Reopening reads the same files, so tiles saved before Close must still be there.
            cache = MapCache.GetInstance();
            Assert.Equal(blue, cache.GetImageBytes(2, 1, 5));
            using (Image image = cache.GetImage(1, 2, 5))
            {
                Assert.Equal(Color.Red.ToArgb(), MapCache.GetSingleColor(image).ToArgb());
            }

            CacheFileParse parse = new CacheFileParse("E:\\test.index", "E:\\test.dat", MapCache.prime);
            // Four tiles were stored: (1,2), (2,1), (10,13) and (17,10). Parsing the files
            // directly does not leave the cache open.
            Assert.Equal(4, parse.Parse().Count);
            Assert.False(MapCache.IsWorking);
            Assert.StartsWith("总图片数:4 ;", parse.ReportText);

            // Clearing lets go of the files first. (Mono's File.Delete does not map the fixed
            // E:\ names, so the files themselves stay here.)
            MapCache.GetInstance().ClearCache();
            Assert.False(MapCache.IsWorking);
        }

        [Fact]
        public void SingleColourChecksAndParseOfGifFolders()
        {
            using (TestFolders dirs = new TestFolders())
            {
                Color c;
                Bitmap mixed = SaveMapTests.Plain(Color.Green, 8);
                Assert.True(MapCache.IsSingleColor(mixed, out c));
                Assert.Equal(Color.Green.ToArgb(), c.ToArgb());
                // Changing one corner pixel is enough to make the bitmap mixed, and GetSingleColor
                // then returns Color.Empty.
                mixed.SetPixel(7, 7, Color.Red);
                Assert.False(MapCache.IsSingleColor(mixed, out c));
                Assert.Equal(Color.Empty, MapCache.GetSingleColor(mixed));

                // Lays out zoom folder 5 with a subfolder and an x_y GIF for StartParse to walk.
                // The test passes as long as StartParse throws nothing.
                string gifs = Path.Combine(dirs.PathOf("data"), "5", "123");
                Directory.CreateDirectory(gifs);
                mixed.Save(Path.Combine(gifs, "1_2.gif"), ImageFormat.Gif);
                new GMapOffLineDataXYMaker(dirs.PathOf("data"), dirs.PathOf("save"), "x", new[] { "5" }, 0, 0, 0, 0).StartParse();
            }
        }
    }
}

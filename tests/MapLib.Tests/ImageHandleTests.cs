using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MapLib.Sky.Help;
using Xunit;

namespace MapLib.Tests
{
    public class ImageHandleTests
    {
        [Fact]
        public void FileFormsWriteANewFileOrRewriteTheSource()
        {
            using (TestFolders dirs = new TestFolders())
            {
                string source = dirs.PathOf("tile.png");
                string mark = dirs.PathOf("mark.png");
                SaveMapTests.Plain(Color.Black, 64).Save(source, ImageFormat.Png);
                using (Bitmap m = SaveMapTests.Plain(Color.Red, 16))
                {
                    // The pure green pixel is keyed out, so the black tile shows through at (8,
                    // 8).
                    m.SetPixel(0, 0, Color.FromArgb(255, 0, 255, 0));
                    m.Save(mark, ImageFormat.Png);
                }
                string err;

                // Both files may be held open by another reader.
                using (File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (File.Open(mark, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // With false, the result goes to a new file named after the source with
                    // "_new".
                    Assert.True(ImageHandle.DrawImages(source, mark, 1f, new Point(8, 8), false, out err), err);
                }
                using (Bitmap result = new Bitmap(dirs.PathOf("tile_new.png")))
                {
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(8, 8).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(9, 9).ToArgb());
                    // The 16-pixel mark placed at (8, 8) covers pixels 8 to 23 only.
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(30, 30).ToArgb());
                }

                Assert.True(ImageHandle.DrawWords(source, "MapLib", 1f, new Point(32, 20), true, out err), err);
                // True rewrites the source, so still just tile.png and tile_new.png.
                Assert.Equal(2, Directory.GetFiles(dirs.Root, "tile*").Length);
                using (Bitmap result = new Bitmap(source))
                {
                    Assert.True(HasColour(result, c => c.R > 128 && c.G > 128 && c.B > 128));
                }
            }
        }

        [Fact]
        public void FileFormsReportAMissingFileOrANameThatIsNoImage()
        {
            using (TestFolders dirs = new TestFolders())
            {
                string err;
                Assert.False(ImageHandle.DrawWords(dirs.PathOf("none.png"), "x", 1f, Point.Empty, false, out err));
                // The error texts are compared exactly, so changing a message breaks these checks.
                Assert.Equal("文件不存在！", err);
                string text = dirs.PathOf("notes.txt");
                File.WriteAllText(text, "x");
                Assert.False(ImageHandle.DrawImages(text, text, 1f, Point.Empty, false, out err));
                Assert.Equal("不是图片文件！", err);
            }
        }

        [Fact]
        public void InMemoryFormsBlendAndKeyOutPureGreen()
        {
            Bitmap photo = SaveMapTests.Plain(Color.White, 32);
            Bitmap copy = SaveMapTests.Plain(Color.Blue, 8);
            copy.SetPixel(0, 0, Color.FromArgb(255, 0, 255, 0));
            Bitmap result = (Bitmap)ImageHandle.DrawImages(photo, copy, 0.5f, new Point(4, 4));
            Assert.Equal(Color.White.ToArgb(), result.GetPixel(4, 4).ToArgb());
            Color half = result.GetPixel(6, 6);
            // Blue at opacity 0.5 over white gives red near 255 × 0.5 while blue stays full.
            Assert.InRange(half.R, 110, 145);
            Assert.True(half.B > 250);
            Assert.Equal(Color.White.ToArgb(), result.GetPixel(20, 20).ToArgb());

            Image words = ImageHandle.DrawWords(SaveMapTests.Plain(Color.Black, 64), "MapLib", 1f, new Point(32, 20));
            Assert.True(HasColour((Bitmap)words, c => c.G > 128 && c.R < 64));
        }

        [Fact]
        public void ResizeStretchesAndCutClipsToTheBitmap()
        {
            Bitmap bmp = SaveMapTests.Plain(Color.Red, 256);
            Bitmap resized = ImageHandle.ResizeImage(bmp, 100, 40);
            Assert.Equal(new Size(100, 40), resized.Size);
            // A zero width gives null instead of throwing.
            Assert.Null(ImageHandle.ResizeImage(bmp, 0, 40));

            Bitmap cut = ImageHandle.Cut(bmp, 200, 10, 100, 20);
            // Starting at x 200, width 100 is clipped to 256 − 200 = 56. The cut is always 24bpp
            // RGB.
            Assert.Equal(new Size(56, 20), cut.Size);
            Assert.Equal(PixelFormat.Format24bppRgb, cut.PixelFormat);
            Assert.Equal(Color.Red.ToArgb(), cut.GetPixel(55, 19).ToArgb());
            // A start on the right edge, or a null bitmap, gives null.
            Assert.Null(ImageHandle.Cut(bmp, 256, 0, 10, 10));
            Assert.Null(ImageHandle.Cut(null, 0, 0, 10, 10));
        }

        private static bool HasColour(Bitmap bmp, System.Func<Color, bool> test)
        {
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (test(bmp.GetPixel(x, y))) return true;
            return false;
        }
    }
}

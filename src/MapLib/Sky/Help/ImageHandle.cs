/*
 * Applies text or image watermarks and does simple resize and crop operations on raster images
 * through System.Drawing. The two path-based overloads read the whole source file into a byte
 * array and decode it from a MemoryStream, so the file is closed before drawing starts. They then
 * draw on the decoded image and save it either over the source path or beside it with a _new
 * suffix, reporting failure through a bool and an error message. The in-memory overloads draw
 * directly onto the Image they are given and return that same instance, or null on any exception.
 * ResizeImage and Cut each return a new Bitmap and do not dispose their input.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MapLib.Sky.Help
{
    /// <summary>
    /// 图片处理类
    /// 在其他线程调用图像时 建议使用MemoryStream方式 而不要用FILE流
    /// </summary>
    public class ImageHandle
    {
        /// <summary>
        /// 给本地图片添加文字水印或图片水印（在图片上写字）
        /// </summary>
        /// <param name="sourcePicture">原图本地路径</param>
        /// <param name="waterWords">写字内容</param>
        /// <param name="position">写字位置</param>
        /// <param name="fRewrite">是否覆盖源图片，反之生成一个以_new结尾的图片</param>
        /// <returns></returns>
        public static bool DrawWords(string sourcePicture, string waterWords, float alpha, Point position, bool fRewrite, out string ErrMsg)
        {

            #region 给本地图片添加文字水印或图片水印
            //定义错误信息
            ErrMsg = string.Empty;
            //判断源文件是否存在
            if (!File.Exists(sourcePicture))
            {
                ErrMsg = "文件不存在！";
                return false;
            }

            //判断是否是图片
            string oldFileExtension = Path.GetExtension(sourcePicture).ToLower();
            // Only these four extensions, compared in lower case, are accepted. A file with any
            // other extension is rejected even if its content is a valid image. The lowered
            // extension is also reused as the extension of the saved file.
            if (oldFileExtension != ".gif" && oldFileExtension != ".jpg" && oldFileExtension != ".png" && oldFileExtension != ".bmp")
            {
                ErrMsg = "不是图片文件！";
                return false;
            }

            Image img = null;
            Graphics g = null;
            MemoryStream mmStream = null;
            try
            {
                //获取图片流，并用stream构造image
                FileStream fs = new FileStream(sourcePicture, FileMode.Open, FileAccess.Read);
                // The file length is converted to int by a text round-trip, so a file over
                // int.MaxValue bytes makes int.Parse throw, and that is reported through ErrMsg.
                byte[] imgBytesIn = new byte[int.Parse(fs.Length.ToString())];
                fs.Read(imgBytesIn, 0, int.Parse(fs.Length.ToString()));
                fs.Close();
                fs.Dispose();

                // GDI+ needs the source stream to stay open for as long as the image decoded from
                // it lives. Decoding from memory lets the file itself be closed now and
                // overwritten later by Save, while the MemoryStream is only disposed in finally.
                mmStream = new MemoryStream(imgBytesIn);
                img = Image.FromStream(mmStream);
                var width = img.Width;
                var height = img.Height;
                // An image with an indexed pixel format, as GIFs usually are, makes
                // Graphics.FromImage throw; the method then returns false with that message.
                g = Graphics.FromImage(img);

                //将原图画上去
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Redraws the image onto its own surface at full size, one source pixel per
                // destination pixel, before any text is added.
                g.DrawImage(img, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, width, height, GraphicsUnit.Pixel);

                //根据图片大小计算自适应文字大小（大图，小图，一个字，4个字，都能根据自身图片大小在图片内绘制）
                int[] sizes = new int[] { 48, 36, 28, 24, 16, 14, 12, 10 };

                // Sizes are tried from largest to smallest, and the first one whose measured width
                // is under the image width is kept. If none fits, the loop ends holding the
                // 10-point font and the text is drawn anyway. Example: on a 100-pixel-wide image,
                // a string measuring 140 at 48pt and 90 at 36pt stops at 36pt.
                Font crFont = null;
                System.Drawing.SizeF crSize = new System.Drawing.SizeF();
                for (int i = 0; i < sizes.Length; i++)
                {
                    // A size that did not fit is let go before the next is tried.
                    if (crFont != null)
                        crFont.Dispose();
                    crFont = new Font("arial", sizes[i], FontStyle.Bold);
                    crSize = g.MeasureString(waterWords, crFont);
                    if ((ushort)crSize.Width < (ushort)width)
                        break;
                }

                // Position is not clamped to the image, so text placed near or past an edge can
                // end up partly or wholly outside it. The text is drawn one pixel right of and
                // below this point.
                float X = position.X;
                float Y = position.Y;


                //设置文字水平居中
                StringFormat StrFormat = new StringFormat();
                // With Center alignment and a point origin, X becomes the horizontal middle of the
                // text rather than its left edge; Y stays the top.
                StrFormat.Alignment = StringAlignment.Center;

                //设置半透明,增加文字水印
                int intAlpha = System.Convert.ToInt32(255 * alpha); //透明度
                SolidBrush semiTransBrush = new SolidBrush(Color.FromArgb(intAlpha, 255, 255, 255));
                g.DrawString(waterWords, crFont, semiTransBrush, new PointF(X + 1, Y + 1), StrFormat);
                crFont.Dispose();
                semiTransBrush.Dispose();

                //dispose
                g.Dispose();

                //save new image

                if (fRewrite)
                {
                    // The extension is removed with Replace and the lowercased one appended, so
                    // the source is written over. For example, Tile.PNG is saved as Tile.png,
                    // which is the same file on a case-insensitive file system. Save without a
                    // format argument picks the encoder from the image's own format.
                    img.Save(sourcePicture.Replace(Path.GetExtension(sourcePicture), "") + oldFileExtension);
                }
                else
                {
                    // For example, tile.jpg produces tile_new.jpg, and an existing file of that
                    // name is overwritten.
                    string newFile = sourcePicture.Replace(Path.GetExtension(sourcePicture), "") + "_new" + oldFileExtension;
                    img.Save(newFile);
                }
                return true;

            }
            catch (Exception ex)
            {
                // Any failure while reading, decoding, drawing or saving is turned into false plus
                // the exception message instead of being thrown to the caller.
                ErrMsg = ex.Message;
                return false;
            }
            finally
            {
                // Cleanup runs on every exit path, including the early returns inside try, so the
                // backing stream, the image and the Graphics are all released.
                if (mmStream != null)
                {
                    mmStream.Close();
                    mmStream.Dispose();
                }
                if (img != null)
                {
                    img.Dispose();
                }
                if (g != null)
                {
                    g.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// 给本地图片添加文字水印或图片水印（在图片上放一张图片）
        /// </summary>
        /// <param name="sourcePicture">原图本地路径</param>
        /// <param name="InsPicture">插入图本地路径</param>
        /// <param name="position">插入图位置</param>
        /// <param name="fRewrite">是否覆盖源图片，反之生成一个以_new结尾的图片</param>
        /// <returns></returns>
        public static bool DrawImages(string sourcePicture, string InsPicture, float alpha, Point position, bool fRewrite, out string ErrMsg)
        {
            #region 给本地图片添加图片水印（在图片上放一张图片）
            ErrMsg = string.Empty;
            //判断源文件是否存在
            if (!File.Exists(sourcePicture))
            {
                ErrMsg = "文件不存在！";
                return false;
            }

            //判断是否是图片
            string oldFileExtension = Path.GetExtension(sourcePicture).ToLower();
            if (oldFileExtension != ".gif" && oldFileExtension != ".jpg" && oldFileExtension != ".png" && oldFileExtension != ".bmp")
            {
                ErrMsg = "不是图片文件！";
                return false;
            }

            //加载需要添加水印的图片
            Image imgPhoto = null;
            Image imgWatermark = null;
            Graphics g = null;
            MemoryStream mmStreamSource = null;
            MemoryStream mmStreamWatermark = null;

            try
            {

                //对需要添加水印图片进行初始化
                FileStream fs = new FileStream(sourcePicture, FileMode.Open, FileAccess.Read);
                byte[] imgBytesIn = new byte[int.Parse(fs.Length.ToString())];
                fs.Read(imgBytesIn, 0, int.Parse(fs.Length.ToString()));
                fs.Close();
                fs.Dispose();

                mmStreamSource = new MemoryStream(imgBytesIn);
                imgPhoto = Image.FromStream(mmStreamSource);

                int photoWidth = imgPhoto.Width;
                int photoHeight = imgPhoto.Height;

                //create graphic object
                g = Graphics.FromImage(imgPhoto);

                //将原图画上去
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(imgPhoto, new System.Drawing.Rectangle(0, 0, photoWidth, photoHeight), 0, 0, photoWidth, photoHeight, GraphicsUnit.Pixel);

                //加载需要添加的水印图片
                fs = new FileStream(InsPicture, FileMode.Open, FileAccess.Read);
                byte[] imgBytesInIns = new byte[int.Parse(fs.Length.ToString())];
                fs.Read(imgBytesInIns, 0, int.Parse(fs.Length.ToString()));
                fs.Close();
                fs.Dispose();
                mmStreamWatermark = new MemoryStream(imgBytesInIns);
                imgWatermark = Image.FromStream(mmStreamWatermark);
                int watermarkHeight = imgWatermark.Height;
                int watermarkWidth = imgWatermark.Width;
                //确定其水印插入的图片里的位置并进行水印设置
                int x = position.X;
                int y = position.Y;

                //先去掉水印插入图片的背景色
                ImageAttributes imageAttributes = new ImageAttributes();
                System.Drawing.Imaging.ColorMap colorMap = new System.Drawing.Imaging.ColorMap();
                // Every opaque pure-green pixel (ARGB 255,0,255,0) of the watermark is remapped to
                // fully transparent, so that exact colour works as a background key. Other shades
                // of green are not matched.
                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                System.Drawing.Imaging.ColorMap[] remapTable = { colorMap };
                imageAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                //再设置图片透明度
                float[][] colorMatrixElements = { 
											   new float[] {1.0f,  0.0f,  0.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  1.0f,  0.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  0.0f,  1.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  0.0f,  0.0f,  alpha, 0.0f},        
											   new float[] {0.0f,  0.0f,  0.0f,  0.0f, 1.0f}                
										   };
                System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(colorMatrixElements);

                imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                // The watermark is drawn at its own pixel size with its top-left at position; it
                // is not scaled, so any part beyond the photo's edge is lost.
                g.DrawImage(imgWatermark, new System.Drawing.Rectangle(x, y, watermarkWidth, watermarkHeight), 0, 0, imgWatermark.Width, imgWatermark.Height, GraphicsUnit.Pixel, imageAttributes);

                g.Dispose();


                if (fRewrite)
                {
                    // Saved the same way as in the text overload: either over the source or to a
                    // sibling file with the _new suffix.
                    imgPhoto.Save(sourcePicture.Replace(Path.GetExtension(sourcePicture), "") + oldFileExtension);
                }
                else
                {
                    string newFile = sourcePicture.Replace(Path.GetExtension(sourcePicture), "") + "_new" + oldFileExtension;
                    imgPhoto.Save(newFile);
                }
                return true;

            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                return false;
            }
            finally
            {
                // Both streams back images that were decoded from them, so they are released only
                // here, after drawing and saving are finished.
                if (mmStreamSource != null)
                {
                    mmStreamSource.Close();
                    mmStreamSource.Dispose();
                }
                if (mmStreamWatermark != null)
                {
                    mmStreamWatermark.Close();
                    mmStreamWatermark.Dispose();
                }
                if (imgPhoto != null)
                {
                    imgPhoto.Dispose();
                }
                if (imgWatermark != null)
                {
                    imgWatermark.Dispose();
                }
                if (g != null)
                {
                    g.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// 调整图片到指定大小
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="newW"></param>
        /// <param name="newH"></param>
        /// <returns></returns>
        public static Bitmap ResizeImage(Bitmap bmp, int newW, int newH)
        {
            try
            {
                // Stretches the whole bitmap to exactly newW by newH with bicubic interpolation
                // and ignores the aspect ratio; for example, 512x256 resized to 256x256 is
                // squeezed to half its width. A zero or negative size makes the Bitmap constructor
                // throw, which is caught and returns null. The caller owns the returned bitmap.
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                //采用最高质量放大
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();           
                return b;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 剪裁图片
        /// </summary>
        /// <param name="b"></param>
        /// <param name="StartX"></param>
        /// <param name="StartY"></param>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        /// <returns></returns>
        public static Bitmap Cut(Bitmap b, int StartX, int StartY, int iWidth, int iHeight)
        {
            // A null bitmap, or a start point at or past the right or bottom edge, gives null.
            if (b == null)
            {
                return null;
            }
            int w = b.Width;
            int h = b.Height;

            if (StartX >= w || StartY >= h)
            {
                return null;
            }

            // A region that runs past the edge is trimmed to what remains; for example, on a
            // 256-wide bitmap, StartX 200 with iWidth 100 becomes width 56. A width or height that
            // ends up zero or less makes the Bitmap constructor throw, which is caught and returns
            // null.
            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }
            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }

            try
            {
                //PixelFormat.Format24bppRgb  在24位RGB颜色(无透明效果)
                //PixelFormat.Format32bppArgb 在32位ARGB颜色(有透明效果)
                Bitmap bmpOut = new Bitmap(iWidth, iHeight, PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);
                g.Dispose();

                return bmpOut;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 给内存图片添加文字水印或图片水印（在图片上写字）
        /// </summary>
        /// <param name="imgPhoto">原图内存图片</param>
        /// <param name="waterWords">写字内容</param>
        /// <param name="alpha">透明度</param>
        /// <param name="position">写字位置</param>
        /// <returns></returns>
        public static Image DrawWords(Image imgPhoto, string waterWords, float alpha, Point position)
        {
            Graphics g = null;
            try
            {

                //创建带水印的图片
                int photoWidth = imgPhoto.Width;
                int photoHeight = imgPhoto.Height;

                //create graphic object
                g = Graphics.FromImage(imgPhoto);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(imgPhoto, new System.Drawing.Rectangle(0, 0, photoWidth, photoHeight), 0, 0, photoWidth, photoHeight, GraphicsUnit.Pixel);              
                
                //自己绘制文字用的字体
                Font crFont = null;
                System.Drawing.SizeF crSize = new System.Drawing.SizeF();

                // Unlike the file-based overload, the font is fixed at 12 points and is not fitted
                // to the image width.
                crFont = new Font("arial", 12, FontStyle.Bold);
                crSize = g.MeasureString(waterWords, crFont);

                float X = position.X;
                float Y = position.Y;


                //设置文字水平居中
                StringFormat StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;

                //设置半透明,增加文字水印
                int intAlpha = System.Convert.ToInt32(255 * alpha); //透明度
                // The text colour here is pure green at the given opacity, not the white used by
                // the file-based overload.
                SolidBrush semiTransBrush = new SolidBrush(Color.FromArgb(intAlpha, 0, 255, 0));
                g.DrawString(waterWords, crFont, semiTransBrush, new PointF(X + 1, Y + 1), StrFormat);
                crFont.Dispose();
                semiTransBrush.Dispose();

                //dispose
                g.Dispose();
                //select  new image
                return imgPhoto;
            }
            catch (Exception )
            {
                return null;
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// 给内存图片添加文字水印或图片水印（在图片上放一张图片）
        /// </summary>
        /// <param name="imgPhoto">原图内存图片</param>
        /// <param name="copyImage">插入内存图</param>
        /// <param name="alpha">透明度</param>
        /// <param name="position">插入图位置</param>
        /// <returns></returns>
        public static Image DrawImages(Image imgPhoto, Image copyImage, float alpha, Point position)
        {
            Graphics g = null;
            try
            {
                //创建带水印的图片
                int photoWidth = imgPhoto.Width;
                int photoHeight = imgPhoto.Height;

                //create graphic object
                g = Graphics.FromImage(imgPhoto);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(imgPhoto, new System.Drawing.Rectangle(0, 0, photoWidth, photoHeight), 0, 0, photoWidth, photoHeight, GraphicsUnit.Pixel);
             
                //获取需要添加的水印图片大小
                int watermarkHeight = copyImage.Height;
                int watermarkWidth = copyImage.Width;
                //确定其水印插入的图片里的位置并进行水印设置
                int x = position.X;
                int y = position.Y;

                //先去掉水印插入图片的背景色
                ImageAttributes imageAttributes = new ImageAttributes();
                System.Drawing.Imaging.ColorMap colorMap = new System.Drawing.Imaging.ColorMap();
                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                System.Drawing.Imaging.ColorMap[] remapTable = { colorMap };
                imageAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                //再设置图片透明度
                float[][] colorMatrixElements = { 
											   new float[] {1.0f,  0.0f,  0.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  1.0f,  0.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  0.0f,  1.0f,  0.0f, 0.0f},        
											   new float[] {0.0f,  0.0f,  0.0f,  alpha, 0.0f}, //透明度        
											   new float[] {0.0f,  0.0f,  0.0f,  0.0f, 1.0f}                
										   };
                System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(colorMatrixElements);

                imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                // The inserted image keeps its own pixel size, with its top-left corner at
                // position.
                g.DrawImage(copyImage, new System.Drawing.Rectangle(x, y, watermarkWidth, watermarkHeight), 0, 0, copyImage.Width, copyImage.Height, GraphicsUnit.Pixel, imageAttributes);

                g.Dispose();

                //return
                return imgPhoto;                

            }
            catch (Exception)
            {
                // Any failure, including a null argument, gives null rather than an exception.
                return null;
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                }
            }
 
        }
    }
}

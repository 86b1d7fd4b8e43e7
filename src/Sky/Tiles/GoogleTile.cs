/*
 * Represents one map tile shown in its own PictureBox inside the layer's TileContainer. Draw
 * chooses a source: packed offline data for the Min tile type; otherwise a cached file under
 * Map.MapFile, or an asynchronous download that PoolFunc saves to that cache. Each path passes the
 * bitmap to DrawImage through TileContainer.Invoke, which attaches the box and places it relative
 * to the layer's centre pixel. Dispose removes and nulls the box, and pending draws check for that
 * first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Sky.BaseTypes;
using Sky.Help;
using Sky.Layers;

namespace Sky.Tiles
{
    /// <summary>
    /// 栅格类
    /// </summary>
    public class GoogleTile : IDisposable
    {
        /// <summary>
        /// Signature used to run DrawImage on the container's thread through Control.Invoke.
        /// </summary>
        protected delegate void InvokeDelegate(Bitmap image);
        protected delegate void InvokeDelegateMoveTo(Point point);
        #region 字段

        /// <summary>
        /// 像膜影像区域
        /// </summary>
        protected PixelBounds projectPixelBounds;
        /// <summary>
        /// 绝对Bounds
        /// </summary>
        Bounds bounds;
        /// <summary>
        /// 其实位
        /// </summary>
        Point position;
        /// <summary>
        /// 图像索引
        /// </summary>
        protected int row;
        /// <summary>
        /// 图像索引
        /// </summary>
        protected int col;
        /// <summary>
        /// 用于显示的控件
        /// </summary>
        protected PictureBox imageBox;
        /// <summary>
        /// 圖層
        /// </summary>
        protected GoogleMap layer;
        #endregion

        #region 属性
        /// <summary>
        /// 左下右上横纵坐标
        /// </summary>
        internal PixelBounds ProjectPixelBounds
        {
            get { return projectPixelBounds; }
        }
        /// <summary>
        /// 绝对Bounds
        /// </summary>
        public Bounds Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }
        /// <summary>
        /// 起始位置
        /// </summary>
        public Point Position
        {
            get { return position; }
            set { position = value; }
        }
        /// <summary>
        /// 行数
        /// </summary>
        public int Row
        {
            get { return row; }
            set { row = value; }
        }
        /// <summary>
        /// 列数
        /// </summary>
        public int Col
        {
            get { return col; }
            set { col = value; }
        }
        /// <summary>
        /// 用户显示的控件
        /// </summary>
        public PictureBox ImageBox
        {
            get { return imageBox; }
        }
        /// <summary>
        /// 获取、设置属Layer
        /// </summary>
        public GoogleMap Layer
        {
            get { return layer; }
            set { layer = value; }
        }
        #endregion

        #region 构造

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="row">行数</param>
        /// <param name="col">列数</param>
        /// <param name="layer">图层</param>
        public GoogleTile(int row, int col, GoogleMap layer)
        {
            this.layer = layer;
            this.row = row;
            this.col = col;
            // Row scales tileWidth and col scales tileHeight, so row is the horizontal index; it
            // is also the x passed to the loader and the URL. Row 3 and col 5 with 256-pixel tiles
            // give 768, 1280, 1024 and 1536.
            this.projectPixelBounds = new PixelBounds(row *layer.tileWidth
                , col * layer.tileHeight
                , (row +1) * layer.tileWidth
                , (col + 1) * layer.tileHeight);
            // The box only joins the container when DrawImage runs.
            this.imageBox = new PictureBox();
            this.imageBox.Width = layer.tileWidth;
            this.imageBox.Height = layer.tileHeight;
        }

        #endregion

        #region 方法


        ///<summary>
        /// 移动
        /// </summary>
        /// <param name="point">位置</param>
        public void MoveTo(Point point)
        {
            this.MoveToFun(point);
        }
        /// <summary>
        /// 绘制影像
        /// </summary>
        public void Draw()
        {
            Bitmap image;
            // The loader returns null when no index line matches; the box is then still attached,
            // but with no image.
            if (this.layer.tileType == GoogleMap.TileType.Min)
            {
                image = (Bitmap)GMapOffLineDataLoader.LoadImage(row, col,layer.Zoom, @"D:\offline\Min");

                // ImageBox is null once Dispose has run, so a disposed tile is never drawn.
                if (this.ImageBox != null)
                {

                    GoogleTile.InvokeDelegate invoke = new InvokeDelegate(this.DrawImage);
                    object[] objs = { image };
                    // Invoke runs DrawImage on the thread that owns TileContainer and waits for it
                    // to finish.
                    this.layer.TileContainer.Invoke(invoke, objs);
                }
            }
            else
            {
                // The zoom folder is created first so that PoolFunc can create the cache file in
                // it.
                string folderPath = Map.MapFile + "\\" + this.layer.Zoom + "\\";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // The cache file is named zoom_row_col.gif inside the zoom folder; zoom 3, row 4
                // and col 5 give 3\3_4_5.gif under Map.MapFile.
                string path = Map.MapFile + "\\" + this.layer.Zoom + "\\" + (this.layer.Zoom + "_" + this.Row + "_" + this.Col + ".gif");
                if (File.Exists(path))
                {
                    try
                    {
                        // Reading all the bytes first closes the file at once, so the bitmap holds
                        // only a MemoryStream and the cache file stays free.
                        image = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                        if (this.ImageBox != null)
                        {
                            GoogleTile.InvokeDelegate invoke = new InvokeDelegate(this.DrawImage);
                            object[] objs = { image };
                            this.layer.TileContainer.Invoke(invoke, objs);
                        }
                    }
                    // A corrupt or truncated file leaves this tile empty; the others are drawn.
                    catch (Exception)
                    {
                        return;
                    }

                }
                else
                {
                    System.Random random = new Random(0);
                    int n = random.Next(4);
                    // The server's zoom counts the other way, 17 minus the layer zoom, so layer
                    // zoom 5 requests 12; x is Row and y is Col.
                    string url = "http://mt" + n + ".google.cn/vt/lyrs=m@234000000&hl=zh-CN&gl=cn&src=api&x=" + this.Row + "&y=" + this.Col + "&zoom=" + (17 - this.layer.Zoom);
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                    try
                    {
                        // BeginGetResponse returns at once and PoolFunc runs later on a pool
                        // thread, so Draw returns before a downloaded tile appears; a failure to
                        // start the request drops the tile.
                        webRequest.BeginGetResponse(new AsyncCallback(PoolFunc), webRequest);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }

        }
        private void PoolFunc(IAsyncResult ar)
        {
            HttpWebRequest webRequest = (HttpWebRequest)ar.AsyncState;
            HttpWebResponse response = null;
            try
            {
                // EndGetResponse throws for failed requests, and the catches below turn that into
                // a return with no tile drawn.
                response = (HttpWebResponse)webRequest.EndGetResponse(ar);
                Stream stream = response.GetResponseStream();
                Bitmap bitmap = new Bitmap(stream);
                string path = Map.MapFile + "\\" + this.layer.Zoom + "\\" + (this.layer.Zoom + "_" + this.Row + "_" + this.Col + ".gif");
                // The bitmap is saved in its RawFormat under the .gif name, so the cache keeps
                // whatever format the server sent, and the next Draw reads the file instead of
                // downloading again.
                using (FileStream file = File.Create(path)) bitmap.Save(file, bitmap.RawFormat);
                response.Close();
                if (this.ImageBox != null)
                {
                    GoogleTile.InvokeDelegate invoke = new InvokeDelegate(this.DrawImage);
                    object[] objs = { bitmap };
                    this.layer.TileContainer.Invoke(invoke, objs);
                }

            }
            catch (WebException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // A failed decode or save still releases the connection.
                if (response != null)
                    response.Close();
                webRequest = null;
                response = null;
            }
        }
        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="point">位置</param>
        private void MoveToFun(Point point)
        {
            imageBox.Left = point.X;
            imageBox.Top = point.Y;
        }

        /// <summary>
        /// Runs on the container's thread through Invoke, because it changes controls.
        /// </summary>
        protected void DrawImage(Bitmap image)
        {
            this.ImageBox.Image = image;
            layer.TileContainer.Controls.Add(ImageBox);
            // Places the tile so the layer's centre pixel falls mid-control; width 800, centre X
            // 1000 and tile left 768 give 400 - 1000 + 768 = 168.
            int imageBoxLeft = layer.Width / 2 - layer.ProjectPixelCenter.X + this.ProjectPixelBounds.Left;
            int imageBoxTop = layer.Height / 2 - layer.ProjectPixelCenter.Y + this.ProjectPixelBounds.Top;
            Point point = new Point(imageBoxLeft, imageBoxTop);
            this.MoveTo(point);
        }
        #endregion

        #region IDisposable 接口实现

        /// <summary>
        /// 实现IDisposable 接口的Dispose 方法，释放资源
        /// </summary>
        public void Dispose()
        {
            // The box is removed from its parent before disposal, and the field is nulled so that
            // pending draws find no box.
            if (this.ImageBox.Parent != null)
            {
                this.ImageBox.Parent.Controls.Remove(this.ImageBox);
            }
            this.imageBox.Dispose();
            this.imageBox = null;
        }

        #endregion


    }
}

/*
 * Shows a tiled web map inside a WinForms PictureBox and lets the mouse pan and zoom it. The view
 * is held as a centre longitude/latitude, its projected pixel position and a zoom level. LoadGrid
 * turns these into the range of 256-pixel tiles that covers the control, keeps those tiles in a
 * dictionary and rebuilds the composed bitmap. LoadMap then draws each tile that already has an
 * image or is found by GetFileImage, and queues the rest on the thread pool, where GetUrlMap
 * fetches, draws and stores them in the tile's cache database. Drawing from pool threads goes
 * through one shared Graphics guarded by a lock, and refresh marshals back to the control's thread
 * to show the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using MapLib.Sky.Tiles;
using MapLib.Files;
using MapLib.Sky.Tools;

namespace GoogleMapLab
{
    #region 事件参数
    /// <summary>
    /// These argument classes hold no fields, so any state a handler needs must be read from the
    /// Maps instance itself.
    /// </summary>
    public class LoadEventArgs : EventArgs
    {
        public LoadEventArgs() { }
    }
    public class ToolChangeEventArgs : EventArgs
    {
        public ToolChangeEventArgs() { }
    }
    public class TypeChangeEventArgs : EventArgs
    {
        public TypeChangeEventArgs() { }
    }
    #endregion

    /// <summary>
    /// Each instance hooks its own handlers onto the picture box given to the constructor. It keeps
    /// all view state (centre, zoom, tiles, composed bitmap) in fields that the UI thread and
    /// thread-pool downloads both use.
    /// </summary>
    public class Maps
    {
        #region  变量
        /// <summary>
        /// 服务器地址
        /// </summary>
        string[] server_urls = new string[]
        {
            "http://mt0.google.cn/vt/",
            "http://mt1.google.cn/vt/",
            "http://mt2.google.cn/vt/",
            "http://mt3.google.cn/vt/"
        };
        /// <summary>
        /// 缓存数据库
        /// </summary>
        SaveMap mapDB = new SaveMap(MapFile.MapCachePath + "\\roadmap.db");      
        /// <summary>
        /// The Maptype setter indexes this array by the integer value of MapType, so value 0
        /// selects roadmap.db, 1 satellite.db and so on, and a value of 6 or more throws
        /// IndexOutOfRangeException; mapDB starts as its own instance on roadmap.db, not this
        /// element.
        /// </summary>
        SaveMap[] MapDataBase =
            {
                new SaveMap(MapFile.MapCachePath + "\\roadmap.db"),
                new SaveMap(MapFile.MapCachePath + "\\satellite.db"),
                new SaveMap(MapFile.MapCachePath + "\\terrain.db"),
                new SaveMap(MapFile.MapCachePath + "\\location.db"),
                new SaveMap(MapFile.MapCachePath + "\\baidumap.db"),
                new SaveMap(MapFile.MapCachePath + "\\baidusalemap.db")
            };
        /// <summary>
        /// 图片框
        /// </summary>
        public PictureBox pictureBox1;
        #region  外部进度条
        /// <summary>
        /// 进度条
        /// </summary>
        ProgressBar progressBar;
        /// <summary>
        /// 进度条委托
        /// </summary>
        delegate void Delegate_ProgressBarStep();
        /// <summary>
        /// These delegate types let pool threads run progress bar updates through Control.Invoke on
        /// the bar's own thread.
        /// </summary>
        delegate void Delegate_ProgressBarSetValue(int value);
        delegate void Delegate_SetProgressBarPro(int max, int min, int step);
        #endregion
        #region 外部事件
        /// <summary>
        /// 地图内容更新完毕时发生
        /// </summary>
        public event LoadEventHandler Load;
        /// <summary>
        /// 地图工具更改时发生
        /// </summary>
        public event ToolChangeEventHandler ToolChange;
        /// <summary>
        /// 地图类型更改时发生
        /// </summary>
        public event TypeChangeEventHandler TypeChange;
        #endregion
        /// <summary>
        /// 地图刷新
        /// </summary>
        public void refresh()
        {
            // Control.Invoke runs MapRefresh synchronously on the picture box's thread, which is
            // needed because GetUrlMap calls this from thread-pool threads; the caller waits until
            // the repaint has run.
            pictureBox1.Invoke(new Delegate_Refresh(MapRefresh));
        }
        /// <summary>
        /// 地图刷新委托
        /// </summary>
        delegate void Delegate_Refresh();
        private void MapRefresh()
        {
            // Reassigned on every refresh because LoadGrid replaces resultImg with a new Bitmap on
            // every load.
            pictureBox1.Image = this.resultImg;
            pictureBox1.Refresh();
        }
        private void SetProgressBarPro(int max, int min, int step)
        {
            this.progressBar.Maximum = max;
            this.progressBar.Minimum = min;
            // The value is reset to min so a new batch starts from an empty bar; LoadMap and
            // Updata pass the tile count as max, 0 as min and 1 as step.
            this.progressBar.Value = min;
            this.progressBar.Step = step;
        }
        private void ProgressBarStep()
        {
            // Wraps to zero instead of reaching Maximum: with Maximum 10, a value of 9 goes to 0,
            // so the bar is never set to Maximum itself.
            if (this.progressBar.Value + 1 == this.progressBar.Maximum)
                this.progressBar.Value = 0;
            else
                this.progressBar.Value += 1;
        }
        public void SetProgressBar(ProgressBar progressbar)
        {
            this.progressBar = progressbar;
        }
        /// <summary>
        /// 当前使用的数据库
        /// </summary>
        public SaveMap MapDB
        {
            // Swaps the active cache directly; setting it neither changes Maptype nor reloads the
            // map.
            get { return this.mapDB; }
            set { this.mapDB = value; }
        }    
        /// <summary>
        /// Maps_ToolChange stores the cursor for the current tool here; nothing in this class
        /// assigns it to pictureBox1.
        /// </summary>
        public Cursor MapCursor = Cursors.Arrow;
        MapAction mapTool;
        /// <summary>
        /// 当前的工具属性
        /// </summary>
        public MapAction MapTool
        {
            get { return this.mapTool; }
            // Only a real change raises ToolChange and then reloads the visible tiles; ToolChange
            // also runs Maps_ToolChange, hooked in the constructor, which picks the cursor.
            // Assigning the same tool does nothing.
            set
            {
                if (this.mapTool != value)
                {
                    this.mapTool = value;
                    //地图工具改变！
                    ToolChangeEventArgs toolchangeEventArgs = new ToolChangeEventArgs();
                    if (ToolChange != null)
                    {
                        ToolChange(this, toolchangeEventArgs);
                    }
                    LoadMap();
                }
            }
        }
        private string mapPath = MapFile.MapCachePath + "\\roadmap";
        MapType maptype = MapType.roadmap;
        /// <summary>
        /// 当前的地图类型属性
        /// </summary>
        public MapType Maptype
        {
            get { return this.maptype; }
            set
            {
                // Setting the current type again clears TypeChanged, so the next LoadGrid keeps
                // the tile grid.
                if (this.maptype == value)
                {
                    this.TypeChanged = false;
                    return;
                }
                //地图类型改变！
                TypeChangeEventArgs typechangeEventArgs = new TypeChangeEventArgs();
                // TypeChange is raised before maptype is updated, so a handler reading Maptype
                // still sees the old type.
                if (TypeChange != null)
                {
                    TypeChange(this, typechangeEventArgs);
                }
                // Changing the type does not reload the map. TypeChanged makes the next LoadGrid
                // create the zoom table in the new cache and discard all tiles of the old type.
                this.maptype = value;
                this.TypeChanged = true;
                mapDB = MapDataBase[(int)this.maptype];
            }
        }
        /// <summary>
        /// LoadGrid reads these flags to rebuild the whole grid but does not clear them. Only Pan
        /// clears both, and setting the same map type clears TypeChanged, so until then every load
        /// rebuilds all tiles.
        /// </summary>
        protected bool zoomChanged = false;
        /// <summary>
        /// Holds the signed size of the last zoom step, e.g. going from zoom 10 to 12 stores 2.
        /// </summary>
        protected int zoom_K = 0;
        protected bool TypeChanged = false; 
        /// <summary>
        /// LoadGrid uses the tile size to size the composed bitmap, and DrawTile uses it to place
        /// each tile.
        /// </summary>
        internal int tileWidth = 256;
        internal int tileHeight = 256;
        /// <summary>
        /// SetCenter, Pan, Click and box zoom check these bounds (MIN_ZOOM is 4); the Zoom property
        /// itself accepts any value.
        /// </summary>
        private int MAX_ZOOM = 17;

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        protected int width, height;
        protected Sky.BaseTypes.LonLat lgCenter; 
        public Sky.BaseTypes.LonLat LgCenter
        {
            get { return lgCenter;}
            set {
                // A new map has no old centre yet.
                if (lgCenter != null)
                    lastCenter = new Sky.BaseTypes.LonLat(lgCenter.Lon, lgCenter.Lat);
                lgCenter = value; }
        }
        Sky.BaseTypes.LonLat lastCenter = null;
        /// <summary>
        /// Centre of the view in world pixels at the current zoom. LoadGrid recomputes it from
        /// lgCenter on each load, so a value set here lasts only until then.
        /// </summary>
        protected Sky.BaseTypes.Pixel projectPixelCenter; 
        public Sky.BaseTypes.Pixel ProjectPixelCenter
        {
            get { return projectPixelCenter; }
            set { projectPixelCenter = value; }
        }
        protected int zoom; 
        public int Zoom
        {
            get { return zoom; }
            set
            {
                // Only a real change records the step and flags zoomChanged; the caller must still
                // call LoadMap, as Click does.
                if (zoom != value)
                {
                    this.zoom_K = value - zoom;
                    zoom = value;
                    this.zoomChanged = true;
                }
            }
        }
        private int MIN_ZOOM = 4;

        protected Dictionary<string, MapTile> tileGrid = new Dictionary<string, MapTile>();

        public Dictionary<string, MapTile> TileGrid
        {
            get { return tileGrid; }
        }
        #endregion

        #region 方法
        #region 构造
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pictureBox">使用的ImageBox控件</param>
        public Maps(PictureBox pictureBox)
        {
            // Width and height are copied from the control here and again on SizeChanged, and the
            // screen/pixel conversions use these copies.
            pictureBox1 = pictureBox;

            width = pictureBox.Width;
            height = pictureBox.Height;

            pictureBox1.Click += new EventHandler(pictureBox1_Click);
            pictureBox1.DoubleClick += new EventHandler(pictureBox1_DoubleClick);
            pictureBox1.MouseMove += new MouseEventHandler(pictureBox1_MouseMove);
            pictureBox1.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
            pictureBox1.MouseUp += new MouseEventHandler(pictureBox1_MouseUp);
            pictureBox1.SizeChanged += new EventHandler(pictureBox1_SizeChanged);
            // Subscribing here means every tool change updates MapCursor, whether it comes through
            // MapTool or a right click. This handler runs before any handler added later.
            this.ToolChange += new ToolChangeEventHandler(Maps_ToolChange);
        }    
        #endregion
        #region 控件触发事件
        private void Maps_ToolChange(object sender, ToolChangeEventArgs e)
        {
            // Each case builds a cursor from the tool's resource bytes. Text uses the built-in
            // I-beam, and Noon and any unlisted tool fall back to NoDrop.
            MemoryStream stream = new MemoryStream(MapLib.Resources.MoveHand);
            switch (this.MapTool)
            {
                case MapAction.ZoomIn:
                    stream = new MemoryStream(MapLib.Resources.ZoomIn);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.ZoomOut:
                    stream = new MemoryStream(MapLib.Resources.ZoomOut);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.MoveZoomOut:
                    stream = new MemoryStream(MapLib.Resources.MoveZoomOut);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.MoveZoomIn:
                    stream = new MemoryStream(MapLib.Resources.MoveZoomIn);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Pan:
                    stream = new MemoryStream(MapLib.Resources.MoveHand);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Select:
                    stream = new MemoryStream(MapLib.Resources.MoveSelectFeatures);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Text:
                    MapCursor = Cursors.IBeam;
                    break;
                case MapAction.Identify:
                    stream = new MemoryStream(MapLib.Resources.Identify);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Length:
                    stream = new MemoryStream(MapLib.Resources.Measure);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Area:
                    stream = new MemoryStream(MapLib.Resources.Measure);
                    MapCursor = new Cursor(stream);
                    break;
                case MapAction.Noon:
                    stream = new MemoryStream(MapLib.Resources.NoDrop);
                    MapCursor = new Cursor(stream);
                    break;
                default:
                    stream = new MemoryStream(MapLib.Resources.NoDrop);
                    MapCursor = new Cursor(stream);
                    break;
            }
            // The stream is closed only after the Cursor constructor has been given it.
            stream.Close(); 
        }
        private void pictureBox1_SizeChanged(object sender, EventArgs e)
        {
            // Resizes are ignored while the downloader is in its Baidu mode: width and height keep
            // their old values and nothing reloads.
            if (!Sky.Help.GMapDownLoader.IsBaiduMap)
            {
                width = pictureBox1.Width;
                height = pictureBox1.Height;
                LoadMap();
            }
        }
        #endregion
        #region 公共方法
        /// <summary>
        /// 根据经纬度限制地图显示
        /// </summary>
        /// <param name="lon">中心经度</param>
        /// <param name="lat">中心纬度</param>
        public void SetCenter(double lon, double lat, int zoom)
        {
            // An out-of-range zoom only clamps the stored zoom and returns. For example, SetCenter
            // with zoom 20 leaves zoom at 17 with the old centre, no zoomChanged flag and no
            // reload.
            if (zoom > MAX_ZOOM)
            {
                this.zoom = MAX_ZOOM;return;
            }
            else if (zoom < MIN_ZOOM)
            {
                this.zoom = MIN_ZOOM;return;
            }
            // Keeps the previous centre, as the LgCenter setter would, before the field is
            // overwritten directly.
            if (this.lgCenter != null)
                this.lastCenter = new Sky.BaseTypes.LonLat(this.lgCenter.Lon, this.lgCenter.Lat);
            this.lgCenter = new Sky.BaseTypes.LonLat(lon, lat);
            this.projectPixelCenter = Sky.Help.Utils.LonlatToProjectPixelPoint(this.lgCenter, zoom);
            if (this.zoom != zoom)
            {
                this.zoom_K = zoom - this.zoom;
                this.zoomChanged = true;
            }
            this.zoom = zoom;
            LoadMap();
        }
        private void LoadGrid()
        {
            if (this.lgCenter != null)
            {
                // Recomputed from lgCenter on every load, so the geographic centre defines the
                // view; Pan's pixel shift survives only through the lon/lat it produced.
                this.projectPixelCenter = Sky.Help.Utils.LonlatToProjectPixelPoint(this.lgCenter, zoom);
                // tc[0] ends up as MapTile.Row, which DrawTile places along X, and tc[1] as
                // MapTile.Col along Y.
                int[] tc = Sky.Help.Utils.coord_to_tile(this.projectPixelCenter);
                int col = tc[0];
                int row = tc[1];
                // Half the control's size in tiles, plus one. An 800 by 600 box gives
                // floor(400/256)+1 = 2 across and floor(300/256)+1 = 2 down, so the grid spans the
                // centre tile plus two on each side.
                int minRow = (int)Math.Floor((double)width / 2 / tileWidth) + 1;
                int minCol = (int)Math.Floor((double)height / 2 / tileHeight) + 1;
                // Both limits are the last tile index at this zoom, 2^zoom - 1 (1023 at zoom 10),
                // and clamp the range at the edges of the world.
                int maxRow = (int)Math.Pow(2, zoom) - 1;
                int maxCol = (int)Math.Pow(2, zoom) - 1;
                // Clamped start and end indices. With the centre tile at index 1 and a span of 2,
                // the range becomes 0..3 rather than -1..3.
                int numRow = col - minRow < 0 ? 0 : col - minRow;
                int numCol = row - minCol < 0 ? 0 : row - minCol;
                int numRowEnd = col + minRow > maxCol ? maxCol : col + minRow;
                int numColEnd = row + minCol > maxRow ? maxRow : row + minCol;
                // Tiles still downloading draw on pool threads, so the image and its Graphics are
                // replaced under the same lock as their drawing.
                lock (this.resultLock)
                {
                    if (resultImg != null)
                    { resultImg.Dispose(); }
                    // Sized to whole tiles of the clamped range, e.g. 5 by 5 tiles gives 1280 by
                    // 1280 pixels. DrawTile positions tiles by screen offset, not by their place
                    // in this range.
                    resultImg = new Bitmap(tileWidth * (numRowEnd - numRow + 1), tileHeight * (numColEnd - numCol + 1));//创建图片对象。这里取256的整数倍。
                    if (resultGraphics != null)
                    { this.resultGraphics.Dispose(); }
                    this.resultGraphics = Graphics.FromImage(resultImg);
                }
                #region 删除不存在的，创建新的
                // A new zoom level or map type makes every existing tile stale. So the cache table
                // for this zoom is created, and every tile is disposed before the grid is emptied.
                if (this.zoomChanged || this.TypeChanged)
                {
                    this.mapDB.CreateTable(zoom);
                    //清除不需要的层级的tileGrid
                    foreach (var kd in tileGrid.Keys)
                    { tileGrid[kd].Dispose(); }
                    tileGrid.Clear();
                }
                {
                    // Works on a copy of the values because entries are removed from tileGrid
                    // inside the loop, which the dictionary's enumerator would not allow.
                    MapTile[] mapTiles = new MapTile[tileGrid.Count];
                    tileGrid.Values.CopyTo(mapTiles, 0);
                    #region 是否移除地图块 ，防止外存不够用关键代码
                    //这将有助于
                    //内存和CPU
                    for (int i = 0; i < mapTiles.Length; i++)
                    {
                        if (mapTiles[i].Row > numRowEnd || mapTiles[i].Row < numRow ||
                            mapTiles[i].Col > numColEnd || mapTiles[i].Col < numCol)
                        {//根据地图块名称来移除！
                            mapTiles[i].Dispose();
                            // The key is rebuilt from the current zoom and the tile's indices, in
                            // the same zoom_row_col form used when tiles are added below.
                            String sGridKey = zoom.ToString() + "_" + mapTiles[i].Row + "_" + mapTiles[i].Col;
                            tileGrid.Remove(sGridKey);
                        }
                    }
                    #endregion
                    #region 创建新的地图放入视图
                    // Adds a MapTile for each index pair in range that is not in the grid yet.
                    // Tiles already present keep their image and are only redrawn by LoadMap.
                    for (int j = numRow; j <= numRowEnd; j++)
                    {
                        for (int k = numCol; k <= numColEnd; k++)
                        {
                            String sGridKey = zoom.ToString() + "_" + j.ToString() + "_" + k.ToString();
                            if (!this.tileGrid.ContainsKey(sGridKey))
                            {//网格划分：根据数据库
                                MapTile mapTile = new MapTile(j, k, this);
                                mapTile.Layer = this;
                                tileGrid.Add(sGridKey, mapTile);
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
        }
        /// <summary>
        /// 从缓存或网络加载地图。只读矩形区域
        /// </summary>
        public void LoadMap()
        {
            this.LoadGrid();
            // Returns when the grid is empty, as it is before the first centre has been set.
            if (this.tileGrid.Count < 1)
                return;
            if (this.progressBar != null)
                this.progressBar.Invoke(new Delegate_SetProgressBarPro(this.SetProgressBarPro), this.tileGrid.Count, 0, 1);
            // Must be set before the first DrawTile below, because DrawTile counts it down and
            // raises Load when it reaches zero.
            Maximum = this.tileGrid.Count;
            foreach (var kvp in this.tileGrid.Keys)
            {
                MapTile tile = this.tileGrid[kvp];
                if (tile.Img == null)
                {
                    // A tile with no image is first tried through GetFileImage. Only when that
                    // fails is a network fetch queued on the thread pool, with the tile passed as
                    // state.
                    if (!tile.GetFileImage())
                    { System.Threading.ThreadPool.QueueUserWorkItem((state) => GetUrlMap((MapTile)state), tile);  }
                    else { this.DrawTile(tile); }
                }
                else { this.DrawTile(tile); }
            }
            // Shows what has been drawn so far; tiles still downloading appear when GetUrlMap
            // refreshes again.
            this.refresh();
        }
        /// <summary>
        /// 加载地图委托
        /// </summary>
        /// <param name="mapTile"></param>
        private void GetUrlMap(MapTile mapTile)
        {
            // A failed fetch still steps the progress bar, but it is not drawn, saved or counted
            // down in Maximum. A fetched tile is drawn and shown, then written to the tile's own
            // MapDB.
            if (!mapTile.GetUrlMap())
            {
                if (progressBar != null)
                    this.progressBar.Invoke(new Delegate_ProgressBarStep(ProgressBarStep));
                return;
            }
            this.DrawTile(mapTile);
            this.refresh();
            mapTile.MapDB.update(mapTile.Row, mapTile.Col, mapTile.Zoom, mapTile.Img);
        }
        /// <summary>
        /// 绘制地图
        /// </summary>
        /// <param name="mapTile"></param>
        private void DrawTile(MapTile mapTile)
        {
            // Screen position of the tile's top-left corner. With an 800-wide control, centre
            // pixel X 1000 and Row 3, tileX = 400 - 1000 + 768 = 168.
            int tileX = this.width / 2 - this.projectPixelCenter.X + mapTile.Row * tileWidth;
            int tileY = this.height / 2 - this.projectPixelCenter.Y + mapTile.Col * tileHeight;
            try
            {
                // Tiles finish on thread-pool threads, so drawing onto the shared Graphics is
                // serialised by a lock that LoadGrid also takes to replace it.
                lock (this.resultLock)
                {
                    this.resultGraphics.DrawImage(mapTile.Img, tileX, tileY);
                }
            }
            // A tile that could not be drawn is not counted, so Load does not report it drawn.
            catch (Exception) { return; }
            if (progressBar != null)
            {
                this.progressBar.Invoke(new Delegate_ProgressBarStep(ProgressBarStep));
                // Counts tiles still to be drawn; only when it reaches zero is Load raised, so it
                // must be set to the tile count before any draw. Pool threads count it down at
                // once, so the decrement is interlocked.
                // Load is raised only when a progress bar is set, because this countdown sits
                // inside that check.
                if (System.Threading.Interlocked.Decrement(ref Maximum) == 0)
                {
                    // Sleeps 200 ms on whichever thread drew the last tile, possibly a pool
                    // thread, and raises Load there, so handlers that touch controls must marshal
                    // to the UI thread.
                    System.Threading.Thread.Sleep(200);
                    LoadEventArgs load1 = new LoadEventArgs();
                    if (Load != null)
                    {
                        Load(this, load1);
                    }
                }
            }
        }
        /// <summary>
        /// 绘制单点
        /// </summary>
        /// <param name="x">屏幕中的x</param>
        /// <param name="y">屏幕中的y</param>
        /// <param name="r">点的半径</param>
        /// <param name="color">点的颜色</param>
        public void DrawingPoint(int x, int y, int r, Color color)
        {
            // Draws the icon in an r by r square centred on (x, y) of the composed bitmap; x 100
            // with r 16 gives a left edge of 92. It appears on screen only after the next refresh.
            lock (this.resultLock)
                this.resultGraphics.DrawIcon(MapLib.Resources._1616, new Rectangle(x - r / 2, y - r / 2, r, r));
        }
        /// <summary>
        /// 屏幕点转投影坐标系点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Sky.BaseTypes.Pixel ScreenPointToProjectPixelPoint(Point point)
        {
            // Offsets the screen point from the control centre and adds the centre pixel. With
            // width 800, centre X 1000 and point X 500, x = 500 - 400 + 1000 = 1100;
            // ProjectPixelPointToScreenPoint reverses this.
            int x = point.X - width / 2 + projectPixelCenter.X;
            int y = point.Y - height / 2 + projectPixelCenter.Y;
            return new Sky.BaseTypes.Pixel(x, y);
        }
        /// <summary>
        /// 投影坐标系点转屏幕点
        /// </summary>
        /// <param name="pixel"></param>
        /// <returns></returns>
        public Point ProjectPixelPointToScreenPoint(Sky.BaseTypes.Pixel pixel)
        {
            int x1 = pixel.X - projectPixelCenter.X + this.width / 2;
            int y1 = pixel.Y - projectPixelCenter.Y + this.height / 2;
            return new Point(x1, y1);
        }
        /// <summary>
        ///投影坐标系点转Google地理坐标系点
        /// </summary>
        /// <param name="pixel"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public static Sky.BaseTypes.LonLat ProjectPixelPointToLonLat(Sky.BaseTypes.Pixel pixel, int zoom)
        {
            // Static, so the zoom is passed in; Click and Pan call it with the current zoom.
            double longitude = Sky.Help.Utils.getWGS84Longitude(pixel.X, zoom);
            double latitude = Sky.Help.Utils.getWGS84Latitude(pixel.Y, zoom);
            return new Sky.BaseTypes.LonLat(longitude, latitude);
        }
        /// <summary>
        /// 地理坐标系点转投影坐标系点
        /// </summary>
        /// <param name="lonlat"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public Sky.BaseTypes.Pixel LonlatToProjectPixelPoint(Sky.BaseTypes.LonLat lonlat, int zoom)
        {
            // Number of tiles across the world at this zoom.
            double mapsize = Math.Pow(2, zoom);
            //地理从西向东[180*(-1)，180]
            double mapLogLength = 1.0 * (180 + lonlat.Lon) / 360;//经度范围标准化到[0,1)内
            //地理纬度不是线性增长问题使用墨卡托投影map
            double mapLatLength = Sky.Help.Utils.getMercatordlat(lonlat.Lat, zoom);//纬度范围标准化到[0,1)内
            // Longitude scales linearly: lon 0 at zoom 1 gives 0.5 * 2 * 256 = 256, the middle of
            // a 512-pixel world, and lon -180 gives 0. The latitude helper takes the zoom itself,
            // so its result is only multiplied by 256. SetCenter and LoadGrid use the Utils
            // converter instead of this method.
            double xPixel = (256 * (mapLogLength * mapsize));
            double yPixel = (256 * mapLatLength);
            return new Sky.BaseTypes.Pixel((int)xPixel, (int)yPixel);
        }
        /// <summary>
        /// 地图平移：根据提供的x和y上的地  图像素的量
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Pan(int dx, int dy)
        {
            // Refused below MIN_ZOOM. Both flags are cleared so LoadGrid keeps the tiles still in
            // view and fetches only the newly exposed ones.
            if (zoom < MIN_ZOOM) return;
            this.zoomChanged = this.TypeChanged = false;
            this.projectPixelCenter.X += dx; 
            this.projectPixelCenter.Y += dy;
            // The field is set directly, so a pan does not update lastCenter.
            this.lgCenter = ProjectPixelPointToLonLat(this.projectPixelCenter, zoom);
            LoadMap();
        }
        #endregion
        #region 鼠标事件

        private Point sPoint;
        private Point ePoint;
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            this.sPoint = new Point(e.X, e.Y);
            // ePoint still holds the previous press, so two right-button presses at the same pixel
            // switch to the pan tool. The field is set without the MapTool setter, so ToolChange
            // is raised here by hand and the map reloads once.
            if (e.Button == MouseButtons.Right && ePoint == e.Location)
            {
                if (this.mapTool != MapAction.Pan)
                {
                    this.mapTool = MapAction.Pan;
                    //地图工具改变！
                    ToolChangeEventArgs toolchangeEventArgs = new ToolChangeEventArgs();
                    if (ToolChange != null)
                    {
                        ToolChange(this, toolchangeEventArgs);
                    }
                }
                LoadMap();
            }
            this.ePoint = new Point(e.X, e.Y);
        }
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.mapTool == MapAction.MoveZoomIn || this.mapTool == MapAction.MoveZoomOut)
                {
                    // Repaints the control to wipe the previous rubber band, then draws the
                    // current rectangle straight onto the control, not into resultImg, so the next
                    // Refresh erases it.
                    pictureBox1.Refresh();
                    int offsetX = e.X - sPoint.X;
                    int offsetY = e.Y - sPoint.Y;
                    Graphics g = this.pictureBox1.CreateGraphics();
                    // 制作实心矩形框

                    int w1 = Math.Abs(offsetX);
                    int h1 = Math.Abs(offsetY);
                    int x1 = Math.Min(e.X, sPoint.X);
                    int y1 = Math.Min(e.Y, sPoint.Y);

                    using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Green))
                        g.DrawRectangle(pen, x1, y1, w1, h1);
                    g.Dispose();  
                }
            }
        }
        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int offsetX = e.X - sPoint.X;
                int offsetY = e.Y - sPoint.Y;
                if (this.mapTool == MapAction.Pan)
                {
                    // Moves the centre opposite to the drag so the map follows the cursor:
                    // dragging 50 pixels right calls Pan(-50, 0).
                    if (offsetX != 0 || offsetY != 0)
                        this.Pan(-offsetX, -offsetY);
                }
                if (this.mapTool == MapAction.MoveZoomIn || this.mapTool == MapAction.MoveZoomOut)
                {
                    try
                    {
                        Graphics g = this.pictureBox1.CreateGraphics();
                        // 制作实心矩形框

                        int w1 = Math.Abs(offsetX);
                        int h1 = Math.Abs(offsetY);
                        int x1 = Math.Min(e.X, sPoint.X);
                        int y1 = Math.Min(e.Y, sPoint.Y);
                        int x2 = Math.Max(e.X, sPoint.X);
                        int y2 = Math.Max(e.Y, sPoint.Y);

                        using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Green))
                            g.DrawRectangle(pen, x1, y1, w1, h1);
                        g.Dispose();

                        //地面坐标，前提:1.从左到右从上到下数(x1,y1)(x2,y2).
                        //lonlatMin为roadmap_4_15_6左下角地理坐标，以度数形式显示，
                        //lonlatMax为roadmap_4_15_6右上角地理坐标，以度数形式显示。
                        Sky.BaseTypes.LonLat lonlatMin = this.ScreenPointToLonLat(new Point(x1, y1));
                        Sky.BaseTypes.LonLat lonlatMax = this.ScreenPointToLonLat(new Point(x2, y2));
                        if (lgCenter != null)
                            this.lastCenter = new Sky.BaseTypes.LonLat(this.lgCenter.Lon, this.lgCenter.Lat);
                        // The new centre is the midpoint of the box's two corners in lon/lat. It
                        // is set before the zoom math, so it stays even if that math throws.
                        this.lgCenter = new Sky.BaseTypes.LonLat(lonlatMin.Lon / 2 + lonlatMax.Lon / 2, lonlatMin.Lat / 2 + lonlatMax.Lat / 2);
                        // A zero-width or zero-height box, such as a click without a drag, divides
                        // by zero here. The empty catch swallows it, so the map reloads at the box
                        // centre without zooming.
                        int w2 = this.width / w1;
                        int h2 = this.height / h1;
                        int wh = this.width * this.height / (w1 * h1);
                        // k is the smallest ratio of control to box. An 800 by 600 control with a
                        // 100 by 100 box gives 8, 6 and 48, so k is 6 and zoom changes by 2; k of
                        // 8 or more changes it by 3, and k under 4 by 1.
                        int k = Math.Min(w2, Math.Min(h2, wh));
                        int zoomk;
                        if (k>= 8 )
                            zoomk = 3;
                        else if (k >= 4 )
                            zoomk = 2;

                        else { zoomk = 1; }
                        //二次放大
                        if (this.mapTool == MapAction.MoveZoomIn)
                        {
                            // Clamps at the bounds and stores the step actually taken in zoom_K,
                            // e.g. zoom 16 plus 3 becomes 17 with zoom_K 1.
                            if (zoom + zoomk > MAX_ZOOM)
                            {
                                this.zoom_K = MAX_ZOOM - zoom;
                                zoom = MAX_ZOOM;
                            }
                            else
                            {
                                this.zoom_K = zoomk;
                                zoom += zoom_K;
                            }
                        }
                        else //二次缩小
                        {
                            // Zooming out uses the same step, so a smaller box zooms out further.
                            if (zoom - zoomk < MIN_ZOOM)
                            {
                                this.zoom_K = MIN_ZOOM - zoom;
                                zoom = MIN_ZOOM;
                            }
                            else
                            {
                                this.zoom_K = -1 * zoomk;
                                zoom += zoom_K;
                            }
                        }
                        // zoom was changed through the field, so zoomChanged is set here by hand
                        // for LoadGrid to rebuild the grid.
                        this.zoomChanged = true; 
                    }
                    catch (Exception) { }
                    LoadMap();
                }
            }
        }
        private void pictureBox1_DoubleClick(object sender, EventArgs e)
        {

        }
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (zoom < MIN_ZOOM)
                return;
            #region 点击操作
            // Click carries no position, so the point recorded by MouseDown is taken as the
            // clicked spot.
            int offsetX = sPoint.X - this.Width / 2;
            int offsetY = sPoint.Y - this.height / 2;
            // (1)地图工具栏的基础操作：获取鼠标点击的投影坐标，并获取相应的地理坐标
            //获取投影坐标
            Sky.BaseTypes.Pixel pixel = new Sky.BaseTypes.Pixel(projectPixelCenter.X + offsetX, projectPixelCenter.Y + offsetY); 
            //根据投影坐标获取地理坐标
            Sky.BaseTypes.LonLat lonlat = ProjectPixelPointToLonLat(pixel, zoom); 
            //(2)根据不同的地图类型操作
            if (this.mapTool == MapAction.ZoomIn)
            {
                // The field is assigned directly, so lastCenter keeps its old value. At MAX_ZOOM
                // the centre changes, but nothing reloads until a later load.
                lgCenter = lonlat;
                if (zoom >= MAX_ZOOM)
                    Zoom = MAX_ZOOM;
                else
                {
                    Zoom = zoom + 1;
                    //定点放大
                    LoadMap();
                }
            }
            if (this.mapTool == MapAction.ZoomOut)
            {
                lgCenter = lonlat;
                if (zoom <= MIN_ZOOM)
                    Zoom = MIN_ZOOM;
                else
                {
                    // Mirrors ZoomIn: the Zoom property flags zoomChanged, and LoadMap rebuilds
                    // the grid around the clicked point.
                    Zoom = zoom - 1;
                    LoadMap();
                }
            }
            #endregion
        }
        /// <summary>
        /// 屏幕点转经纬度
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Sky.BaseTypes.LonLat ScreenPointToLonLat(Point point)
        {
            // Uses the Utils converter with the current zoom rather than this class's static
            // ProjectPixelPointToLonLat.
            return Sky.Help.Utils.ProjectPixelPointToLonLat(ScreenPointToProjectPixelPoint(point), zoom);
        }
        /// <summary>
        /// 经纬度转屏幕点
        /// </summary>
        /// <param name="lonlat"></param>
        /// <returns></returns>
        public Point LonLatToScreenPoint(Sky.BaseTypes.LonLat lonlat)
        {
            return ProjectPixelPointToScreenPoint(Sky.Help.Utils.LonlatToProjectPixelPoint(lonlat, zoom));
        }
        #endregion
        #region 分配区域的地图
        /// <summary>
        /// 加载区域的矢量层
        /// </summary>
        /// <param name="lonlatMin">左上角地理经纬</param>
        /// <param name="lonlatMax">右下角地理经纬</param>
        public void Updata(Sky.BaseTypes.LonLat lonlatMin,Sky.BaseTypes.LonLat lonlatMax)
        {
            // The corner lon/lat values become tile indices at the current zoom; indices 3..5
            // across and 2..3 down give Maximum = 3 * 2 = 6. The loops only run when the max
            // indices are at least the min ones, as with lonlatMin at the top-left.
            int minRow = Sky.Help.Utils.getMercatorLongitude(lonlatMin.Lon, this.zoom);
            int minCol = Sky.Help.Utils.getMercatorLatitude(lonlatMin.Lat, this.zoom);
            int maxRow = Sky.Help.Utils.getMercatorLongitude(lonlatMax.Lon, this.zoom);
            int maxCol = Sky.Help.Utils.getMercatorLatitude(lonlatMax.Lat, this.zoom);
            this.Maximum=(maxRow-minRow+1)*(maxCol-minCol+1);
            if (this.progressBar != null)
                this.progressBar.Invoke(new Delegate_SetProgressBarPro(this.SetProgressBarPro), this.Maximum, 0, 1);
            for (int i = minRow; i < maxRow + 1; i++)
            {
                for (int j = minCol; j < maxCol + 1; j++)
                {
                    string tileKey = this.zoom + "_" + i + "_" + j;
                    // Every index in the range must already be in tileGrid, or the indexer throws
                    // KeyNotFoundException. The old entry is disposed but stays in the grid and
                    // receives the new tile's image.
                    this.tileGrid[tileKey].Dispose();
                    MapTile tile = new MapTile(i, j, this);
                    // Runs the fetch synchronously on the calling thread, which also draws,
                    // refreshes and writes the cache for each tile.
                    GetUrlMap(tile);
                    this.tileGrid[tileKey].Img = tile.Img;
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Shared countdown of tiles still to draw in the current batch. LoadMap and Updata set it,
        /// and DrawTile decrements it.
        /// </summary>
        int Maximum;
        /// <summary>
        /// The composed view that DrawTile paints and MapRefresh shows; LoadGrid replaces it with a
        /// new Bitmap on every load.
        /// </summary>
        public Bitmap resultImg;
        public Graphics resultGraphics;
        /// <summary>
        /// Guards resultImg and resultGraphics across LoadGrid, DrawTile and DrawingPoint.
        /// </summary>
        readonly object resultLock = new object();
    }
}

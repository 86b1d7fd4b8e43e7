/*
 * Downloads map tiles for a longitude/latitude box over a zoom range from Google-style or Baidu
 * tile servers, and packs each map type into loose JPEGs, a binary .GCPS pyramid and a text .GCP
 * descriptor. A constructor snaps the box to whole tiles through getGrid_Num_Space, filling grid,
 * Gcp_grid and the totals. Start writes the task record to a .dat file and LastSave.dat, then runs
 * Start(MapType) per type while boolStart stays true. Each run obtains every tile, builds
 * per-level blocks in GCPS_grid, writes the outputs and raises Completed. The static IsBaiduMap,
 * shared by all instances, picks the path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Threading;
using System.Security.Cryptography;
using Sky.BaseTypes;
using MapLib.Files;
using Newtonsoft.Json;
using MapLib.Sky.Tools;
using MapLib.Sky.Help;
using Sky.Help;
namespace Sky.Help
{
    /// <summary>
    /// Progress updates go through progressBar.Invoke, so the download methods can run on a thread
    /// other than the one that owns the bar. Cancellation is the boolStart flag, which the tile
    /// loops check before each tile.
    /// </summary>
    public class GMapDownLoader
    {      
        #region 百度坐标系下转WGS!84坐标系下
        const double pi = 3.1415926535897932384626;
        const double a = 6378245.0;
        const double ee = 0.00669342162296594323;
        /// <summary>
        /// Shifts a point by an offset built from transformLat and transformLon, evaluated relative
        /// to longitude 105 and latitude 35. A point outside the box tested by outOfChina comes
        /// back unchanged. Google2Wgs84 uses this to measure the offset at a point.
        /// </summary>
        public static LonLat transform(double wgLon, double wgLat)
        {
            double retLat =0, retLon = 0;
            // outOfChina takes latitude first, and this call passes wgLat then wgLon, so each
            // value is compared with its own bounds.
            if (outOfChina(wgLat, wgLon))
            {
                retLat = wgLat;
                retLon = wgLon;
                return new LonLat(retLon,retLat);
            }
            double dLat = transformLat(wgLon - 105.0, wgLat - 35.0);
            double dLon = transformLon(wgLon - 105.0, wgLat - 35.0);
            // The raw offsets are turned into degrees. dLat is divided by a meridian radius term
            // built from magic and its square root. dLon is divided by a parallel radius term that
            // includes cos(radLat), so the same raw offset gives a larger longitude change farther
            // from the equator.
            double radLat = wgLat / 180.0 * pi;
            double magic = Math.Sin(radLat);
            magic = 1 - ee * magic * magic;
            double sqrtMagic = Math.Sqrt(magic);
            dLat = (dLat * 180.0) / ((a * (1 - ee)) / (magic * sqrtMagic) * pi);
            dLon = (dLon * 180.0) / (a / sqrtMagic * Math.Cos(radLat) * pi);
            retLat = wgLat + dLat;
            retLon = wgLon + dLon;
            return new LonLat(retLon,retLat);
        }

        /**
         * 判断是否在国内，不在国内则不做偏移
         *
         * @param lat
         * @param lon
         * @return
         */
        private static Boolean outOfChina(double lat, double lon)
        {
            // Points on a bound count as inside. Only values strictly beyond 72.004 to 137.8347 in
            // longitude, or 0.8293 to 55.8271 in latitude, return true.
            if (lon < 72.004 || lon > 137.8347)
                return true;
            if (lat < 0.8293 || lat > 55.8271)
                return true;
            return false;
        }

        /// <summary>
        /// Returns a raw latitude offset as a polynomial in x and y plus sine series. transform
        /// passes x and y as differences from 105 and 35 and scales the result to degrees.
        /// </summary>
        private static double transformLat(double x, double y)
        {
            double ret = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * pi) + 20.0 * Math.Sin(2.0 * x * pi)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(y * pi) + 40.0 * Math.Sin(y / 3.0 * pi)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(y / 12.0 * pi) + 320 * Math.Sin(y * pi / 30.0)) * 2.0 / 3.0;
            return ret;
        }


        /// <summary>
        /// Same form as transformLat with its own coefficients. Its last two sine series run over x
        /// instead of y, so this offset varies mainly with the longitude difference.
        /// </summary>
        private static double transformLon(double x, double y)
        {
            double ret = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * pi) + 20.0 * Math.Sin(2.0 * x * pi)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(x * pi) + 40.0 * Math.Sin(x / 3.0 * pi)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(x / 12.0 * pi) + 300.0 * Math.Sin(x / 30.0 * pi)) * 2.0 / 3.0;
            return ret;
        }

        /// <summary>
        /// Removes the fixed 0.0065/0.006 shift, then, in polar form, trims the radius by
        /// 0.00002·sin(y·X_pi) and the angle by 0.000003·cos(x·X_pi). Google2Baidu applies the
        /// opposite trims and adds the shift back. Each method evaluates its small terms at a
        /// different point, so a round trip through both lands close to the start but not exactly
        /// on it.
        /// </summary>
        private LonLat Baidu2Google(double bd_lon, double bd_lat)
        {
            double X_pi = Math.PI * 3000.0 / 180.0;
            double x = bd_lon - 0.0065, y = bd_lat - 0.006;
            double z = Math.Sqrt(x * x + y * y) - 0.00002 * Math.Sin(y * X_pi);
            double theta = Math.Atan2(y, x) - 0.000003 * Math.Cos(x * X_pi);
            double gg_lon = z * Math.Cos(theta); 
            double gg_lat = z * Math.Sin(theta);
            return new LonLat(gg_lon, gg_lat);
        }
        private LonLat Google2Baidu(double gg_lon, double gg_lat) 
        {
            double X_pi = Math.PI * 3000.0 / 180.0;
            double x = gg_lon, y = gg_lat;
            double z = Math.Sqrt(x * x + y * y) + 0.00002 * Math.Sin(y * X_pi);
            double theta = Math.Atan2(y, x) + 0.000003 * Math.Cos(x * X_pi);
            double bd_lon = z * Math.Cos(theta) + 0.0065;
            double bd_lat = z * Math.Sin(theta) + 0.006;
            return new LonLat(bd_lon, bd_lat);
        }
        /// <summary>
        /// Approximates the inverse of transform. transform(G) minus G is the offset at G, and
        /// subtracting that offset from G gives a point whose forward shift lands near G. Outside
        /// the outOfChina box the offset is zero and the input comes back as is. The result is the
        /// corner written into the .GCP text.
        /// </summary>
        private LonLat Google2Wgs84(double G_lon,double G_lat)
        {
            LonLat wgs84 = transform(G_lon,G_lat);
            double mgLat = wgs84.Lat-G_lat;
            double mgLon = wgs84.Lon-G_lon;
            return new LonLat(G_lon-mgLon,G_lat-mgLat);
        }
        #endregion

        /// <summary>
        /// Per-type tile store, opened in Start(MapType) and closed and set to null at the end of
        /// that run. Dispose closes it only when a run stopped early and left it set.
        /// </summary>
        private SaveMap mapDB;
        /// <summary>
        /// Points at one entry of MapDataBase, the cache shared across tasks. It is never closed
        /// here.
        /// </summary>
        private SaveMap mapCacheDB;

        /// <summary>
        /// The box as given to a constructor. The Point_ fields hold the same box after snapping to
        /// tile edges, and those snapped values are what the task files record.
        /// </summary>
        private double left;
        private double right;
        private double top;
        private double bottom;
        private int zoomMin;
        private int zoomMax;
        private ProgressBar progressBar;
        public event CompletedEventHandler Completed;

        private string savePath;
        public Image SelectImage;
        public string TaskName;
        string LastSave;
        private string TaskInfoFile;
        private string TaskDateFile;
        private string maptypeFile;
        private string mapGcp;
        private string mapGcpInfo;
        private string mapGCPS;
        public int TaskNum;
        public int AllNum;
        public string strAllNum;
        public string strDiskSpace;
        public int CompletedNum;
        public int FailedNum;

        public int m_OneFloor;  //单个级别下的，存储量
        public int y_Onefloor_offset;  //单个级别下累计的
        public int Selectfloor_offset; //单个级别下的，存储偏移
        public int m_ALLFloor;  //所有级别下的，存储量
        public int y_ALLfloor_offset;  //所有级别下累计的
        public int ALLSelectfloor_offset; //所有级别下的，存储偏移

        /// <summary>
        /// Pixel size of SelectImage, recorded by Start. Start(MapType) divides OutPutSelectmwidth
        /// and OutPutSelectmheight by these values. If they are left at 0, the double divisions
        /// give infinity or NaN instead of throwing.
        /// </summary>
        public int SelectImageWsize;
        public int SelectImageHsize;
        public double OutPutSelectmwidth;
        public double OutPutSelectmheight;
        public double x_W;
        public double x_H;
        public double Last_W;
        public double Last_H;
        private double Point_Left;
        private double Point_Right;
        private double Point_Top;
        private double Point_Bottom;
        /// <summary>
        /// Tiles per second, taken from the time between the last two finished tiles.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Run flag. Start and both tile loops return as soon as they see it false, and Dispose
        /// clears it. A caller must set it to true before Start, or Start returns right after
        /// writing the headers.
        /// </summary>
        public bool boolStart;
        public List<MapType> mapTypes;
        /// <summary>
        /// Static, so one value serves every instance. The second constructor sets it from
        /// mapTypes[0]; the FileTask constructor leaves whatever an earlier construction set.
        /// </summary>
        public static bool IsBaiduMap = false;
        /// <summary>
        /// Fallback folder that Start uses when savePath is null or empty.
        /// </summary>
        public static string WorkPath;

        private double C = 6378137;  //用于计算经纬度
        private DateTime Lasttime = DateTime.Now;

        /// <summary>
        /// Four interchangeable hosts. Each tile picks one with rnd.Next(4), which spreads the
        /// requests across them.
        /// </summary>
        private string[] server_urls = {
										   "http://mt0.google.cn/vt/",
										   "http://mt1.google.cn/vt/",
										   "http://mt2.google.cn/vt/",
										   "http://mt3.google.cn/vt/"
									   };

        /// <summary>
        /// Indexed by (int)maptype, so each entry's position must follow MapType's numeric values.
        /// Entry 3 is also fetched as the overlay for every satellite tile.
        /// </summary>
        private string[] MapType_urls = {
                                           "lyrs=m@234000000&hl=zh-CN&gl=cn&src=app",   //http://mt0.google.cn/vt/lyrs=m@234000000&hl=zh-CN&gl=CN&x=0&y=0&z=0&src=app

										   "lyrs=s@234000000&hl=zh-CN&gl=CN&src=app",

										   "lyrs=t@128,r@177000000&hl=zh-CN&gl=CN&src=app",

                                           "lyrs=h@234000000&hl=zh-CN&gl=cn&src=app"    //http://mt0.google.cn/vt/lyrs=m@234000000&hl=zh-CN&gl=CN&x=0&y=0&z=0&src=app
										   };

        /// <summary>
        /// Baidu road tiles come from these hosts and Baidu satellite tiles from BaiduSate_urls. A
        /// single random index k picks the host for both within one tile.
        /// </summary>
        private string[] BaiduServer_urls = {
										   "http://online0.map.bdimg.com/tile/?qt=tile",
										   "http://online1.map.bdimg.com/tile/?qt=tile",
										   "http://online2.map.bdimg.com/tile/?qt=tile",
										   "http://online3.map.bdimg.com/tile/?qt=tile"
									   };
        private string[] BaiduSate_urls = {
										   "http://shangetu0.map.bdimg.com/it/",
										   "http://shangetu1.map.bdimg.com/it/",
										   "http://shangetu2.map.bdimg.com/it/",
										   "http://shangetu3.map.bdimg.com/it/"
									   };
        /// <summary>
        /// Shared cache stores, opened when the downloader is constructed and indexed by
        /// (int)maptype in Start(MapType). A map type whose value is 4 or more has no slot, and the
        /// lookup throws IndexOutOfRangeException.
        /// </summary>
        private SaveMap[] MapDataBase = new SaveMap[] {
														new SaveMap(MapFile.MapCachePath + @"\roadmap.db"),
														new SaveMap(MapFile.MapCachePath + @"\satellite.db"),
														new SaveMap(MapFile.MapCachePath + @"\terrain.db"),
                                                        new SaveMap(MapFile.MapCachePath + @"\location.db")
													    };


        /// <summary>
        /// Keyed by level number. On the Google path each value is {startX, endX, startY, endY}. On
        /// the Baidu path the y entries are swapped to {startX, endX, endY, startY}, so its tile
        /// loop counts rows downward.
        /// </summary>
        private Dictionary<int, int[]> grid = new Dictionary<int, int[]>();//下载的层级数
        /// <summary>
        /// Keyed by distance from the finest level, so key 0 is the level with the most tiles. Each
        /// value is {columns, rows} for that level.
        /// </summary>
        private Dictionary<int, int[]> Gcp_grid = new Dictionary<int, int[]>();//控制点使用的层级数
        /// <summary>
        /// Per-level tile blocks for the map type being processed, keyed like Gcp_grid. They are
        /// read back in key order when the .GCPS file is written, and cleared at the start of each
        /// Start(MapType).
        /// </summary>
        private Dictionary<int, MemoryStream> GCPS_grid = new Dictionary<int, MemoryStream>();//存放GCPS数据


        /// <summary>
        /// Grows with each finished map type and is never cleared here, so every TaskCompleted line
        /// lists all types finished so far by this instance.
        /// </summary>
        public List<MapType> mapTypesComplete = new List<MapType>();


        public bool IsFileDownLoad;
        /// <summary>
        /// Takes the box, zoom range, folder, name and types from a stored task and marks it as a
        /// file download, which keeps the given left and right edges unsnapped. It neither sets
        /// IsBaiduMap nor checks the folder, so the static value left by an earlier construction
        /// picks the path.
        /// </summary>
        public GMapDownLoader(FileTask fileTask)
        {
            Task task = fileTask.Taskinfo;
            this.left = task.left;
            this.right = task.right;
            this.top = task.top;
            this.bottom = task.bottom;
            this.zoomMax = task.zoomMax;
            this.zoomMin = task.zoomMin;
            this.savePath = task.savePath;
            this.TaskName = task.TaskName;
            this.mapTypes = fileTask.Tasktype.mapTypes;
            this.IsFileDownLoad = true;

            getGrid_Num_Space();
        }
        /// <summary>
        /// Builds a downloader from explicit values. mapTypes must hold at least one entry, because
        /// mapTypes[0] is read at once.
        /// </summary>
        public GMapDownLoader(double left, double top, double right, double bottom, int zoomMin, int zoomMax, string savePath, List<MapType> mapTypes)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
            this.zoomMax = zoomMax;
            this.zoomMin = zoomMin;
            this.savePath = savePath;
            this.mapTypes = mapTypes;
            this.IsFileDownLoad = false;

            // Only the first type decides the path, and every later type in the list is downloaded
            // the same way. A type with no case here leaves the static flag as it was.
            switch (mapTypes[0])
            {
                case MapType.roadmap:
                    IsBaiduMap = false;
                    break;
                case MapType.satellite:
                    IsBaiduMap = false;
                    break;
                case MapType.terrain:
                    IsBaiduMap = false;
                    break;
                case MapType.baidumap:
                    IsBaiduMap = true;
                    break;
                case MapType.baidusatemap:
                    IsBaiduMap = true;
                    break;
                default:
                    break;
            }

            // IsBaiduMap is set before this check, so a constructor that throws here has still
            // changed the shared flag.
            if (!Directory.Exists(savePath)) { throw (new Exception("The savePath  is not Exit.")); }

            getGrid_Num_Space();
        }
        /// <summary>
        /// Turns the box into per-level tile ranges in grid and their sizes in Gcp_grid. It also
        /// computes the tile count TaskNum, AllNum across all types, and the display strings
        /// strAllNum and strDiskSpace. It sets the Point_ edges that Start writes out as well.
        /// </summary>
        private void getGrid_Num_Space()
        {
            // The dictionaries and the count are cleared first because Dictionary.Add throws on a
            // repeated key, so a second call would otherwise fail.
            grid.Clear();
            Gcp_grid.Clear();
            TaskNum = 0;

            if (IsBaiduMap == false)
            {
                int[] startTile;
                int[] endTile;
                if (this.IsFileDownLoad == false)
                {
                    int[] leftTopTile = coord_to_tile(left, top, zoomMin);
                    int[] rightBottomTile = coord_to_tile(right, bottom, zoomMin);

                    // The left edge of the first tile column is x divided by 2^zoomMin, times 360,
                    // minus 180. For example, column 3 at zoom 3 gives 3/8*360-180 = -45 degrees.
                    Point_Left = (leftTopTile[0] / Math.Pow(2, zoomMin)) * 360 - 180;
                    double n = leftTopTile[1];
                    double PI = Math.PI;
                    double p = Math.Pow(2, zoomMin);
                    // The lines below turn a tile row back into latitude. With k = 1 - 2n/2^z,
                    // the latitude is asin((e^(2πk) - 1) / (e^(2πk) + 1)). For example, z 1 and
                    // row 0 give k = 1 and about 85.0511 degrees. Row 1 at z 1 gives k = 0 and
                    // latitude 0.
                    double p1 = n * 2 / p;
                    double p2 = (1 - p1) * PI;
                    p2 = p2 * 2;

                    double ep = Math.Pow(Math.E, p2);
                    double l1 = Math.Asin((ep - 1) / (ep + 1));
                    Point_Top = l1 * 180 / PI;

                    // Uses the column after the last one, so the box reaches the right edge of the
                    // last tile: column 4 at zoom 3 gives 5/8*360-180 = 45 degrees. The row +1
                    // below likewise reaches the bottom of the last row.
                    Point_Right = ((rightBottomTile[0] + 1) / Math.Pow(2, zoomMin)) * 360 - 180;
                    double n1 = rightBottomTile[1] + 1;
                    double p3 = n1 * 2 / p;
                    double p4 = (1 - p3) * PI;
                    p4 = p4 * 2;
                    double ep1 = Math.Pow(Math.E, p4);
                    double l2 = Math.Asin((ep1 - 1) / (ep1 + 1));
                    Point_Bottom = l2 * 180 / PI;

                    // Re-deriving the tiles from the snapped edges gives startTile and endTile, the
                    // tile span that every zoom level below is scaled from.
                    startTile = coord_to_tile(Point_Left, Point_Top, zoomMin);
                    endTile = coord_to_tile(Point_Right, Point_Bottom, zoomMin);
                    // Cuts the snapped latitudes to 13 decimals, flooring the top and ceiling the
                    // bottom, so each moves slightly inward. This runs after startTile and endTile
                    // are fixed, so it changes only the values written to the task files.
                    double d = Point_Top * 10000000000000;
                    double floor1 = Math.Floor(d);
                    Point_Top = floor1 / 10000000000000;
                    double u = Point_Bottom * 10000000000000;
                    double ceil1 = Math.Ceiling(u);
                    Point_Bottom = ceil1 / 10000000000000;
                }
                else
                {
                    // For a file download only the top and bottom snap to tile rows. Left and
                    // right keep the stored values, and the tile span is derived from them
                    // directly.
                    int[] leftTopTile = coord_to_tile(left, top, zoomMin);
                    int[] rightBottomTile = coord_to_tile(right, bottom, zoomMin);


                    Point_Left = left;
                    double n = leftTopTile[1];
                    double PI = Math.PI;
                    double p = Math.Pow(2, zoomMin);
                    double p1 = n * 2 / p;
                    double p2 = (1 - p1) * PI;
                    p2 = p2 * 2;

                    double ep = Math.Pow(Math.E, p2);
                    double l1 = Math.Asin((ep - 1) / (ep + 1));
                    Point_Top = l1 * 180 / PI;

                    Point_Right = right;
                    double n1 = rightBottomTile[1] + 1;
                    double p3 = n1 * 2 / p;
                    double p4 = (1 - p3) * PI;
                    p4 = p4 * 2;
                    double ep1 = Math.Pow(Math.E, p4);
                    double l2 = Math.Asin((ep1 - 1) / (ep1 + 1));
                    Point_Bottom = l2 * 180 / PI;

                    startTile = coord_to_tile(left, Point_Top, zoomMin);
                    endTile = coord_to_tile(right, Point_Bottom, zoomMin);
                }
                // Levels run from zoomMin up to, but not including, zoomMax. With zoomMin 3 and
                // zoomMax 6 that gives levels 3, 4 and 5, stored in Gcp_grid under keys 2, 1 and
                // 0.
                for (int i = zoomMin; i < zoomMax; i++)
                {
                    int[] levelStart = new int[2];
                    int[] levelEnd = new int[2];
                    // Example: startTile = (3,5), endTile = (4,6), zoomMin 3, i 5. The factor is 4,
                    // so the start is (12,20), the end x is 11 + 2*4 = 19 and the end y is 19 +
                    // 2*4 = 27. That gives 8*8 = 64 tiles.
                    levelStart[0] = Convert.ToInt32(startTile[0] * Math.Pow(2, i - zoomMin));//起点瓦片X
                    levelStart[1] = Convert.ToInt32(startTile[1] * Math.Pow(2, i - zoomMin));//起点瓦片Y
                    levelEnd[0] = Convert.ToInt32((levelStart[0] - 1) + ((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin)));//终点瓦片X
                    levelEnd[1] = Convert.ToInt32((levelStart[1] - 1) + ((endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin)));//终点瓦片Y
                    // The tile count for this level is the column span times the row span, each
                    // scaled by 2^(i-zoomMin). In the example above, 8 by 8 gives 64.
                    int tasknum = Convert.ToInt32((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin) * (endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin));
                    grid.Add(i, new int[] { levelStart[0], levelEnd[0], levelStart[1], levelEnd[1] });
                    int[] levelSize = new int[2];
                    levelSize[0] = Convert.ToInt32((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin));
                    levelSize[1] = Convert.ToInt32((endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin));
                    // The key (zoomMax-1)-i puts the finest level, i = zoomMax-1, at 0, which
                    // Start(MapType) reads as Gcp_grid[0].
                    Gcp_grid.Add((zoomMax - 1) - i, levelSize);
                    TaskNum += tasknum;
                }
                // AllNum counts each tile once per map type, because every type downloads the
                // whole grid.
                AllNum = TaskNum * mapTypes.Count;
                // Groups digits in threes with spaces, building from the right, so 1234567 becomes
                // "1 234 567". When the digit count is a multiple of three the last pass also adds
                // a space, so 123456 becomes " 123 456". Counts under 100 are shown as they are.
                if (AllNum.ToString().Length >= 3)
                {
                    char[] digits = AllNum.ToString().ToCharArray();
                    int digitCount = digits.Length;
                    strAllNum = digits[digitCount - 1].ToString();
                    for (int j = 2; j <= digitCount; j++)
                    {
                        strAllNum = digits[digitCount - j].ToString() + strAllNum;
                        if (j % 3 == 0)
                        {
                            strAllNum = " " + strAllNum;
                        }
                    }
                }
                else
                {
                    strAllNum = AllNum.ToString();
                }
                float disksize = 0;
                strDiskSpace = "0";
                if (AllNum.ToString().Length >= 7)
                {
                    // The estimate takes 32 KB per tile, multiplied before the integer divisions,
                    // so 3,000,000 tiles give 3000000*32/1024/1024 = 91, shown as "91GB".
                    disksize = (long)AllNum * 32 / 1024 / 1024;
                    strDiskSpace = (disksize).ToString() + "GB";
                }
                else if (AllNum.ToString().Length >= 4)
                {
                    // Counts of 4 to 6 digits are shown in MB using integer division: 5000 tiles
                    // give 5000*32/1024 = 156 MB, with the fraction dropped. Below 1000 tiles the
                    // figure is plain KB, so 500 tiles show 16000KB.
                    disksize = AllNum * 32 / 1024;
                    strDiskSpace = (disksize).ToString() + "MB";
                }
                else
                {
                    disksize = AllNum * 32;
                    strDiskSpace = (disksize).ToString() + "KB";
                }
            }
            else
            {
                // The Baidu path converts the corners through the online geoconv service. A [0,0]
                // result means the lookup failed, so it is repeated, ten times in all at most;
                // then the service is taken as failing and the task is refused.
                int tries = 0;
                double[] xy = GetBaiduPixel(left, bottom);
                // Retries only when the input lon*lat is positive. A corner whose product is 0 or
                // negative accepts a {0, 0} answer on the first call.
                while (xy[0] * xy[1] <= 0 && (left * bottom) > 0L)
                {
                    if (++tries > 10) { throw (new Exception("The coordinate service gives no answer.")); }
                    xy = GetBaiduPixel(left, bottom);
                }
                double[] xy1 = GetBaiduPixel(right, top);
                while (xy1[0] * xy1[1] <= 0 && (right * top) > 0L)
                {
                    if (++tries > 10) { throw (new Exception("The coordinate service gives no answer.")); }
                    xy1 = GetBaiduPixel(right, top);
                }
                int[] startTile = new int[2];
                int[] endTile = new int[2];

                // Index 0 of each result is the pixel x and index 1 the pixel y; xy is the
                // left-bottom corner and xy1 the right-top one.
                double leftX = xy[0];
                double topY = xy1[1];
                double rightX = xy1[0];
                double bottomY = xy[1];

                // The service returns pixel coordinates at level 18, and a tile is 256 pixels, so
                // pixel/256 scaled by 2^(zoomMin-18) gives the tile. For example, pixel x
                // 12,345,678 at zoomMin 10 gives 12345678/256/256 = 188.38, truncated to tile 188.
                startTile[0] = (int)((leftX * Math.Pow(2, zoomMin - 18)) / 256);
                startTile[1] = (int)((bottomY * Math.Pow(2, zoomMin - 18)) / 256);
                endTile[0] = (int)((rightX * Math.Pow(2, zoomMin - 18)) / 256);
                endTile[1] = (int)((topY * Math.Pow(2, zoomMin - 18)) / 256);

                // Maps the tile corners back to level-18 pixels, so tile 188 at zoomMin 10 becomes
                // 188*256*256 = 12,320,768. The +1 on the end tiles reaches the far edges of the
                // last tiles, as on the Google path.
                double lx = (startTile[0] * Math.Pow(2, 18 - zoomMin)) * 256;
                double ly = (startTile[1] * Math.Pow(2, 18 - zoomMin)) * 256;
                double rx = ((endTile[0] + 1) * Math.Pow(2, 18 - zoomMin)) * 256;
                double ry = ((endTile[1] + 1) * Math.Pow(2, 18 - zoomMin)) * 256;


                // These lookups share the tries counter with the two above, so retries already
                // spent there leave fewer for these.
                double[] LL = GetBaiduLonLat(lx, ly);
                while (LL[0] * LL[1] <= 0 && (lx * ly) > 0L)
                {
                    if (++tries > 10) { throw (new Exception("The coordinate service gives no answer.")); }
                    LL = GetBaiduLonLat(lx, ly);
                }
                double[] RR = GetBaiduLonLat(rx, ry);
                while (RR[0] * RR[1] <= 0 && (rx * ry) > 0L)
                {
                    if (++tries > 10) { throw (new Exception("The coordinate service gives no answer.")); }
                    RR = GetBaiduLonLat(rx, ry);
                }

                // LL comes from the lower-left pixel corner and RR from the upper-right. The left
                // and bottom edges therefore come from LL, and the top and right from RR.
                Point_Left = LL[0];
                Point_Top = RR[1];
                Point_Right = RR[0];
                Point_Bottom = LL[1];
                // Unlike the Google path, this loop includes zoomMax and so gives one more level.
                // zoomMin 3 and zoomMax 6 give four levels, stored in Gcp_grid under keys 3, 2, 1
                // and 0.
                for (int i = zoomMin; i <= zoomMax; i++)
                {
                    int[] levelStart = new int[2];
                    int[] levelEnd = new int[2];
                    levelStart[0] = Convert.ToInt32(startTile[0] * Math.Pow(2, i - zoomMin));//起点瓦片X
                    levelStart[1] = Convert.ToInt32(startTile[1] * Math.Pow(2, i - zoomMin));//起点瓦片Y
                    levelEnd[0] = Convert.ToInt32((levelStart[0] - 1) + ((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin)));//终点瓦片X
                    levelEnd[1] = Convert.ToInt32((levelStart[1] - 1) + ((endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin)));//终点瓦片Y
                    int tasknum = Convert.ToInt32((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin) * (endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin));
                    // Stores the end row before the start row, because Baidu rows are taken from
                    // bottomY to topY. Start(MapType) loops y from xy[2] down to xy[3] and counts
                    // rows as xy[2]-xy[3]+1 to match.
                    grid.Add(i, new int[] { levelStart[0], levelEnd[0], levelEnd[1], levelStart[1] });
                    int[] levelSize = new int[2];
                    levelSize[0] = Convert.ToInt32((endTile[0] - startTile[0] + 1) * Math.Pow(2, i - zoomMin));
                    levelSize[1] = Convert.ToInt32((endTile[1] - startTile[1] + 1) * Math.Pow(2, i - zoomMin));
                    Gcp_grid.Add((zoomMax) - i, levelSize);
                    TaskNum += tasknum;

                    // The totals and display strings are rebuilt on every pass here. Only the
                    // values from the last level remain, built the same way as the Google path's
                    // single computation after its loop.
                    AllNum = TaskNum * mapTypes.Count;
                    if (AllNum.ToString().Length >= 3)
                    {
                        char[] digits = AllNum.ToString().ToCharArray();
                        int digitCount = digits.Length;
                        strAllNum = digits[digitCount - 1].ToString();
                        for (int j = 2; j <= digitCount; j++)
                        {
                            strAllNum = digits[digitCount - j].ToString() + strAllNum;
                            if (j % 3 == 0)
                            {
                                strAllNum = " " + strAllNum;
                            }
                        }
                    }
                    else
                    {
                        strAllNum = AllNum.ToString();
                    }
                    float disksize = 0;
                    strDiskSpace = "0";
                    if (AllNum.ToString().Length >= 7)
                    {
                        disksize = (long)AllNum * 32 / 1024 / 1024;
                        strDiskSpace = (disksize).ToString() + "GB";
                    }
                    else if (AllNum.ToString().Length >= 4)
                    {
                        disksize = AllNum * 32 / 1024;
                        strDiskSpace = (disksize).ToString() + "MB";
                    }
                    else
                    {
                        disksize = AllNum * 32;
                        strDiskSpace = (disksize).ToString() + "KB";
                    }
                }
            }
        }
        /// <summary>
        /// Optional. Without a bar, every progress call is skipped by its null check.
        /// </summary>
        public void SetProgressBar(ProgressBar progressbar)
        {
            this.progressBar = progressbar;
        }
        /// <summary>
        /// Prepares the task record, then downloads each map type in list order on the calling
        /// thread. It returns early without error once boolStart is false.
        /// </summary>
        public void Start()
        {
            // Rejects a null or empty type list before any file is touched.
            if (mapTypes == null || mapTypes.Count == 0) { throw (new Exception("mapTypes is nuul or mapTypes.Count==0 ,请重新设置地图类型！！！")); }
            if (string.IsNullOrEmpty(savePath)) { savePath = WorkPath; }
            if (string.IsNullOrEmpty(TaskName))
            {
                DateTime dt = DateTime.Now;
                // Builds a default name from the current local time, with parts separated by dots
                // and not zero-padded, so one-digit months and minutes stay one digit.
                TaskName = "Task." + dt.Year.ToString() + "." + dt.Month + "." + dt.Day.ToString() + "." + dt.Hour.ToString() + "." + dt.Minute.ToString() + "." + dt.Second.ToString();
            }

            // Tiles go under savePath\TaskName, one subfolder per map type. The task record sits
            // beside that folder as TaskName.dat.
            TaskDateFile = savePath + "\\" + TaskName;
            if (!Directory.Exists(TaskDateFile)) { Directory.CreateDirectory(TaskDateFile); }
            TaskInfoFile = savePath + "\\" + TaskName + ".dat";
            if (!File.Exists(TaskInfoFile)) { File.Create(TaskInfoFile).Close(); }
            // The image size is recorded only on the Google path, when SelectImage is set and no
            // TaskName.jpg exists yet. Otherwise the two sizes keep their previous values.
            if (IsBaiduMap == false && null != SelectImage && (!File.Exists(savePath + "\\" + TaskName + ".jpg")))
            {


                SelectImageWsize = SelectImage.Width;
                SelectImageHsize = SelectImage.Height;
            }

            // A second copy of the task record in the application's startup folder. It is
            // recreated empty on every Start, so it describes only the latest task.
            LastSave = Application.StartupPath + "\\LastSave.dat";
            if (File.Exists(LastSave)) { File.Delete(LastSave); }
            File.Create(LastSave).Close();

            // Recomputed here from TaskNum, so a change to mapTypes after construction changes the
            // total.
            AllNum = TaskNum * mapTypes.Count;
            string strTaskinfo;
            // Both branches write the same ten comma-separated fields, ending in CRLF: the
            // TaskInfo tag, savePath, TaskName, start time, zoomMin and zoomMax, then the snapped
            // top, bottom, left and right with 15 decimals.
            if (IsBaiduMap == false)
            {
                strTaskinfo = "TaskInfo,";
                strTaskinfo = strTaskinfo + savePath + ',';
                strTaskinfo = strTaskinfo + TaskName + ',';
                strTaskinfo = strTaskinfo + DateTime.Now.ToString() + ',';
                strTaskinfo = strTaskinfo + zoomMin.ToString() + ',';
                strTaskinfo = strTaskinfo + zoomMax.ToString() + ',';
                strTaskinfo = strTaskinfo + Point_Top.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Bottom.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Left.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Right.ToString("0.000000000000000") + "\r\n";
            }
            else
            {
                strTaskinfo = "TaskInfo,";
                strTaskinfo = strTaskinfo + savePath + ',';
                strTaskinfo = strTaskinfo + TaskName + ',';
                strTaskinfo = strTaskinfo + DateTime.Now.ToString() + ',';
                strTaskinfo = strTaskinfo + zoomMin.ToString() + ',';
                strTaskinfo = strTaskinfo + zoomMax.ToString() + ',';
                strTaskinfo = strTaskinfo + Point_Top.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Bottom.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Left.ToString("0.000000000000000") + ',';
                strTaskinfo = strTaskinfo + Point_Right.ToString("0.000000000000000") + "\r\n";
            }
            // Both files are emptied again before writing, so rerunning the same task name starts
            // a fresh record instead of appending to an old one.
            if (File.Exists(TaskInfoFile)) { File.Delete(TaskInfoFile); File.Create(TaskInfoFile).Close(); }
            if (File.Exists(LastSave)) { File.Delete(LastSave); File.Create(LastSave).Close(); }
            File.AppendAllText(TaskInfoFile, strTaskinfo);
            File.AppendAllText(LastSave, strTaskinfo);

            // One TaskType line lists every requested type, each followed by a comma.
            // TaskCompleted lines later list the types that finished.
            string strTasktype = "TaskType,";
            foreach (MapType type in mapTypes)
            {
                strTasktype = strTasktype + type.ToString() + ",";
            }
            strTasktype += "\r\n";
            File.AppendAllText(TaskInfoFile, strTasktype);
            File.AppendAllText(LastSave, strTasktype);
            // Checked before each type, so clearing boolStart between types stops the next one
            // from starting.
            foreach (MapType type in mapTypes)
            {
                if (boolStart == false) { return; }

                Start(type);
            }
        }
        /// <summary>
        /// Downloads one map type into TaskDateFile\typeName and writes its outputs. Start must run
        /// first, because it sets TaskDateFile, TaskInfoFile and LastSave. If the run returns
        /// early, when boolStart clears or a tile encodes to zero bytes, no .GCPS, .GCP,
        /// TaskCompleted line or Completed event is written for this type.
        /// </summary>
        public void Start(MapType maptype)
        {
            // Cleared because each type builds its own level blocks, and Dictionary.Add would
            // throw on keys left over from the previous type.
            GCPS_grid.Clear();
            maptypeFile = TaskDateFile + "\\" + maptype.ToString();
            if (!Directory.Exists(maptypeFile)) { Directory.CreateDirectory(maptypeFile); }
            // The descriptor is first written under this .dat name and renamed to .GCP at the end
            // of the run.
            mapGcp = maptypeFile + "\\" + maptype.ToString() + ".dat";
            if (IsBaiduMap == false)
            {
                string strdb = maptypeFile + "\\" + maptype.ToString() + ".db";
                // Creates the per-type store file on first use. An existing one is reopened, so
                // tiles saved by an earlier run of this task are reused.
                if (!File.Exists(strdb)) { SaveMap.CreateDB(strdb); }

                #region 地图配置文件
                mapGcp = maptypeFile + "\\" + maptype.ToString() + ".dat";
                // Gcp_grid[0] is the finest level, so X and Y are the full pixel width and height
                // at that level. For example, 8 by 6 tiles give X 2048 and Y 1536.
                int[] finestSize = Gcp_grid[0];
                int X = finestSize[0] * 256;
                int Y = finestSize[1] * 256;

                // The top-left corner of the snapped box, passed through Google2Wgs84, is the
                // single control point written on the line after the leading 1.
                LonLat left84 = Google2Wgs84(Point_Left, Point_Top);
                mapGcpInfo = "1\r\n";
                mapGcpInfo = mapGcpInfo + left84.Lon.ToString("0.0000000000") + ',' + left84.Lat.ToString("0.0000000000") + "\r\n";

                x_W = OutPutSelectmwidth / SelectImageWsize;
                x_H = OutPutSelectmheight / SelectImageHsize;
                // The finest level's values are x_W and x_H divided by 2^(levels-1), rounded to 14
                // decimals. With 3 levels and x_W 0.4, Last_W is 0.4/4 = 0.1.
                Last_W = Math.Round((x_W / Math.Pow(2, grid.Count - 1)), 14);
                Last_H = Math.Round((x_H / Math.Pow(2, grid.Count - 1)), 14);
                // Each line puts height before width: Y before X, and Last_H before Last_W. The
                // per-level lines below use the same order.
                mapGcpInfo = mapGcpInfo + Y.ToString() + ',' + X.ToString() + ',' + Last_H.ToString("0.000000000000000") + ',' + Last_W.ToString("0.000000000000000") + ",\r\n";
                mapGcpInfo += "256,256\r\n";
                mapGcpInfo = mapGcpInfo + grid.Count + "\r\n";
                // Writes one line per level, from the finest (i = 0) up: rows, columns, and the
                // two values doubled per step. The level after the finest therefore gets 2*Last_H
                // and 2*Last_W.
                for (int i = 0; i < Gcp_grid.Count; i++)
                {
                    int[] levelSize = Gcp_grid[i];
                    mapGcpInfo = mapGcpInfo + levelSize[1] + ',' + levelSize[0] + ',' + (Last_H * Math.Pow(2, i)).ToString("0.000000000000000") + ',' + (Last_W * Math.Pow(2, i)).ToString("0.000000000000000") + ",\r\n";
                }

                Thread.Sleep(1000);
                #endregion
                this.mapDB = new SaveMap(strdb);
                // The cache is picked by the type's numeric value, the same index used for
                // MapType_urls.
                this.mapCacheDB = MapDataBase[(int)maptype];


                // Sets the bar to 0..100 with step 1. ProgressBarStep wraps it back to 0 at 100,
                // so the bar cycles rather than showing progress for the whole task.
                if (progressBar != null) { progressBar.Invoke(new Delegate_SetProgressBarPro(SetProgressBarPro), new object[] { 100, 0, 1 }); }
                foreach (int level in grid.Keys)
                {
                    // Makes sure the store has a table for this level before any tile of that
                    // level is saved or read.
                    mapDB.CreateTable(level);

                    // Level folders are numbered by distance from the finest level, matching the
                    // Gcp_grid keys. Each level folder holds one folder per row.
                    string UnitLevelPath = maptypeFile + '\\' + (zoomMax - 1 - level).ToString();
                    if (!Directory.Exists(UnitLevelPath)) { Directory.CreateDirectory(UnitLevelPath); }

                    int[] xy = grid[level];//这里是瓦片数
                    List<int> strlistByteLen = new List<int>();
                    List<byte[]> strlistByte = new List<byte[]>();
                    // Rows are the outer loop and columns the inner one, so the collected tile
                    // bytes are in row-major order starting at (startX, startY). The level block
                    // written below relies on that order.
                    for (int y = xy[2]; y <= xy[3]; y++)
                    {
                        string LeveliPath = UnitLevelPath + '\\' + y.ToString();
                        if (!Directory.Exists(LeveliPath)) { Directory.CreateDirectory(LeveliPath); }
                        for (int x = xy[0]; x <= xy[1]; x++)
                        {
                            // Returning here stops mid-level. mapDB stays open, which is why
                            // Dispose checks it, and no .GCPS or .GCP file is written for this
                            // type.
                            if (boolStart == false) { return; }
                            Image mapimage = null;

                            // A tile comes from one of three sources, in order: the shared cache,
                            // which is copied into the task store; a download, when the task store
                            // lacks the tile; or the task store, which is copied back into the
                            // cache. Each source yields an image decoded from stored bytes, except
                            // a plain download, which keeps the downloaded image.
                            if (mapCacheDB.Contains(x, y, level))
                            {
                                byte[] data = mapCacheDB.ReadByte(x, y, level);
                                mapDB.SaveByte(x, y, level, data);
                                MemoryStream ms = new MemoryStream(data);
                                mapimage = Image.FromStream(ms);
                            }
                            else
                            {
                                if (mapDB.Contains(x, y, level) == false)
                                {
                                    #region 下载地图
                                    // A new Random for each tile picks one of the four hosts.
                                    Random rnd = new Random();
                                    int k = rnd.Next(4);
                                    int m = (int)maptype;

                                    string urlpart = server_urls[k] + MapType_urls[m];//http://mt0.google.cn/vt/lyrs=m@234000000&hl=zh-CN
                                    if (maptype == MapType.satellite)
                                    {
                                        // The URL's zoom is 17 minus the level number. The overlay
                                        // request uses MapType_urls[3] with the same host, x, y
                                        // and zoom.
                                        string urlsatelite = urlpart + "&x=" + x.ToString() + "&y=" + y.ToString() + "&zoom=" + (17 - level).ToString();
                                        Image image1 = GetUrlMap(urlsatelite);
                                        string urlLayer = server_urls[k] + MapType_urls[3] + "&x=" + x.ToString() + "&y=" + y.ToString() + "&zoom=" + (17 - level).ToString();
                                        Image image2 = GetUrlMap(urlLayer);
                                        if (null == image1 || null == image2)
                                        {
                                            mapimage = null;
                                        }
                                        else
                                        {
                                            // The satellite image and the overlay are combined
                                            // through ImageHandle.DrawImages with 0.9f and origin
                                            // (0, 0). If either download returned null, the tile
                                            // is skipped without raising FailedNum.
                                            mapimage = ImageHandle.DrawImages(image1, image2, 0.9f, new Point(0, 0));

                                            if (null == mapimage)
                                            {                                               
                                                FailedNum += 1;
                                            }
                                            else
                                            {
                                                // Saving first and then decoding the stored bytes
                                                // means the image used below is the stored version,
                                                // not the combined in-memory one.
                                                mapDB.Save(x, y, level, mapimage);
                                                byte[] data = mapDB.ReadByte(x, y, level);
                                                MemoryStream ms = new MemoryStream(data);
                                                mapimage = Image.FromStream(ms);
                                            }
                                            image1.Dispose();
                                            image2.Dispose();
                                        }

                                    }
                                    else
                                    {
                                        string url = urlpart + "&x=" + x.ToString() + "&y=" + y.ToString() + "&zoom=" + (17 - level).ToString();
                                        mapimage = GetUrlMap(url);                                  
                                        if (null == mapimage)
                                        {
                                            FailedNum += 1;
                                        }
                                        else
                                        {
                                            // A failed download leaves the store untouched, so the
                                            // next run of the same task tries that tile again.
                                            mapDB.Save(x, y, level, mapimage);
                                        }
                                    }
                                    // Exceptions from Invoke are ignored, for example when the
                                    // bar's handle no longer exists, so the download goes on
                                    // without progress display.
                                    try
                                    {
                                        if (progressBar != null) { progressBar.Invoke(new Delegate_ProgressBarStep(ProgressBarStep)); }
                                    }
                                    catch (Exception ex) { }
                                    #endregion
                                }
                                else
                                {
                                    // A tile already in the task store but missing from the cache
                                    // is copied into the cache, then read again to decode it.
                                    mapCacheDB.SaveByte(x, y, level, mapDB.ReadByte(x, y, level));
                                    byte[] data = mapDB.ReadByte(x, y, level);
                                    MemoryStream ms = new MemoryStream(data);
                                    mapimage = Image.FromStream(ms);
                                }
                            }
                            // A tile whose download failed leaves mapimage null; it writes no JPEG
                            // and no index entry, as on the Baidu path.
                            if (null == mapimage) { continue; }
                            // Files are named level_x_y.jpg inside the row folder. The level in
                            // the name is the grid level, not the folder number.
                            string jpgpath = LeveliPath + '\\' + level + '_' + x + '_' + y + ".jpg";
                            
                            // An existing file is kept, so a rerun writes only the tiles missing
                            // on disk. The bytes use the decoded image's own format, whatever the
                            // .jpg extension says.
                            if (!File.Exists(jpgpath))
                            {
                                using (FileStream file = File.Create(jpgpath)) mapimage.Save(file, mapimage.RawFormat);
                            }
                            #region 创建GCP形式的数据
                            // Re-encodes the tile as JPEG in memory for the .GCPS file, separately
                            // from the loose file written above.
                            MemoryStream PngStream = new MemoryStream();
                            mapimage.Save(PngStream, ImageFormat.Jpeg);
                            byte[] PngByte = new byte[PngStream.Length];  // 图片的流，保持到内存里The picture of the stream, keep to the memory 
                            PngStream.Position = 0;
                            PngStream.Read(PngByte, 0, Convert.ToInt32(PngStream.Length));
                            PngStream.Close();
                            // Returns rather than skipping, so no later tile of this level or type
                            // is processed.
                            if (PngByte.Length == 0)
                            {
                                return;
                            }
                            // Lengths and bytes are kept in two lists in the same order, and the
                            // index written below is built from the lengths.
                            strlistByte.Add(PngByte);
                            strlistByteLen.Add(PngByte.Length);
                            mapimage.Dispose();
                            #endregion
                            CompletedNum += 1;
                            DateTime Nowtime = DateTime.Now;
                            TimeSpan span = Nowtime.Subtract(Lasttime);
                            Lasttime = DateTime.Now;
                            // Speed is tiles per second from the whole gap since the last tile. A
                            // gap of 0 ms counts as 1000.
                            if (span.TotalMilliseconds <= 0)
                            {
                                Speed = 1000;
                            }
                            else
                            {
                                Speed = 1000f / (float)span.TotalMilliseconds;
                            }
                        }
                    }
                    #region 创建GCP形式的数据
                    // The level block layout is: int32 column count, int32 row count, int32 index
                    // size (tiles*8), then the index and the JPEG bytes. BitConverter writes in
                    // the machine's byte order, which is little-endian on x86 and x64.
                    MemoryStream Gcp1LevelStream = new MemoryStream();
                    int XCount = xy[1] - xy[0] + 1;
                    int Ycount = xy[3] - xy[2] + 1;
                    byte[] byXcount = BitConverter.GetBytes(XCount);
                    Gcp1LevelStream.Write(byXcount, 0, byXcount.Length);                //Write xcount/写入X方向上的图片块数
                    byte[] byYcount = BitConverter.GetBytes(Ycount);
                    Gcp1LevelStream.Write(byYcount, 0, byYcount.Length);                //Write ycount/写入Y方向上的图片块数
                    m_OneFloor = Ycount * XCount * 8;
                    byte[] by64bitsFloor = BitConverter.GetBytes(m_OneFloor);
                    Gcp1LevelStream.Write(by64bitsFloor, 0, by64bitsFloor.Length);
                    y_Onefloor_offset = 0;
                    // The first tile writes only its length; each later tile writes an int32
                    // offset, then its length. Offsets are tiles*8 plus the lengths so far, so
                    // four tiles of 100, 200, 300 and 400 bytes give the index 100, (132, 200),
                    // (332, 300), (632, 400). Each offset plus 8 is the tile's byte position
                    // within the block.
                    foreach (int L in strlistByteLen)
                    {
                        if (m_OneFloor != (Ycount * XCount * 8) && m_OneFloor > 0)
                        {
                            if (m_OneFloor == ((Ycount * XCount * 8) - 8))
                            {
                                y_Onefloor_offset = y_Onefloor_offset + Selectfloor_offset + Ycount * XCount * 8;
                            }
                            else
                            {
                                y_Onefloor_offset += Selectfloor_offset;
                            }
                            byte[] tempY_Onefloor_offset = BitConverter.GetBytes(y_Onefloor_offset);
                            Gcp1LevelStream.Write(tempY_Onefloor_offset, 0, tempY_Onefloor_offset.Length);

                            byte[] bytempLLtename = BitConverter.GetBytes(L);
                            Gcp1LevelStream.Write(bytempLLtename, 0, bytempLLtename.Length);
                            Selectfloor_offset = L;
                        }
                        else
                        {
                            byte[] bytempLLtename = BitConverter.GetBytes(L);
                            Gcp1LevelStream.Write(bytempLLtename, 0, bytempLLtename.Length);
                            Selectfloor_offset = L;
                        }
                        m_OneFloor = m_OneFloor - 8;
                    }
                    foreach (byte[] jpgPngbyte in strlistByte)
                    {
                        Gcp1LevelStream.Write(jpgPngbyte, 0, jpgPngbyte.Length);
                    }
                    // Stored under the same distance-from-finest key as Gcp_grid, so the later
                    // reads of GCPS_grid[0], [1] and so on come out finest first.
                    GCPS_grid.Add(((zoomMax) - 1 - level), Gcp1LevelStream);
                    #endregion
                }
                // The file header is: int32 X and Y (the finest pixel size), int32 3, int32 tile
                // width and height of 256, int32 level count, then an int64 equal to levels*8.
                // FileMode.Create replaces an older file of the same name.
                mapGCPS = maptypeFile + "\\" + maptype.ToString() + ".GCPS";
                FileStream GCPSfs1 = new FileStream(mapGCPS, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] YX = BitConverter.GetBytes(X);
                GCPSfs1.Write(YX, 0, YX.Length);                //X
                byte[] YY = BitConverter.GetBytes(Y);
                GCPSfs1.Write(YY, 0, YY.Length);                //Y
                byte[] YXY = BitConverter.GetBytes(3);
                GCPSfs1.Write(YXY, 0, YXY.Length);              //采用的坐标系84
                byte[] byTxcount = BitConverter.GetBytes(256);
                GCPSfs1.Write(byTxcount, 0, byTxcount.Length);  //TILE_X
                byte[] byTycount = BitConverter.GetBytes(256);
                GCPSfs1.Write(byTycount, 0, byTycount.Length);  //TILE_Y
                byte[] byTLayers = BitConverter.GetBytes(grid.Count);
                GCPSfs1.Write(byTLayers, 0, byTLayers.Length);  //Layers
                m_ALLFloor = grid.Count * 8;
                byte[] by64bitAllLay = BitConverter.GetBytes(Convert.ToInt64(m_ALLFloor));
                GCPSfs1.Write(by64bitAllLay, 0, by64bitAllLay.Length);
                List<int> GCPSLen = new List<int>();
                List<byte[]> GCPSbytes = new List<byte[]>();
                // Reads each level block back into an array, finest first, and closes its stream.
                for (int i = 0; i < GCPS_grid.Count; i++)
                {
                    MemoryStream tempMemoryStream = GCPS_grid[i];
                    byte[] Byte = new byte[tempMemoryStream.Length];  // 图片的流，保持到内存里The picture of the stream, keep to the memory 
                    tempMemoryStream.Position = 0;
                    tempMemoryStream.Read(Byte, 0, Convert.ToInt32(tempMemoryStream.Length));
                    tempMemoryStream.Close();
                    GCPSbytes.Add(Byte);
                    GCPSLen.Add(Byte.Length);
                }
                // As in the level index, the first level writes no offset, and later levels write
                // an int64 offset. y_ALLfloor_offset starts again at 0 for each map type.
                y_ALLfloor_offset = 0;
                // With three levels of 1000, 500 and 200 bytes, m_ALLFloor starts at 24. The first
                // level writes nothing, the second writes 16+1000 = 1016, and the third writes
                // 1016+500-8 = 1508.
                foreach (int LL in GCPSLen)
                {
                    if (m_ALLFloor != (grid.Count * 8) && m_ALLFloor > 0)
                    {
                        if (m_ALLFloor == ((grid.Count * 8) - 8))
                        {
                            y_ALLfloor_offset = y_ALLfloor_offset + ALLSelectfloor_offset + m_ALLFloor;
                        }
                        else
                        {
                            y_ALLfloor_offset = y_ALLfloor_offset + ALLSelectfloor_offset - 8;
                        }

                        byte[] tempY_ALLfloor_offset = BitConverter.GetBytes(Convert.ToInt64(y_ALLfloor_offset));
                        GCPSfs1.Write(tempY_ALLfloor_offset, 0, tempY_ALLfloor_offset.Length);
                        ALLSelectfloor_offset = LL;
                    }
                    else
                    {
                        ALLSelectfloor_offset = LL;
                    }
                    m_ALLFloor = m_ALLFloor - 8;
                }

                // The level blocks follow the offsets, finest first.
                foreach (byte[] jpgPngbyte in GCPSbytes)
                {
                    GCPSfs1.Write(jpgPngbyte, 0, jpgPngbyte.Length);
                }
                GCPSfs1.Close();
                try
                {
                    // Resets the bar to 0..0 once this type's file is written.
                    if (progressBar != null) { progressBar.Invoke(new Delegate_ProgressBarInit(ProgressBarInit)); }
                }
                catch (Exception ex) { }

                // Closes this type's task store. The shared cache stays open for later types. The
                // field is cleared so that Dispose does not close it a second time.
                mapDB.Dispose();
                mapDB = null;
            }
            else
            {
                #region 创建GCP形式的数据
                // The Baidu path keeps no store or cache: every tile is downloaded, and the
                // descriptor text is built before the loop.
                int[] finestSize = Gcp_grid[0];

                int X = finestSize[0] * 256;
                int Y = finestSize[1] * 256;
                #region 转换为WGS经纬度，这种方式不太好
                // The top-left corner goes from Baidu coordinates to the Google-style system, then
                // through Google2Wgs84.
                LonLat leftGoogle = Baidu2Google(Point_Left, Point_Top);
                LonLat left84 = Google2Wgs84(leftGoogle.Lon, leftGoogle.Lat);
                mapGcpInfo = "1\r\n";
                mapGcpInfo = mapGcpInfo + left84.Lon.ToString("0.0000000000") + ',' + left84.Lat.ToString("0.0000000000") + "\r\n";
                // The base value is fixed at 1 here instead of coming from SelectImage.
                mapGcpInfo = mapGcpInfo + Y.ToString() + ',' + X.ToString() + ',' + Convert.ToDouble(1).ToString("0.000000000000000") + ',' + Convert.ToDouble(1).ToString("0.000000000000000") + ",\r\n";
                mapGcpInfo += "256,256\r\n";
                mapGcpInfo = mapGcpInfo + grid.Count + "\r\n";
                for (int i = 0; i < Gcp_grid.Count; i++)
                {
                    int[] levelSize = Gcp_grid[i];
                    // Level i from the finest gets 2^i for both values: 1, 2, 4 and so on.
                    mapGcpInfo = mapGcpInfo + levelSize[1] + ',' + levelSize[0] + ',' + Math.Pow(2, i).ToString("0.000000000000000") + ',' + Math.Pow(2, i).ToString("0.000000000000000") + ",\r\n";
                }
                #endregion

                // Uses the same level structure as the Google path, but folders are numbered
                // zoomMax-level, matching the Gcp_grid keys for the inclusive level range.
                foreach (int level in grid.Keys)
                {
                    string UnitLevelPath = maptypeFile + '\\' + (zoomMax - level).ToString();
                    if (!Directory.Exists(UnitLevelPath)) { Directory.CreateDirectory(UnitLevelPath); }
                    List<int> strlistByteLen = new List<int>();
                    List<byte[]> strlistByte = new List<byte[]>();
                    // xy[2] holds the larger row number, so y counts down to xy[3]. Tiles are
                    // still collected row by row, with columns left to right.
                    int[] xy = grid[level];
                    //这里也是下载瓦片的大小
                    for (int y = xy[2]; y >= xy[3]; y--)
                    {
                        string LeveliPath = UnitLevelPath + '\\' + y.ToString();
                        if (!Directory.Exists(LeveliPath)) { Directory.CreateDirectory(LeveliPath); }
                        for (int x = xy[0]; x <= xy[1]; x++)
                        {
                            if (boolStart == false) { return; }
                            {
                                Image mapimage = null;
                                Random rnd = new Random();
                                int k = rnd.Next(4);
                                string urlpart = BaiduServer_urls[k];
                                string urlpart1 = BaiduSate_urls[k];
                                if (maptype == MapType.baidusatemap)
                                {
                                    // Satellite tiles use the level number directly as z, not 17
                                    // minus it. Each one also fetches an overlay from the road
                                    // host with styles=sl and combines the two as the Google path
                                    // does.
                                    string urlsatelite = urlpart1 + "u=x=" + x.ToString() + ";y=" + y.ToString() + ";z=" + level.ToString() + ";v=009;type=sate&fm=46&udt=20130506";
                                    Image image1 = GetUrlMap(urlsatelite);
                                    string urlLayer = urlpart + "&x=" + x.ToString() + "&y=" + y.ToString() + "&z=" + level.ToString() + "&styles=sl&udt=20140721";
                                    Image image2 = GetUrlMap(urlLayer);
                                    if (null == image1 || null == image2)
                                    {
                                        mapimage = null;
                                    }
                                    else
                                    {
                                        mapimage = ImageHandle.DrawImages(image1, image2, 0.9f, new Point(0, 0));

                                        if (null == mapimage)
                                        {
                                            FailedNum += 1;
                                        }
                                        else
                                        {
                                            // The loose JPEG and the GCPS bytes are handled only
                                            // inside this success branch, so a failed tile writes
                                            // nothing and adds no index entry.
                                            string jpgpath = LeveliPath + '\\' + level + '_' + x + '_' + y + ".jpg";
                                            if (!File.Exists(jpgpath))
                                            {
                                                using (FileStream file = File.Create(jpgpath)) mapimage.Save(file, mapimage.RawFormat);
                                            }
                                            #region 创建GCP形式的数据
                                            MemoryStream PngStream = new MemoryStream();
                                            mapimage.Save(PngStream, ImageFormat.Jpeg);
                                            byte[] PngByte = new byte[PngStream.Length];  // 图片的流，保持到内存里The picture of the stream, keep to the memory 
                                            PngStream.Position = 0;
                                            PngStream.Read(PngByte, 0, Convert.ToInt32(PngStream.Length));
                                            PngStream.Close();
                                            if (PngByte.Length == 0)
                                            {
                                                return;
                                            }
                                            strlistByte.Add(PngByte);
                                            strlistByteLen.Add(PngByte.Length);
                                            #endregion
                                            CompletedNum += 1;
                                            DateTime Nowtime = DateTime.Now;
                                            TimeSpan span = Nowtime.Subtract(Lasttime);
                                            Lasttime = DateTime.Now;
                                            if (span.TotalMilliseconds <= 0)
                                            {
                                                Speed = 1000;
                                            }
                                            else
                                            {
                                                Speed = 1000f / (float)span.TotalMilliseconds;
                                            }
                                        }
                                        image1.Dispose();
                                        image2.Dispose();
                                    }


                                }
                                else
                                {
                                    // Road tiles use styles=pl on the road host.
                                    string url = urlpart + "&x=" + x.ToString() + "&y=" + y.ToString() + "&z=" + level.ToString() + "&styles=pl&udt=20140721";
                                    mapimage = GetUrlMap(url);
                                    if (null == mapimage)
                                    {
                                        FailedNum += 1;
                                    }
                                    else
                                    {
                                        string jpgpath = LeveliPath + '\\' + level + '_' + x + '_' + y + ".jpg";
                                        if (!File.Exists(jpgpath))
                                        {
                                            using (FileStream file = File.Create(jpgpath)) mapimage.Save(file, mapimage.RawFormat);
                                        }
                                        #region 创建GCP形式的数据
                                        MemoryStream PngStream = new MemoryStream();
                                        mapimage.Save(PngStream, ImageFormat.Jpeg);
                                        byte[] PngByte = new byte[PngStream.Length];  // 图片的流，保持到内存里The picture of the stream, keep to the memory 
                                        PngStream.Position = 0;
                                        PngStream.Read(PngByte, 0, Convert.ToInt32(PngStream.Length));
                                        PngStream.Close();
                                        if (PngByte.Length == 0)
                                        {
                                            return;
                                        }
                                        strlistByte.Add(PngByte);
                                        strlistByteLen.Add(PngByte.Length);
                                        mapimage.Dispose();
                                        #endregion
                                        CompletedNum += 1;
                                        DateTime Nowtime = DateTime.Now;
                                        TimeSpan span = Nowtime.Subtract(Lasttime);
                                        Lasttime = DateTime.Now;
                                        if (span.TotalMilliseconds <= 0)
                                        {
                                            Speed = 1000;
                                        }
                                        else
                                        {
                                            Speed = 1000f / (float)span.TotalMilliseconds;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    #region 循环完后创建GCP形式的数据
                    MemoryStream Gcp1LevelStream = new MemoryStream();
                    int XCount = xy[1] - xy[0] + 1;
                    // Rows are counted as xy[2]-xy[3]+1 because of the swapped order in grid. The
                    // block layout and offset rule are the same as on the Google path.
                    int Ycount = xy[2] - xy[3] + 1;
                    byte[] byXcount = BitConverter.GetBytes(XCount);
                    Gcp1LevelStream.Write(byXcount, 0, byXcount.Length);                //Write xcount/写入X方向上的图片块数
                    byte[] byYcount = BitConverter.GetBytes(Ycount);
                    Gcp1LevelStream.Write(byYcount, 0, byYcount.Length);                //Write ycount/写入Y方向上的图片块数
                    m_OneFloor = Ycount * XCount * 8;
                    byte[] by64bitsFloor = BitConverter.GetBytes(m_OneFloor);
                    Gcp1LevelStream.Write(by64bitsFloor, 0, by64bitsFloor.Length);
                    y_Onefloor_offset = 0;
                    foreach (int L in strlistByteLen)
                    {
                        if (m_OneFloor != (Ycount * XCount * 8) && m_OneFloor > 0)
                        {
                            if (m_OneFloor == ((Ycount * XCount * 8) - 8))
                            {
                                y_Onefloor_offset = y_Onefloor_offset + Selectfloor_offset + Ycount * XCount * 8;
                            }
                            else
                            {
                                y_Onefloor_offset += Selectfloor_offset;
                            }
                            byte[] tempY_Onefloor_offset = BitConverter.GetBytes(y_Onefloor_offset);
                            Gcp1LevelStream.Write(tempY_Onefloor_offset, 0, tempY_Onefloor_offset.Length);

                            byte[] bytempLLtename = BitConverter.GetBytes(L);
                            Gcp1LevelStream.Write(bytempLLtename, 0, bytempLLtename.Length);
                            Selectfloor_offset = L;
                        }
                        else
                        {
                            byte[] bytempLLtename = BitConverter.GetBytes(L);
                            Gcp1LevelStream.Write(bytempLLtename, 0, bytempLLtename.Length);
                            Selectfloor_offset = L;
                        }
                        m_OneFloor = m_OneFloor - 8;
                    }
                    foreach (byte[] jpgPngbyte in strlistByte)
                    {
                        Gcp1LevelStream.Write(jpgPngbyte, 0, jpgPngbyte.Length);
                    }
                    // The key zoomMax-level gives 0 for the finest level, matching Gcp_grid for
                    // the inclusive range.
                    GCPS_grid.Add(((zoomMax) - level), Gcp1LevelStream);
                    #endregion
                }
                // The header, offsets and level order are built exactly as on the Google path.
                mapGCPS = maptypeFile + "\\" + maptype.ToString() + ".GCPS";
                FileStream GCPSfs1 = new FileStream(mapGCPS, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] YX = BitConverter.GetBytes(X);
                GCPSfs1.Write(YX, 0, YX.Length);                //X
                byte[] YY = BitConverter.GetBytes(Y);
                GCPSfs1.Write(YY, 0, YY.Length);                //Y
                byte[] YXY = BitConverter.GetBytes(3);
                GCPSfs1.Write(YXY, 0, YXY.Length);              //采用的坐标系84
                byte[] byTxcount = BitConverter.GetBytes(256);
                GCPSfs1.Write(byTxcount, 0, byTxcount.Length);  //TILE_X
                byte[] byTycount = BitConverter.GetBytes(256);
                GCPSfs1.Write(byTycount, 0, byTycount.Length);  //TILE_Y
                byte[] byTLayers = BitConverter.GetBytes(grid.Count);
                GCPSfs1.Write(byTLayers, 0, byTLayers.Length);  //Layers
                m_ALLFloor = grid.Count * 8;
                byte[] by64bitAllLay = BitConverter.GetBytes(Convert.ToInt64(m_ALLFloor));
                GCPSfs1.Write(by64bitAllLay, 0, by64bitAllLay.Length);
                List<int> GCPSLen = new List<int>();
                List<byte[]> GCPSbytes = new List<byte[]>();
                for (int i = 0; i < GCPS_grid.Count; i++)
                {
                    MemoryStream tempMemoryStream = GCPS_grid[i];
                    byte[] Byte = new byte[tempMemoryStream.Length];  // 图片的流，保持到内存里The picture of the stream, keep to the memory 
                    tempMemoryStream.Position = 0;
                    tempMemoryStream.Read(Byte, 0, Convert.ToInt32(tempMemoryStream.Length));
                    tempMemoryStream.Close();
                    GCPSbytes.Add(Byte);
                    GCPSLen.Add(Byte.Length);
                }
                y_ALLfloor_offset = 0;
                foreach (int LL in GCPSLen)
                {
                    if (m_ALLFloor != (grid.Count * 8) && m_ALLFloor > 0)
                    {
                        if (m_ALLFloor == ((grid.Count * 8) - 8))
                        {
                            y_ALLfloor_offset = y_ALLfloor_offset + ALLSelectfloor_offset + m_ALLFloor;
                        }
                        else
                        {
                            y_ALLfloor_offset = y_ALLfloor_offset + ALLSelectfloor_offset - 8;
                        }

                        byte[] tempY_ALLfloor_offset = BitConverter.GetBytes(Convert.ToInt64(y_ALLfloor_offset));
                        GCPSfs1.Write(tempY_ALLfloor_offset, 0, tempY_ALLfloor_offset.Length);
                        ALLSelectfloor_offset = LL;
                    }
                    else
                    {
                        ALLSelectfloor_offset = LL;
                    }
                    m_ALLFloor = m_ALLFloor - 8;
                }

                foreach (byte[] jpgPngbyte in GCPSbytes)
                {
                    GCPSfs1.Write(jpgPngbyte, 0, jpgPngbyte.Length);
                }
                GCPSfs1.Close();
                #endregion
            }
            #region 地图配置文件
            // The descriptor text is written to the .dat name, replacing any older file, and then
            // renamed to .GCP. An existing .GCP is deleted first because File.Move does not
            // overwrite.
            if (File.Exists(mapGcp))
            {
                File.Delete(mapGcp);
                File.Create(mapGcp).Close();
            }
            else
            {
                File.Create(mapGcp).Close();
            }
            File.AppendAllText(mapGcp, mapGcpInfo);
            if (File.Exists(mapGcp))
            {
                string mapGcptogcp = Path.ChangeExtension(mapGcp, ".GCP");
                if (File.Exists(mapGcptogcp))
                {
                    File.Delete(mapGcptogcp);
                    File.Move(mapGcp, mapGcptogcp);
                }
                else
                {
                    File.Move(mapGcp, mapGcptogcp);
                }
            }
            #endregion
            mapTypesComplete.Add(maptype);
            
            // The TaskCompleted line holds the tag, the current time, then every type in
            // mapTypesComplete. It is appended to both record files.
            string strTasktypeCompled = "TaskCompleted,";
            strTasktypeCompled = strTasktypeCompled + DateTime.Now.ToString() + ',';
            foreach (MapType type in mapTypesComplete)
            {
                strTasktypeCompled = strTasktypeCompled + type.ToString() + ",";
            }
            strTasktypeCompled += "\r\n";
            File.AppendAllText(TaskInfoFile, strTasktypeCompled);
            File.AppendAllText(LastSave, strTasktypeCompled);
            // Completed is raised once per finished map type, on the thread running the download,
            // with a fresh CompletedEventArgs that sets nothing here.
            CompletedEventArgs eventArgs = new CompletedEventArgs();
            if (Completed != null)
            {
                Completed(this, eventArgs);
            }
        }
        /// <summary>
        /// Fetches one tile image over HTTP. Any failure, such as a timeout, an error status or a
        /// body that is not an image, shows a message box and returns null, which callers treat as
        /// a failed tile. MessageBox.Show blocks the calling thread until the box is closed, so the
        /// download pauses there.
        /// </summary>
        internal Image GetUrlMap(string url)
        {
            Image image = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Timeout = 100000;                // 超时：100秒
            httpWebRequest.UserAgent = "ZalviNex";     //用户姓名
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.KeepAlive = true;
            try
            {
                httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                Stream stream = httpWebResponse.GetResponseStream();

                image = Image.FromStream(stream);

                if (File.Exists(@"C:\CacheFile.jpg")) { File.Delete(@"C:\CacheFile.jpg"); }

                stream.Close();
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex + "，当前网络不稳定，请退出重新下载！");
            }
            finally
            {
                // A body that cannot be decoded still releases the connection.
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                httpWebRequest = null;
            }
            return image;
        }
        /// <summary>
        /// Downloads a URL into a MemoryStream positioned at 0. A WebException returns null; any
        /// other exception reaches the caller.
        /// </summary>
        internal MemoryStream DownloadResource(string url)
        {
            MemoryStream ms = null;
            try
            {
                WebClient wc = new WebClient();
                wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                byte[] data = wc.DownloadData(url);
                ms = new MemoryStream(data);
                wc.Dispose();
            }
            catch (WebException ex)
            {
                return null;
            }
            return ms;
        }


        #region ProgressBar显示当前的进度
        private delegate void Delegate_SetProgressBarPro(int max, int min, int step);
        /// <summary>
        /// Sets the bar's range and step. It is called through Invoke so that it runs on the bar's
        /// thread.
        /// </summary>
        private void SetProgressBarPro(int max, int min, int step)
        {
            progressBar.Maximum = max;
            progressBar.Minimum = min;
            progressBar.Step = step;
        }

        private delegate void Delegate_ProgressBarSetValue(int value);
        private void ProgressBarSetValue(int value)
        {
            progressBar.Value = value;
        }


        private delegate void Delegate_ProgressBarStep();
        /// <summary>
        /// Advances the bar by one. At Maximum it first drops back to Minimum and resets Lasttime,
        /// so the value never goes past the range.
        /// </summary>
        private void ProgressBarStep()
        {
            if (progressBar.Value == progressBar.Maximum)
            {
                Lasttime = DateTime.Now;
                progressBar.Value = progressBar.Minimum;
            }
            progressBar.Value += 1;
        }

        private delegate void Delegate_ProgressBarInit();
        /// <summary>
        /// Collapses the range to 0..0 and sets the value to 0.
        /// </summary>
        private void ProgressBarInit()
        {
            progressBar.Minimum = progressBar.Maximum = 0;
            progressBar.Value = 0;
        }
        #endregion

        #region 经纬度转瓦片
        /// <summary>
        /// Packs the two Utils results for zoom zl into {x, y}. getGrid_Num_Space uses them as tile
        /// column and row.
        /// </summary>
        public int[] coord_to_tile(double lon, double lat, int zl)
        {
            int[] tilexy = new int[2];
            tilexy[0] = Utils.getMercatorLongitude(lon, zl);
            tilexy[1] = Utils.getMercatorLatitude(lat, zl);
            return tilexy;
        }
        #endregion
        #region B转图片坐标，图片坐标转瓦片，瓦片转图片坐标，图片坐标转经纬度
        /// <summary>
        /// Reply shape for the geoconv service. Json.NET builds it through this constructor,
        /// matching the reply's result and status fields to the parameter names.
        /// </summary>
        public class AddressInfo
        {
            public int status { get; set; }
            public Result[] result { get; set; }

            public AddressInfo(Result[] result, int status)
            {
                this.result = result;
                this.status = status;
            }
        }
        /// <summary>
        /// Json.NET fills this type through the (x, y) constructor, so a reply field x ends up in
        /// lon and y in Lat.
        /// </summary>
        public class Result
        {
            public double Lat { get; set; }
            public double lon { get; set; }

            public Result(double x, double y)
            {
                Lat = y;
                lon = x;
            }
        }
        /// <summary>
        /// Returns {x, y} from the service, or {0, 0} when the request or the reply fails or
        /// cannot be parsed. Callers loop on a zero product to retry.
        /// </summary>
        public double[] GetBaiduPixel(double lon, double lat)
        {
            // Sends the point as lon,lat in the coords parameter with from=5 and to=6.
            // GetBaiduLonLat sends the reverse pair.
            string getUrl = "http://api.map.baidu.com/geoconv/v1/?coords=" + lon + "," + lat + "&from=5&to=6&ak=YOUR_BAIDU_AK";
            var client = new WebClient();
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            double[] dArr = new double[2];
            try
            {
                var responseString = client.DownloadString(getUrl);
                var deserialized = JsonConvert.DeserializeObject<AddressInfo>(responseString);
                // result[0] is read without a length check. An empty array throws, and the catch
                // leaves {0, 0}.
                if (deserialized.status == 0)
                {
                    dArr[0] = deserialized.result[0].lon;
                    dArr[1] = deserialized.result[0].Lat;

                }
                // A non-zero status leaves {0, 0}; the caller's loop retries.
            }
            catch (Exception ex)
            {

            }
            client.Dispose();
            return dArr;

        }
        public double[] GetBaiduLonLat(double xx, double yy)
        {
            // The reverse of GetBaiduPixel: pixel x and y go in, lon and lat come out. It returns
            // the same {0, 0} on failure, which the callers' retry loops test.
            string getUrl = "http://api.map.baidu.com/geoconv/v1/?coords=" + xx + "," + yy + "&from=6&to=5&ak=YOUR_BAIDU_AK";
            var client = new WebClient();
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            double[] dArr = new double[2];
            try
            {
                var responseString = client.DownloadString(getUrl);
                var deserialized = JsonConvert.DeserializeObject<AddressInfo>(responseString);
                if (deserialized.status == 0)
                {
                    dArr[0] = deserialized.result[0].lon;
                    dArr[1] = deserialized.result[0].Lat;

                }
                // A non-zero status leaves {0, 0}; the caller's loop retries.
            }
            catch (Exception ex)
            {

            }
            client.Dispose();
            return dArr;
        }
        #endregion
        #region  释放资源
        /// <summary>
        /// Stops a running download by clearing boolStart, then waits 200 ms so the loop can reach
        /// its next check. After that it closes the per-type store if a Google-path run left it
        /// open. The shared caches in MapDataBase stay open.
        /// </summary>
        public void Dispose()
        {
            boolStart = false;
            Thread.Sleep(200);
            if (IsBaiduMap == false && mapDB != null)
            {
                mapDB.Dispose();
            }
        }
        #endregion
    }

}

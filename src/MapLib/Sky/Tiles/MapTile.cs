/*
 * Fetches, stores and caches map tile images. A MapTile stands for one tile at a row, column and
 * zoom of a layer. Its constructor picks one of four hosts at random and builds the tile URL for
 * the layer's MapType. GetFileImage then tries the layer's SaveMap store, and GetUrlMap downloads
 * the image, laying a label image over satellite tiles. MapCache is a single-instance disk cache:
 * one file holds a fixed hash table of 10-byte ImageIndex records, and the image bytes are
 * appended to a second file. It is reached through GetInstance and reopens after Close.
 */
namespace MapLib.Sky.Tiles
{
    using MapLib.Files;
    using MapLib.Sky.Help;
    using MapLib.Sky.Tools;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.CodeDom.Compiler;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;

    public class MapTile
    {
        /// <summary>
        /// Set from the layer in the constructor; chooses the URL form there, and in GetUrlMap it
        /// decides whether a label image is composed over the tile.
        /// </summary>
        private MapType maptype;
        /// <summary>
        /// The constructor always overwrites this with layer.MapDB, so LoadMapTile reads from the
        /// layer's store, not from this initializer's instance.
        /// </summary>
        private SaveMap mapDB = new SaveMap(MapFile.MapCachePath + @"\roadmap.db");
        protected int row;
        protected int col;
        protected GoogleMapLab.Maps layer;
        public int zoom;
        /// <summary>
        /// Shared result of GetFileImage and GetUrlMap: once it is non-null, neither of them
        /// fetches again, so whichever succeeds first supplies the tile until Dispose clears it.
        /// </summary>
        protected Image img;
        public bool IsBaiduMap;
        private string url = "";
        /// <summary>
        /// Each group holds four hosts; the constructor picks one by the same random index,
        /// whatever the map type.
        /// </summary>
        private string[] server_urls = new string[] { "http://mt0.google.cn/vt/", "http://mt1.google.cn/vt/", "http://mt2.google.cn/vt/", "http://mt3.google.cn/vt/" };
        private string[] BaiduServer_urls = new string[] { "http://online0.map.bdimg.com/tile/?qt=tile", "http://online1.map.bdimg.com/tile/?qt=tile", "http://online2.map.bdimg.com/tile/?qt=tile", "http://online3.map.bdimg.com/tile/?qt=tile" };
        private string[] BaiduSateServer_urls = new string[] { "http://shangetu0.map.bdimg.com/it/", "http://shangetu1.map.bdimg.com/it/", "http://shangetu2.map.bdimg.com/it/", "http://shangetu3.map.bdimg.com/it/" };
        private bool stop;

        public MapTile(int row, int col, GoogleMapLab.Maps layer)
        {
            this.layer = layer;
            this.row = row;
            this.col = col;
            this.zoom = layer.Zoom;
            this.maptype = layer.Maptype;
            this.mapDB = layer.MapDB;
            Random random = new Random();
            // Next(4) yields 0 to 3, one valid index into any of the four-entry host arrays.
            int index = random.Next(4);
            // Every MapType value has a case; baidumap and baidusatemap take only a base URL, and
            // the coordinates are added below.
            switch (this.maptype)
            {
                case MapType.roadmap:
                    this.url = this.server_urls[index] + "lyrs=m@234000000&hl=zh-CN&gl=cn&src=app";
                    break;

                case MapType.satellite:
                    this.url = this.server_urls[index] + "lyrs=s@112&hl=zh-CN&gl=cn&src=app";
                    break;

                case MapType.terrain:
                    this.url = this.server_urls[index] + "lyrs=t@128,r@234000000&hl=zh-CN&gl=cn&src=app";
                    break;

                case MapType.location:
                    this.url = this.server_urls[index] + "lyrs=h@234000000&hl=zh-CN&gl=cn&src=app";
                    break;

                case MapType.baidumap:
                    this.url = BaiduServer_urls[index];
                    break;

                case MapType.baidusatemap:
                    this.url = BaiduSateServer_urls[index];
                    break;
            }
            // The coordinate suffix follows the static GMapDownLoader.IsBaiduMap flag, not this
            // tile's IsBaiduMap field; inside that branch, maptype picks between the two formats.
            if (global::Sky.Help.GMapDownLoader.IsBaiduMap)
            {
                if (maptype == MapType.baidumap)
                {
                    url += "&x=" + row + "&y=" + col + "&z=" + zoom + "&styles=pl&udt=20140721";
                }//百度街道图
                else
                {
                    url += "u=x=" + row + ";y=" + col + ";z=" + zoom + ";v=009;type=sate&fm=46&udt=20130506";
                }//百度卫星图
            }
            else
            {
                // The zoom is sent inverted: a tile at zoom 5 is requested with zoom=12 (17 - 5).
                url += "&x=" + row + "&y=" + col + "&zoom=" + (17 - zoom); //谷歌坐标
            }
        }

        /// <summary>
        /// Reads only from the local store; returns true when img ends up set, and keeps an image
        /// that is already present.
        /// </summary>
        internal bool GetFileImage()
        {
            if (img == null)
            {
                img = LoadMapTile(row, col, zoom);
            }

            if (img == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Downloads only while img is null. The satellite branch ignores this.url and builds two
        /// fixed URLs from the current row, col and zoom, one for imagery and one for labels, and
        /// composes the labels over the imagery; other types fetch the URL built in the
        /// constructor.
        /// </summary>
        internal bool GetUrlMap()
        {
            if (img == null)
            {
                if (maptype == MapType.satellite)
                {
                    Image labimg;
                    string url = @"http://mt1.google.cn/vt/lyrs=s@234000000&hl=zh-CN&gl=cn&src=app";
                    url += "&x=" + row + "&y=" + col + "&zoom=" + (17 - zoom);
                    img = GetUrlMap(url);

                    string laburl = "http://mt1.google.cn/vt/lyrs=h@234000000&hl=zh-CN&gl=cn&&src=app";//用于卫星图的路地图地址
                    laburl += "&x=" + row + "&y=" + col + "&zoom=" + (17 - zoom);

                    labimg = GetUrlMap(laburl);
                    // If either download fails, Dispose drops the imagery, so no unlabeled
                    // satellite tile is kept and false is returned; a fetched label image is
                    // released separately.
                    if (img == null || labimg == null)
                    {
                        this.Dispose();
                        if (labimg != null)
                        {
                            labimg.Dispose();
                            labimg = null;
                        }
                    }
                    else
                    {
                        // The composed image from DrawImages becomes img; the label bitmap is no
                        // longer needed after this and is disposed.
                        img = ImageHandle.DrawImages(img, labimg, 0.9f, new Point(0, 0));

                        labimg.Dispose();
                        labimg = null;
                    }

                }
                else
                {
                    img = GetUrlMap(this.url); //服务器地址
                }
            }
            if (img == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //根据行号，列号和缩放级别，返回图片对象
        private Image LoadMapTile(int row, int col, int zoom)
        {
            Image myImage = null;
            // Any exception from the store is caught; Dispose clears img and null is returned, so
            // GetFileImage reports false.
            try
            {
                myImage = mapDB.Read(row, col, zoom);
                if (myImage != null)
                {
                    return myImage;
                }
            }
            catch (Exception)
            {
                this.Dispose();
                return myImage;
            }
            return myImage;
        }

        //网络中获取图片,参数传的是图的地址
        internal Image GetUrlMap(string url)
        {
            // Returns the decoded image, or null when the request, the response or the decoding
            // fails, or when stop is set.
            Image myImage = null;
            HttpWebResponse myWebResponse = null;
            HttpWebRequest myWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

            // 20 * 1000 milliseconds gives 20 seconds for GetResponse.
            myWebRequest.Timeout = 20 * 1000;               // 连接的超时时间
            myWebRequest.UserAgent = "SampleMapAgent";       // 标注

            myWebRequest.Credentials = CredentialCache.DefaultCredentials;
            myWebRequest.KeepAlive = true;
            try
            {
                // Every exception falls into the empty catch below, leaving myImage null for the
                // caller to treat as a failed fetch.
                myWebResponse = myWebRequest.GetResponse() as HttpWebResponse;
                Stream stream = myWebResponse.GetResponseStream();
                // With stop set, the response is opened but not decoded, so null comes back.
                if (!this.stop)
                {
                    myImage = Image.FromStream(stream);
                }
                stream.Close();
                myWebResponse.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                // A body that cannot be decoded still releases the connection.
                if (myWebResponse != null)
                    myWebResponse.Close();
                myWebRequest = null;
            }
            return myImage;
        }

        /// <summary>
        /// Releases the tile image and sets it to null, so a later GetFileImage or GetUrlMap
        /// fetches it again.
        /// </summary>
        internal void Dispose()
        {
            if (img != null)
            {
                img.Dispose();
                img = null;
            }
            if (this.Img != null)
            {
                this.Img.Dispose();
                this.Img = null;
            }
        }

        /// <summary>
        /// Changing Row, Col or Zoom after construction leaves url as built from the constructor
        /// values, while LoadMapTile and the satellite branch of GetUrlMap use the current values.
        /// </summary>
        public int Row
        {
            get { return this.row; }
            set { this.row = value; }
        }

        public int Col
        {
            get { return this.col; }
            set { this.col = value; }
        }

        public GoogleMapLab.Maps Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        public int Zoom
        {
            get { return this.zoom; }
            set { this.zoom = value; }
        }

        public Image Img
        {
            get { return img; }
            set { img = value; }
        }

        public MapLib.Files.SaveMap MapDB
        {
            get { return mapDB; }
            set { mapDB = value; }
        }

        private MapType mapType
        {
            get { return this.maptype; }
        }
    }
}

namespace Sky.Help
{
    using MapLib.Files;
    using Sky.Tools;
    using System;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// An open-addressed hash table on disk. A tile's first slot comes from hashXyz, and a
    /// collision moves on to the following slots. Each slot stores the tile's HashId with the
    /// offset and length of its bytes in the data file.
    /// </summary>
    public class MapCache
    {
        /// <summary>
        /// Count of index slots: the index file is sized to 13131 * 10 = 131310 bytes. hashXyz
        /// yields 0 to 8191, so higher slots are reached only by probing past a collision.
        /// </summary>
        public static int prime = 13131;
        private double[] zoomSizes = new double[] { 1, 1, 1, 1, 1 };

        private int[] zoomStarPos = new int[] { 1, 4, 16, 256 };

        /// <summary>
        /// iwriter and ireader wrap the same FileStream, as do dwriter and dreader, so a Seek
        /// through one moves the other; each method seeks before it reads or writes.
        /// </summary>
        private BinaryWriter iwriter;
        private BinaryReader ireader;
        private BinaryWriter dwriter;
        private BinaryReader dreader;
        /// <summary>
        /// Null until GetInstance creates it, and set back to null by Close; IsWorking reports
        /// which state holds.
        /// </summary>
        private static MapCache mapCache = null;
        private string indexFileName = "E:\\test.index";
        private string dataFileName = "E:\\test.dat";


        /// <summary>
        /// Private, so instances come only from GetInstance; opens or creates both files.
        /// </summary>
        private MapCache()
        {
            initCacheFile();
        }

        public static bool IsWorking
        {
            get { return MapCache.mapCache != null; }
        }

        /**
         * 查找指定位置的图像
         * @param x
         * @param y
         * @param zoom
         * @return
         */
        public Image GetImage(int x, int y, int zoom)
        {
            // Null when the tile is absent; a stored entry whose bytes fail to decode also gives
            // null after the console message.
            Image image = null;
            byte[] imgBytes = GetImageBytes(x, y, zoom);
            if (imgBytes != null)
            {
                try
                {
                    image = Image.FromStream(new MemoryStream(imgBytes));
                }
                catch (Exception)
                {
                    Console.WriteLine("bad image");
                    return null;
                }
            }
            if (image != null)
            {
                Console.WriteLine(" cached be found");
            }
            return image;
        }

        public byte[] GetImageBytes(int x, int y, int zoom)
        {
            // Null when no index matches or its DataLen is 0; otherwise reads DataLen bytes
            // starting at DataOffset in the data file.
            byte[] image = null;
            ImageIndex index = FindImageIndex(x, y, zoom);
            if (index != null && index.DataLen > 0)
            {
                dreader.BaseStream.Seek(index.DataOffset, SeekOrigin.Begin);
                image = dreader.ReadBytes(index.DataLen);
            }
            return image;
        }

        /**
         * 获取指定瓦片的索引信息
         * @param x
         * @param y
         * @param zoom
         * @return
         */
        public ImageIndex FindImageIndex(int x, int y, int zoom)
        {
            // Example: x=1, y=2, zoom=3 hashes to slot 4601, so the search starts at byte 46010
            // and looks for id 38.
            int index = (int)hashXyz(x, y, zoom);
          
            int offset = index * ImageIndex.INDEX_SIZE;
            
            uint id = HashId(x, y, zoom);
            ireader.BaseStream.Seek(offset, SeekOrigin.Begin);
            ImageIndex iindex;
            // Each ReadIndex advances one slot. A slot with DataLen 0 ends the chain, because
            // SaveImage fills the first empty slot it meets; reaching the end of the file ends it
            // too.
            while ((iindex = ReadIndex()) != null)//读取一个索引，如果没有找到继续往下找
            {
                if (iindex.Id == id)
                {
                    return iindex;
                }
                if (iindex.DataLen == 0)
                {
                    return null;
                }
            }
            return null;
        }

        public ImageIndex ReadIndex()
        {
            // Null only when the position is exactly at the end of the stream; FindImageIndex and
            // SaveImage use this to stop walking slots.
            if (ireader.BaseStream.Position == ireader.BaseStream.Length)
            {
                return null;
            }

            ImageIndex imageIndex = new ImageIndex();

            // Reads the fields in the order WriteImageIndex writes them, moving the position
            // forward by INDEX_SIZE bytes.
            imageIndex.Id = ireader.ReadUInt32();
            imageIndex.DataOffset = ireader.ReadUInt32();
            imageIndex.DataLen = ireader.ReadUInt16();

            return imageIndex;
        }

        /**
         * 清除掉缓冲的文件内容
         * @throws Exception
         */
        public void ClearCache()
        {
            // The open files are closed first, so they can be deleted; the next GetInstance
            // makes them anew.
            Close();
            File.Delete(indexFileName);
            File.Delete(dataFileName);
        }

        //计算指定图片的id
        public uint HashId(int x, int y, int zoom)
        {
            // The tiles of every lower zoom come first, then this zoom's rows, so no two tiles share
            // an id up to zoom 15. Example: x=1, y=2, zoom=3 gives (64 - 1) / 3 + 2 * 8 + 1 = 38.
            return (uint)(((1L << (2 * zoom)) - 1) / 3 + (long)y * (1L << zoom) + x);
        }

        //保存指定的地图到索引文件中
        public void SaveImage(int x, int y, int zoom, byte[] imageBytes)
        {
            // offset follows the byte position of the slot being examined and grows by 10 for each
            // occupied slot, so on break it points at the first slot whose Id and DataLen are both
            // 0. Stored tiles are not searched, so saving the same tile twice takes a second slot
            // while FindImageIndex keeps returning the first.
            int offset = (int)hashXyz(x, y, zoom) * ImageIndex.INDEX_SIZE;
            ireader.BaseStream.Seek(offset, SeekOrigin.Begin);
            ImageIndex iindex = null;
			
			while ((iindex = ReadIndex()) != null)
            {
                if (iindex.DataLen == 0 && iindex.Id == 0)
                {
                    break;
                }
                offset += ImageIndex.INDEX_SIZE;
            }
            // Every slot to the end of the file is taken, so a new one is added there.
            if (iindex == null)
            {
                iindex = new ImageIndex();
            }
            // Seek to the end returns the data file's length, which becomes the tile's DataOffset;
            // image bytes are always appended, never overwritten.
            uint datapos = (uint)dwriter.Seek(0, SeekOrigin.End);
            dwriter.Write(imageBytes);
            dwriter.Flush();
            uint id = HashId(x, y, zoom);
            iindex.Id = id;
            // The length is stored as an unsigned 16-bit value, so a tile of up to 65535 bytes.
            iindex.DataLen = (ushort)imageBytes.Length;
            iindex.DataOffset = datapos;
            // The slot is written only after the bytes are flushed, so an index entry never points
            // past the written data.
            WriteImageIndex(iindex, offset);
        }

        private uint Hash(int x, int y, int zoom, out long id)
        {
            string key = "x_" + x + "y_" + y + "z_" + zoom;
            id = 0;
            long hash = 0;
            for (int i = 0; i < key.Length; i++, i++)
            {
                id += key.ToCharArray()[i] * (i + 1);
                hash = (hash * 3 + key.ToCharArray()[i] * (i + 1));
            }
            hash = hash & 0x1fff;
            return (uint)hash;
        }
        //写图片索引
        private void WriteImageIndex(ImageIndex index, int offset)
        {
            // Writes Id, DataOffset and DataLen in ReadIndex's order, 10 bytes at offset, and
            // flushes them at once.
            iwriter.Seek(offset, SeekOrigin.Begin);

            iwriter.Write(index.Id);
            iwriter.Write(index.DataOffset);
            iwriter.Write(index.DataLen);

            iwriter.Flush();
        }

        public static MapCache GetInstance()
        {
            // Creates the cache on the first call and again after Close.
            if (MapCache.mapCache == null)
            {
                MapCache.mapCache = new MapCache();
            }
            return MapCache.mapCache;
        }

        /// <summary>
        /// Closes all four readers and writers and clears the shared instance; this object can't be
        /// used afterwards, so callers take a new one from GetInstance.
        /// </summary>
        public void Close()
        {
            iwriter.Close();
            ireader.Close();
            dwriter.Close();
            dreader.Close();
            MapCache.mapCache = null;
        }

        //开辟缓冲文件
        private void initCacheFile()
        {
            Stream fs;
            fs = new FileStream(indexFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            iwriter = new BinaryWriter(fs);
            // When the index file is shorter than prime slots, zero bytes are written so each slot
            // first reads as empty (Id 0, DataLen 0).
            long needIndexLen = MapCache.prime * ImageIndex.INDEX_SIZE;

            if (fs.Length < needIndexLen)
            {
                byte[] data = new byte[needIndexLen];
                iwriter.Write(data);
                iwriter.Flush();
            }

            ireader = new BinaryReader(fs);
            Stream fs2 = new FileStream(dataFileName, FileMode.OpenOrCreate,
                FileAccess.ReadWrite);
            // The data file is opened without being sized; SaveImage grows it by appending.
            dreader = new BinaryReader(fs2);
            dwriter = new BinaryWriter(fs2);
        }

        private uint hashXyz(int x, int y, int zoom)
        {
            // Only the characters at even positions count, since the loop steps by 2: each is
            // weighted by its position plus one and folded in as hash * 3 + term. The mask keeps
            // the low 13 bits. For "x_1y_2z_3" the steps give 120, 507, 1996, 6842 and 20985, and
            // 20985 masked gives 4601.
            string key = "x_" + x + "y_" + y + "z_" + zoom;
            long hash = 0;
            for (int i = 0; i < key.Length; i++, i++)
            {
                hash = (hash * 3 + key.ToCharArray()[i] * (i + 1));
            }
            hash = hash & 0x1fff;
            return (uint)hash;
        }

        /**
         * 判断一张图片是否所有像素点的颜色相同
         * @param image
         * @return
         */
        public static Color GetSingleColor(Image image)
        {
            // Compares every pixel with the top-left one on a copy of the image; returns that
            // color when all match, or Color.Empty at the first difference, disposing the copy on
            // both paths.
            Bitmap bmp = new Bitmap(image);
            Color first = bmp.GetPixel(0, 0);
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color p = bmp.GetPixel(x, y);
                    if (!p.Equals(first))
                    {
                        bmp.Dispose();
                        return Color.Empty;
                    }
                }
            }
            bmp.Dispose();
            return first;
        }
        //判断是否为单一颜色的图片

        public static bool IsSingleColor(Image image, out Color c)
        {
            Bitmap bmp = new Bitmap(image);
            // Same scan as GetSingleColor, but c always holds the top-left color, even when false
            // is returned.
            c = bmp.GetPixel(0, 0);
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color p = bmp.GetPixel(x, y);
                    if (!p.Equals(c))
                    {
                        bmp.Dispose();
                        return false;
                    }
                }
            }
            bmp.Dispose();
            return true;
        }
    }

    //索引图片的类
    public class ImageIndex
    {
        public static readonly int INDEX_SIZE = 10;  // 约定一个索引的大小是10   0-4  4-8  8-10 其中0-4表示id,4-8表示数据的偏移位置，8-10表示数据的长度

        private uint id;  //图片的ID（int）

        private uint dataOffset; //图片数据的偏移位置 (int)

        private ushort dataLen;  //图片数据的长度 (ushort)

        //获取地图的ID
        public uint Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        //获取数据的偏移位置
        public uint DataOffset
        {
            get
            {
                return dataOffset;
            }
            set
            {
                dataOffset = value;
            }
        }
        //获取数据的长度
        public ushort DataLen
        {
            get
            {
                return dataLen;
            }
            set
            {
                dataLen = value;
            }
        }
    }
}

namespace Sky.Layers
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Operations a map layer provides: center and zoom queries, projection between coordinates and
    /// pixels, panning and re-centering, and attachment to its Sky.Map.
    /// </summary>
    public interface ILayer
    {
        Sky.BaseTypes.LonLat GetCenter();

        int GetZoom();

        Sky.BaseTypes.Pixel LonlatToProjectPixelPoint(Sky.BaseTypes.LonLat lonlat);

        void Pan(int dx, int dy);

        Sky.BaseTypes.LonLat ScreenPointToLonLat(Point point);

        void SetCenter(double lon, double lat, int zoom);

        void SetParent(Sky.Map map);

        void ZoomTo(int zl);
    }
}

namespace Sky.Tools
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A map interaction mode: it takes the control's mouse events once it is bound to a map with
    /// SetMap.
    /// </summary>
    public interface Tool
    {
        void DoubleClick(object sender, EventArgs e);

        void MouseDown(object sender, MouseEventArgs e);

        void MouseMove(object sender, MouseEventArgs e);

        void MouseUp(object sender, MouseEventArgs e);

        void SetMap(Sky.Map map);
    }
}

namespace GoogleMapLab
{
    using MapLib.Sky.Tools;
    using MapLib.Sky.Tiles;
    using MapLib.Files;
    using Sky;
    using Sky.Help;
    using Sky.Layers;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Event signatures for load, tool change and type change notifications.
    /// </summary>
    public delegate void LoadEventHandler(object sender, LoadEventArgs e);

    public delegate void ToolChangeEventHandler(object sender, ToolChangeEventArgs e);

    public delegate void TypeChangeEventHandler(object sender, TypeChangeEventArgs e);
}

namespace Sky.Help
{
    using System;

    public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

    /// <summary>
    /// One color as three short components.
    /// </summary>
    public struct RGB
    {
        public short R;
        public short G;
        public short B;
    }
}

namespace MapLib.Sky.Tools
{
    /// <summary>
    /// Interaction modes a map can be in; the names stand as given.
    /// </summary>
    public enum MapAction
    {
        ZoomIn,
        ZoomOut,
        MoveZoomOut,
        MoveZoomIn,
        Pan,
        Select,
        Text,
        Identify,
        Length,
        Area,
        Noon
    }
}

namespace MapLib.Sky.Tools
{
    /// <summary>
    /// Each value selects one URL case in the MapTile constructor, and satellite also makes
    /// GetUrlMap compose a label image over the tile.
    /// </summary>
    public enum MapType
    {
        roadmap,
        satellite,
        terrain,
        location,
        baidumap,
        baidusatemap
    }
}

namespace Sky
{
    /// <summary>
    /// Signature for map load notifications.
    /// </summary>
    public delegate void MapLoadEventHandler(object sender, MapLoadEventArgs e);
}

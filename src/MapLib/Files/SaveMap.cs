/*
 * Stores and fetches map tile images in a SQLite database file, with one table per zoom level
 * named "Tiles" plus the zoom, and each row keyed by a name built from zoom, x and y. The
 * constructor creates the file if needed, opens the one shared connection and makes tables for
 * zooms 4 to 17. Every later call uses that connection until Dispose closes it. Writes take a
 * stream, a byte array or an image and insert a new row stamped with the current time, while
 * update rewrites a row that already exists. The static flag and cut-off time are shared by all
 * instances; they let reads skip tiles cached before the cut-off and let update refresh only those
 * tiles.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace MapLib.Files
{
    public class SaveMap
    {
        //数据库连接
        SQLiteConnection cnn = new SQLiteConnection();
        /// <summary>
        /// Open replaces this with the path passed to the constructor.
        /// </summary>
        public string datasource = "D:\\My Documents\\Google_MapCache\\DataExp.db";
        //是否采用缓存更新始终
        public static bool boolUpdata = false;
        //缓存更新始终
        public static DateTime timeUpdata;
        //所有表名
        public List<string> TableNames = new List<string>();

        /// <summary>
        /// 地图数据构造
        /// </summary>
        /// <param name="datasource">数据库路径</param>
        public SaveMap(string datasource)
        {
            // Each new instance resets this static cut-off for all instances, so with boolUpdata
            // set only tiles written from now on count as current.
            timeUpdata = DateTime.Now;
            MapFile.CreatedFile();
            if (!File.Exists(datasource))
            {
                // A missing file is first created empty, and Open then connects to it.
                CreateDB(datasource);
            }
            Open(datasource);
            GetTableName();
            // Tables are made for zooms 4 through 17, 14 in all. A tile at any other zoom has no
            // table, so writes to it fail and are ignored, while Read, ReadByte and Contains
            // throw.
            for (int n = 4; n < 18; n++)
            {
                CreateTable(n);
            }
        }
        /// <summary>
        /// 打开数据库
        /// </summary>
        private bool Open(string datasource)
        {
            this.datasource = datasource;
            // Closing first lets the same connection object be pointed at another file; Close on a
            // connection that is not open does nothing.
            cnn.Close();
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
            sb.DataSource = datasource;
            // Text is stored as UTF-8 rather than UTF-16.
            sb.UseUTF16Encoding = false;
            cnn.ConnectionString = sb.ToString();
            cnn.Open();
            return true;
        }
        /// <summary>
        /// 保存影像
        /// </summary>
        public void Save(int x, int y, int zoom, Stream imgStream)
        {
            try
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                // For x=3, y=5, zoom=10 the row name is "10_3_5" and the table is "Tiles10".
                string pName = zoom + "_" + x + "_" + y;
                string pTileTable = "Tiles" + zoom;
                // The stream is read from its current position to its end, and nothing is stored
                // if that gives no bytes.
                byte[] buffer = StreamUtil.ReadFully(imgStream);
                if (buffer.Length == 0) return;
                // The values follow the column order Name, X, Y, Zoom, Tile, CacheTime set by
                // CreateTable, and the quoted numbers become integers through the INTEGER column
                // affinity. A second insert with the same name breaks the primary key, and the
                // exception is swallowed, so the existing tile is kept rather than replaced.
                cmd.CommandText = "insert into " + pTileTable + " values('" + pName + "','" + x + "','" + y + "','" + zoom + "',@maptile,@data)";
                SQLiteParameter pMaptile = new SQLiteParameter("@maptile", System.Data.DbType.Binary);
                SQLiteParameter pData = new SQLiteParameter("@data", System.Data.DbType.DateTime);
                pMaptile.Value = buffer;
                pData.Value = DateTime.Now;
                cmd.Parameters.Add(pMaptile);
                cmd.Parameters.Add(pData);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception)
            {
                // Any failure, including a missing zoom table or a duplicate name, ends the call
                // with no sign to the caller.
                return;
            }
        }
        /// <summary>
        /// 保存影像
        /// </summary>
        public void SaveByte(int x, int y, int zoom, byte[] buffer)
        {
            // An empty array is skipped; this check runs outside the try, so a null array throws
            // to the caller.
            if (buffer.Length == 0) return;
            try
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                string pName = zoom + "_" + x + "_" + y;
                string pTileTable = "Tiles" + zoom;
                cmd.CommandText = "insert into " + pTileTable + " values('" + pName + "','" + x + "','" + y + "','" + zoom + "',@maptile,@data)";
                SQLiteParameter pMaptile = new SQLiteParameter("@maptile", System.Data.DbType.Binary);
                SQLiteParameter pData = new SQLiteParameter("@data", System.Data.DbType.DateTime);
                pMaptile.Value = buffer;
                pData.Value = DateTime.Now;
                cmd.Parameters.Add(pMaptile);
                cmd.Parameters.Add(pData);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 保存影像
        /// </summary>
        public void Save(int x, int y, int zoom, Image image)
        {
            if (image == null) return;
            try
            {
                SQLiteCommand cmd = cnn.CreateCommand();
                string pName = zoom + "_" + x + "_" + y;
                string pTileTable = "Tiles" + zoom;
                MemoryStream Stream = new MemoryStream();
                // Every image is re-encoded as JPEG, whatever format it came in.
                image.Save(Stream, ImageFormat.Jpeg);
                byte[] buffer = new byte[Stream.Length];
                Stream.Position = 0;
                // The encoded bytes are copied from the start of the stream into a buffer of
                // exactly its length.
                Stream.Read(buffer, 0, Convert.ToInt32(Stream.Length));
                Stream.Close();
                if (buffer.Length == 0) return;
                cmd.CommandText = "insert into " + pTileTable + " values('" + pName + "','" + x + "','" + y + "','" + zoom + "',@maptile,@data)";
                SQLiteParameter pMaptile = new SQLiteParameter("@maptile", System.Data.DbType.Binary);
                SQLiteParameter pData = new SQLiteParameter("@data", System.Data.DbType.DateTime);
                pMaptile.Value = buffer;
                pData.Value = DateTime.Now;
                cmd.Parameters.Add(pMaptile);
                cmd.Parameters.Add(pData);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 更新影像缓存
        /// </summary>
        public void update(int x, int y, int zoom, Image image)
        {
            try
            {
                // An existing row is rewritten in place, and a missing one is inserted through
                // Save, which stamps it with the current time.
                if (Contains(x, y, zoom))
                {
                    SQLiteCommand cmd = cnn.CreateCommand();
                    string pName = zoom + "_" + x + "_" + y;
                    string pTileTable = "Tiles" + zoom;
                    MemoryStream Stream = new MemoryStream();
                    image.Save(Stream, ImageFormat.Jpeg);
                    byte[] buffer = new byte[Stream.Length];
                    Stream.Position = 0;
                    Stream.Read(buffer, 0, Convert.ToInt32(Stream.Length));
                    Stream.Close();
                    if (buffer.Length == 0) return;
                    // Tile must be written before CacheTime. Both statements share the same
                    // condition, so refreshing the time first would stop the row matching and the
                    // new image would never be written.
                    // The cut-off goes in as a DateTime parameter, so it is bound as text of the
                    // same form as CacheTime and compares with it in time order.
                    string sql = "UPDATE '" + pTileTable + "' SET Tile=@maptile Where  CacheTime<@time and Name='" + pName + "'";
                    cmd.CommandText = sql;
                    SQLiteParameter pMaptile = new SQLiteParameter("@maptile", System.Data.DbType.Binary);
                    pMaptile.Value = buffer;
                    cmd.Parameters.Add(pMaptile);
                    SQLiteParameter pTime = new SQLiteParameter("@time", System.Data.DbType.DateTime);
                    pTime.Value = timeUpdata;
                    cmd.Parameters.Add(pTime);
                    cmd.ExecuteNonQuery();
                    // Setting CacheTime to now moves the tile past the cut-off, so reads with
                    // boolUpdata set return it again and later calls to update leave it alone.
                    sql = "UPDATE '" + pTileTable + "' SET CacheTime=@data Where  CacheTime<@time and Name='" + pName + "'";
                    cmd.CommandText = sql;
                    SQLiteParameter pData = new SQLiteParameter("@data", System.Data.DbType.DateTime);
                    pData.Value = DateTime.Now;
                    // The @time parameter added above stays on the command, so this second
                    // statement uses the same cut-off.
                    cmd.Parameters.Add(pData);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                else
                {
                    Save(x, y, zoom, image);
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 读取影像
        /// </summary>
        public Image Read(int x, int y, int zoom)
        {
            // The result is the stored tile decoded as a Bitmap, or null.
            string pName = zoom + "_" + x + "_" + y;
            string pTileTable = "Tiles" + zoom;
            string Select = "Select Tile From " + pTileTable + "  Where Name='" + pName + "'";
            // With boolUpdata set, a tile cached before the cut-off is treated as absent.
            // CacheTime is compared with the cut-off given as a DateTime parameter.
            if (boolUpdata)
            {
                Select += " And CacheTime>@time";
            }
            SQLiteCommand cmd = cnn.CreateCommand();
            cmd.CommandText = Select;
            if (boolUpdata)
            {
                SQLiteParameter pTime = new SQLiteParameter("@time", System.Data.DbType.DateTime);
                pTime.Value = timeUpdata;
                cmd.Parameters.Add(pTime);
            }
            // An error in running the query, such as a missing zoom table, is thrown to the
            // caller; only failures inside the loop, such as bytes that don't decode, give null.
            SQLiteDataReader reader = cmd.ExecuteReader();
            try
            {
                // Name is the primary key, so at most one row matches and the loop returns on its
                // first pass.
                while (reader.Read())
                {
                    byte[] bytes = (byte[])reader.GetValue(0);
                    MemoryStream ms = new MemoryStream();
                    foreach (byte Byte in bytes)
                    {
                        ms.WriteByte(Byte);
                    }
                    // The stream is read from its start, and stays open because GDI+ reads from it
                    // while the bitmap lives.
                    ms.Position = 0;
                    Bitmap Image = new Bitmap(ms);
                    // The reader and command are released on each of the three exits: a decoded
                    // tile, a failure, or no row.
                    reader.Dispose();
                    cmd.Dispose();
                    return Image;
                }
            }
            catch (Exception)
            {
                reader.Dispose();
                cmd.Dispose();
                return null;
            }
            reader.Dispose();
            cmd.Dispose();
            // Null means there is no tile, or, with boolUpdata set, only an outdated one.
            return null;
        }
        /// <summary>
        /// 读取影像
        /// </summary>
        public byte[] ReadByte(int x, int y, int zoom)
        {
            // Same lookup as Read, cut-off filter included, but the stored bytes come back as they
            // are, with no image decoding.
            string pName = zoom + "_" + x + "_" + y;
            string pTileTable = "Tiles" + zoom;
            string Select = "Select Tile From " + pTileTable + "  Where Name='" + pName + "'";
            if (boolUpdata)
            {
                Select += " And CacheTime>@time";
            }
            SQLiteCommand cmd = cnn.CreateCommand();
            cmd.CommandText = Select;
            if (boolUpdata)
            {
                SQLiteParameter pTime = new SQLiteParameter("@time", System.Data.DbType.DateTime);
                pTime.Value = timeUpdata;
                cmd.Parameters.Add(pTime);
            }
            SQLiteDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    byte[] bytes = (byte[])reader.GetValue(0);
                    reader.Dispose();
                    cmd.Dispose();
                    return bytes;
                }
            }
            catch (Exception)
            {
                reader.Dispose();
                cmd.Dispose();
                return null;
            }
            reader.Dispose();
            cmd.Dispose();
            return null;
        }
        /// <summary>
        /// 是否包含影像
        /// </summary>
        public bool Contains(int x, int y, int zoom)
        {
            string pName = zoom + "_" + x + "_" + y;
            string pTileTable = "Tiles" + zoom;
            // Unlike Read, this check ignores the cut-off, so an outdated tile still counts as
            // present.
            string Select = "Select name From " + pTileTable + "  Where Name='" + pName + "'";
            SQLiteCommand cmd = cnn.CreateCommand();
            cmd.CommandText = Select;
            cmd.ExecuteNonQuery();
            SQLiteDataReader reader = cmd.ExecuteReader();
            // Any returned row means the name exists.
            while (reader.Read())
            {
                reader.Dispose();
                cmd.Dispose();
                return true;
            }
            reader.Dispose();
            cmd.Dispose();
            return false;
        }
        /// <summary>
        /// 创建Zoom影像表
        /// </summary>
        /// <param name="zoom">级别</param>
        public void CreateTable(int zoom)
        {
            string pTileTable = "Tiles" + zoom;
            // The table list is reloaded on each call, so a table made by an earlier call is seen
            // and not created twice.
            GetTableName();
            if (TableNames.Contains(pTileTable)) return;
            // The primary key on Name is what makes a repeated insert for the same tile fail.
            string createTable = "CREATE TABLE [" + pTileTable + "] ([Name] CHAR NOT NULL,[X] INTEGER NOT NULL,[Y] INTEGER NOT NULL,[Zoom] INTEGER NOT NULL, [Tile] BLOB NOT NULL,[CacheTime] DATETIME," + "CONSTRAINT [sqlite_autoindex_" + pTileTable + "_1] PRIMARY KEY ([Name]));";
            SQLiteCommand cmd = cnn.CreateCommand();
            cmd.CommandText = createTable;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }
        /// <summary>
        /// 获取所有表名
        /// </summary>
        private void GetTableName()
        {
            // Clearing first leaves the list holding exactly the tables now in the file, in name
            // order.
            TableNames.Clear();
            string select = "select name from sqlite_master where type='table' order by name";
            SQLiteCommand cmd = cnn.CreateCommand();
            cmd.CommandText = select;
            SQLiteDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string name = reader.GetValue(0).ToString();
                TableNames.Add(name);
            }
            reader.Dispose();
            cmd.Dispose();
        }
        /// <summary>
        /// 新建数据库
        /// </summary>
        public static void CreateDB(string dbPath)
        {
            // Only an empty file is made; the tables come later from CreateTable.
            SQLiteConnection.CreateFile(dbPath);
        }
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // After this the instance can't run any more queries.
            cnn.Close();
            cnn.Dispose();
        }
    }
}

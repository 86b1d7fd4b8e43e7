/*
 * Holds three process-wide folder paths for map imagery (a root folder, a download folder and a
 * cache folder) as mutable static properties, and creates any of them that are missing on disk.
 * Because the paths are static, a value set through any setter is seen by every later caller, so
 * the paths should be assigned before CreatedFile runs.
 */
using System.IO;
using System.Windows.Forms;
using MapLib.Sky.Help;

namespace MapLib.Files
{
    /// <summary> 读取影像文件(与文件存储路径相关)
    /// </summary>
    public class MapFile
    {


        #region 属性

        /// <summary>
        /// Default download folder, used until DownLoadPath is assigned; the setters store any
        /// string as given, including null.
        /// </summary>
        private static string downLoadPath = @"D:\My Documents\Google_MapCache\DownLoad";

        /// <summary>
        /// 下载地图的保存文件夹
        /// </summary>
        public static string DownLoadPath
        {
            get { return MapFile.downLoadPath; }
            set { MapFile.downLoadPath = value; }
        }



        private static string mapCachePath = @"D:\My Documents\Google_MapCache\MapCache";

        /// <summary>
        /// 地图缓存路径
        /// </summary>
        public static string MapCachePath
        {
            get { return MapFile.mapCachePath; }
            set { MapFile.mapCachePath = value; }
        }



        private static string mapFilePath = @"D:\My Documents\Google_MapCache";

        /// <summary>
        /// 地图影像保存路径
        /// </summary>
        public static string MapFilePath
        {
            get { return MapFile.mapFilePath; }
            set { MapFile.mapFilePath = value; }
        }

        #endregion





        #region 初始化影像文件夹


        /// <summary>
        /// 创建影像文件夹
        /// </summary>
        public static void CreatedFile()
        {
            // Each folder is checked and created on its own, so existing folders are left as they
            // are and only missing ones are made. CreateDirectory also builds missing parent
            // folders. A null path makes CreateDirectory throw ArgumentNullException, which is not
            // caught here.
            if (!Directory.Exists(MapFile.MapFilePath))
            {
                Directory.CreateDirectory(MapFile.MapFilePath);
            }

            if (!Directory.Exists(MapFile.DownLoadPath))
            {
                Directory.CreateDirectory(MapFile.DownLoadPath);
            }

            if (!Directory.Exists(MapFile.MapCachePath))
            {
                Directory.CreateDirectory(MapFile.MapCachePath);
            }
        }

        #endregion
    }

  
}

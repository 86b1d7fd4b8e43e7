/*
 * Packs the png tiles of each zoom folder into one .dat file of concatenated bytes and one .idx
 * file of name:offset;length lines, the layout GMapOffLineDataLoader reads back. The output for
 * each zoom goes to savePath\zoom\saveFileName with the .dat and .idx extensions.
 */
using System.Drawing;
using System.IO;

namespace Sky.Help
{
   public class GMapOffLineDataXYMaker//将层叠状png瓦片转换成单一的索引和数据文件 offLine方式
    {
        string dataPath;
        string[] zooms;
        string savePath;
        string saveFileName;
        public GMapOffLineDataXYMaker(string dataPath, string savePath,string saveFileName, string[] zooms,double left,double top,double right,double bottom)
        {
            this.dataPath = dataPath;
            this.savePath = savePath;
            this.zooms = zooms;
            this.saveFileName = saveFileName;
        }
        public void Start()
        {
            for (int i = 0; i < zooms.Length; i++)
            {
                string zoom = zooms[i];
                string zoomPath = dataPath + "\\" + zoom;
                string dataPath_Save = savePath + "\\" + zoom;
                Directory.CreateDirectory(dataPath_Save);
                string filePath_idx = dataPath_Save + "\\" + saveFileName + ".idx";
                string filePath_data = dataPath_Save + "\\" + saveFileName + ".dat";
                // Creating and closing both files first empties any earlier output, because
                // File.OpenWrite does not truncate, and a shorter run would otherwise leave old
                // bytes at the end.
                File.Create(filePath_idx).Close();
                File.Create(filePath_data).Close();
                string[] filenames = Directory.GetFiles(zoomPath, "*.png");
                FileStream fs = File.OpenWrite(filePath_data);
                StreamWriter writer_idx = new StreamWriter(filePath_idx);
                // index is the running byte offset into the .dat file; it resets for each zoom but
                // not for each tile.
                int index=0;
                for (int ii = 0; ii < filenames.Length; ii++)
                {
                    string filePath = filenames[ii];
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    byte[] retArray = File.ReadAllBytes(filePath);
                    string indexString = fileName + ":" + index + ";" + retArray.Length;
                    writer_idx.WriteLine(indexString);
                    for (int jj = 0; jj < retArray.Length; jj++)
                    {
                        index ++;
                        fs.WriteByte(retArray[jj]);
                    }
                }
                // Both writers are flushed and closed before the next zoom, so each index and data
                // pair is complete on disk.
                writer_idx.Flush();
                writer_idx.Close();
                fs.Flush();
                fs.Close();
            }
        }
        /// <summary>
        /// Scans gif files under each zoom folder recursively and passes every image to
        /// MapCache.GetSingleColor; each file is closed again after it.
        /// </summary>
        public void StartParse()
        {
            for (int i = 0; i < zooms.Length; i++)
            {
                string zoom = zooms[i];
                string zoomPath = dataPath + "\\" + zoom;
                string[] filenames = Directory.GetFiles(zoomPath, "*.gif",SearchOption.AllDirectories);
                foreach (string filePath in filenames)
                {
                    using (Stream file = File.OpenRead(filePath))
                    using (Image bmp = Image.FromStream(file))
                    {
                        MapCache.GetSingleColor(bmp);
                    }
                }
            }
        }
    }
}

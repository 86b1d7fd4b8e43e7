/*
 * Reads one tile image from packed offline data: each zoom folder holds .idx files whose lines map
 * an x_y key to an offset and length in the .dat file of the same name. The first matching line
 * wins, searching the index files in the order they are listed, and no match returns null.
 */
using System;
using System.IO;
using System.Drawing;

namespace Sky.Help
{
    class GMapOffLineDataLoader
    {
        public static Image LoadImage(int x, int y,int zoom,string path)
        {
            // The zoom folder must exist, or Directory.GetFiles throws.
            string[] files = Directory.GetFiles(path + "\\" + zoom, "*.idx");
            string key = x + "_" + y; 
            for (int i = 0; i < files.Length; i++)
            {
                string idxPath = files[i];
                using (StreamReader reader = new StreamReader(idxPath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The colon after the key stops key 1_2 from matching a line for 1_23.
                        if (line.StartsWith(key + ":"))
                        {
                            string fileName = Path.GetFileNameWithoutExtension(idxPath);
                            string dataPath = path + "\\" + zoom + "\\" + fileName + ".dat";
                            // A line such as 3_5:1024;512 gives offset 1024 and length 512, and
                            // those bytes are read from the matching .dat file.
                            string entry = line.Split(':')[1];
                            string[] parts = entry.Split(';');
                            int offset = Convert.ToInt32(parts[0]);
                            int length = Convert.ToInt32(parts[1]);
                            Stream input = File.OpenRead(dataPath);
                            byte[] retArray = new byte[length];
                            input.Seek(offset,SeekOrigin.Begin);
                            input.Read(retArray,0,length);
                            input.Close();
                            Stream stream = new MemoryStream();
                            // The writer leaves the stream open, because GDI+ needs it while the
                            // image lives; the image is read from the stream's start.
                            BinaryWriter sw = new BinaryWriter(stream, System.Text.Encoding.UTF8, true);
                            sw.Write(retArray);
                            sw.Flush();
                            stream.Position = 0;
                            Image image = new Bitmap(stream);
                            sw.Close();
                            return image;
                        }
                    }
                }
            }
            return null;
        }
    }
}

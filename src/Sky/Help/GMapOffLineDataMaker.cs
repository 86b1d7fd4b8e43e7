/*
 * Packs tile images into one data file per zoom level and writes a text index of where each
 * image's bytes lie. For each entry in zooms, it reads the PNG files in dataPath\zoom and appends
 * their bytes one after another to savePath\zoom\saveFileName.dat. It also writes one line per
 * file to the matching .idx file. Both output files are recreated empty on each run, so earlier
 * contents are replaced.
 */
using System.IO;

namespace Sky.Help
{
    /// <summary>
    /// google地图离线数据制作器
    /// 将各级别文件夹下的png文件合成到fileName.dat中，并将索引写入到filename.idx中
    /// </summary>
    class GMapOffLineDataMaker
    {
        string dataPath = null;//数据文件存放目录
        string[] zooms;//级别数组
        string savePath = null; //数据写入的目录
        string saveFileName = null;//保存数据文件名称；


        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="dataPath">数据源文件地址</param>
        /// <param name="savePath">需要保存数据的地址</param>
        public GMapOffLineDataMaker(string dataPath, string savePath,string saveFileName, string[] zooms)
        {
            this.dataPath = dataPath;
            this.savePath = savePath;
            this.zooms = zooms;
            this.saveFileName = saveFileName;

        }


        /// <summary>
        /// 数据制作开始
        /// </summary>
        public void Start()
        {
            //获取相应的级别文件夹
            for (int i = 0; i < zooms.Length; i++)
            {
                string zoom = zooms[i];

                string paths = dataPath + @"\" + zoom;

                //创建输出文件夹
                string savepath = savePath + @"\" + zoom;
                // CreateDirectory does nothing if the folder already exists. A missing source
                // folder makes GetFiles throw, and that exception is not caught here.
                Directory.CreateDirectory(savepath);

                //创建索引文件与数据文件
                string idFile = savepath + @"\" + saveFileName + ".idx";
                string datFile = savepath + @"\" + saveFileName + ".dat";

                //创建空文件
                File.Create(idFile).Close();
                File.Create(datFile).Close();

                //获取文件夹下的所有文件
                string[] files = Directory.GetFiles(paths, "*.png");

                FileStream fs = File.OpenWrite(datFile);
                StreamWriter sw = new StreamWriter(idFile);

                int idx = 0;

                for (int j = 0; j < files.Length; j++)
                {
                    string path = files[j];
                    string fileName = Path.GetFileNameWithoutExtension(path);

                    byte[] datas = File.ReadAllBytes(path);

                    // Each index line has the form name:offset;length, where offset is the running
                    // byte count before this file; for example, files of 1200 and 800 bytes get
                    // offsets 0 and 1200.
                    string msg = fileName + ":" + idx.ToString() + ";" + datas.Length.ToString();
                    sw.WriteLine(msg);

                    for (int k = 0; k < datas.Length; k++)
                    {
                        idx++;
                        fs.WriteByte(datas[k]);
                    }

                }

                sw.Flush();
                sw.Close();
                fs.Flush();
                fs.Close();

            }
        }


    }
}

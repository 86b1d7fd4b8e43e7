/*
 * Scans a binary index file one fixed-size record at a time. For each record whose data length is
 * nonzero, it stores the record's stream position in a dictionary, then builds a summary text of
 * counts and averages. Parse first closes the shared MapCache when that cache reports it is
 * working. ReportText is null until Parse has run.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace Sky.Help
{
    /// <summary>
    /// 缓存索引文件分析
    /// </summary>
    public class CacheFileParse
    {
        private string indexFileName = "E:\\test.index";
        private string dataFileName = "E:\\test.dat";
        /// <summary>
        /// Used only as the initial capacity of the dictionary built in Parse.
        /// </summary>
        private readonly int prime;

        private BinaryReader ireader;

        /// <summary>
        /// 索引
        /// </summary>
        private ArrayList indexList;

        /// <summary>
        /// 数据偏移
        /// </summary>
        private ArrayList offList;

        /// <summary>
        /// 冲突
        /// </summary>
        private Dictionary<long, int> dic;

        private int conflicts;
        private string reportText;
        private Stream istream;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="indexFileName">索引文件名</param>
        /// <param name="dataFileName">数据文件名</param>
        /// <param name="prime">质数</param>
        public CacheFileParse(string indexFileName, string dataFileName, int prime)
        {
            this.indexFileName = indexFileName;
            this.dataFileName = dataFileName;
            this.prime = prime;
        }

        /// <summary>
        /// 分析文件，
        /// </summary>
        public Dictionary<long, int> Parse()
        {
            if (MapCache.IsWorking)
            {
                MapCache.GetInstance().Close();
            }

            istream = new FileStream(indexFileName, FileMode.Open, FileAccess.Read);
            ireader = new BinaryReader(istream);

            // The number of whole records that fit in the file, found by integer division. It
            // sizes both lists and appears in the report as the initial capacity.
            long len = istream.Length / ImageIndex.INDEX_SIZE;
            indexList = new ArrayList((int)len);
            offList = new ArrayList((int)len);

            dic = new Dictionary<long, int>(prime);

            long count = 0;
            ireader.BaseStream.Seek(0, SeekOrigin.Begin);
            ImageIndex ind;

            // ReadIndex returns null when less than a whole record is left.
            while ((ind = this.ReadIndex()) != null)
            {
                // This is the position just after the record; subtracting INDEX_SIZE from it gives
                // the key stored for that record.
                long curRead = ireader.BaseStream.Position; //记录当前位置

                // A record with zero data length is skipped and gets no key, so the dictionary can
                // hold fewer entries than len.
                if (ind.DataLen > 0)
                {
                    int item = 1;

                    offList.Add(curRead - ImageIndex.INDEX_SIZE);
                    indexList.Add(item);
                    // Keys are stream positions, which only grow as reading goes on, so Add never
                    // meets a duplicate key.
                    dic.Add(curRead - ImageIndex.INDEX_SIZE, item);

                    count++;
                }

                ireader.BaseStream.Seek(curRead, SeekOrigin.Begin);
            }

            // Closing the BinaryReader also closes istream.
            ireader.Close();

            int max = 0;
            double avg = 0.0;
            int isum = 0;

            foreach (int item in indexList)
            {
                isum += item;
                if (max < item) max = item;
            }

            // When no record is kept, Count is 0 and the double division gives NaN rather than
            // throwing.
            avg = isum * 1.0 / indexList.Count; //平均链长 

            reportText = string.Format("总图片数:{0} ;  初始容量 {1} ; 冲突数：{2} ; 冲突率:{5} ; 最长冲突链长：{3} ; 平均冲突链长{4}",
                count, len, conflicts, max, avg, string.Format("{0:##.#}%", conflicts * 100.0 / count));
            return this.dic;
        }

        private ImageIndex ReadIndex()
        {
            // When fewer than INDEX_SIZE bytes are left, the scan ends, so a trailing partial
            // record is ignored.
            if (ireader.BaseStream.Length - ireader.BaseStream.Position < ImageIndex.INDEX_SIZE)
            {
                return null;
            }

            ImageIndex index = new ImageIndex();

            // Each record reads 10 bytes, little-endian: a 4-byte id, a 4-byte offset, then a
            // 2-byte unsigned length.
            index.Id = (uint)ireader.ReadInt32();
            index.DataOffset = ireader.ReadUInt32();
            index.DataLen = ireader.ReadUInt16();

            return index;
        }

        /// <summary>
        /// 文字报告
        /// </summary>
        public string ReportText
        {
            get
            {
                return this.reportText;
            }
        }
    }
}

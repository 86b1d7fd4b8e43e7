/*
 * Cuts every source image of one extension, found anywhere under a folder tree, into a 4×4 grid of
 * 64×64 tiles taken from its top-left 256×256 pixels, and saves each tile in a chosen format.
 * GTileSpliter.Start runs Execute on a new thread. Execute builds one DoSplit per file, copies its
 * own settings into it, and runs the files one after another. Tiles are named either by a running
 * counter, num, held on the GTileSpliter and advanced by each DoSplit, or by grid coordinates
 * derived from the source file name. Progress-bar updates are sent back to the bar's own thread
 * through Invoke.
 */
using System;
using System.IO;
using ImageQuantization;
using Sky.BaseTypes;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace Sky.Help
{
    /// <summary>
    /// 图片分割工具
    /// </summary>
    public class GTileSpliter
    {
        #region 分割线程

        /// <summary>
        /// 执行分割线程
        /// </summary>
        private class DoSplit
        {
            /// <summary>
            /// 原图片路径
            /// </summary>
            private string tileFile;
            /// <summary>
            /// 分隔后图片保存路径
            /// </summary>
            private string savePath;

            /// <summary>
            /// Spliter
            /// </summary>
            private Sky.Help.GTileSpliter spliter;
            /// <summary>
            /// Spliter
            /// </summary>
            public Sky.Help.GTileSpliter Spliter
            {
                set { this.spliter = value; }
                get { return this.spliter; }
            }


            /// <summary>
            /// 保存的图片格式
            /// </summary>
            private string imageFormat = "png";
            /// <summary>
            /// The output format name that Start matches against gif, jpg, bmp and memorybmp; any
            /// other string saves PNG data, but the file extension written is still this string.
            /// </summary>
            public string ImageFormat
            {
                get { return this.imageFormat; }
                set { this.imageFormat = value; }
            }

            /// <summary>
            /// 是否需要重命名图片
            /// </summary>            
            private bool reNameed;
            /// <summary>
            /// True names tiles from the shared counter on the spliter; false derives each name
            /// from the source file name.
            /// </summary>
            public bool ReNameed
            {
                get { return this.reNameed; }
                set { this.reNameed = value; }
            }

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="file">原图片路径</param>
            /// <param name="savePath">分隔后图片保存路径</param>
            public DoSplit(string file, string savePath)
            {
                tileFile = file;
                this.savePath = savePath;
            }

            /// <summary>
            /// 开始分割线程
            /// </summary>
            public void Start()
            {
                // The file name without its extension supplies the grid coordinates when ReNameed
                // is false.
                string pFileName = Path.GetFileNameWithoutExtension(tileFile);
                Image imgPhoto = Image.FromFile(tileFile);
                ImageFormat imgf;
                if (imageFormat.Equals("gif"))
                    imgf = System.Drawing.Imaging.ImageFormat.Gif;
                else if (imageFormat.Equals("jpg"))
                    imgf = System.Drawing.Imaging.ImageFormat.Jpeg;
                else if (imageFormat.Equals("bmp"))
                    imgf = System.Drawing.Imaging.ImageFormat.Bmp;
                else if (imageFormat.Equals("memorybmp"))
                    imgf = System.Drawing.Imaging.ImageFormat.MemoryBmp;
                else
                    imgf = System.Drawing.Imaging.ImageFormat.Png;

                // Counter naming: tiles go straight into savePath, and the loops run columns in
                // the outer loop and rows in the inner, so with num starting at 0 the tile in
                // column 1, row 0 is named 4, and the next file starts at 16.
                if (reNameed)//连续保存图片
                {
                    for (int i = 0; i < 4; i++)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            Image pic = new Bitmap(64, 64);
                            string path = savePath + "\\";
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                            }

                            // Spliter must be set before Start on this path; num is read and
                            // advanced only by the single Execute thread.
                            string name = this.spliter.num.ToString();
                            Graphics gph = Graphics.FromImage(pic);
                            Rectangle rect = new Rectangle(0, 0, 64, 64);
                            // Copies the 64×64 source square at column i, row j onto the new
                            // bitmap; pixels past 256 in either direction are never used.
                            gph.DrawImage(imgPhoto, rect, i * 64, j * 64, 64, 64, GraphicsUnit.Pixel);
                            gph.Dispose();

                            if (imageFormat.Equals("gif"))
                            {
                                // GIF tiles go through OctreeQuantizer, and its result is saved in
                                // place of the original tile.
                                OctreeQuantizer quantizer = new OctreeQuantizer(255, 8);
                                using (Bitmap quantized = quantizer.Quantize(pic))
                                {
                                    using (FileStream file = File.Create(path + name + "." + imageFormat)) quantized.Save(file, imgf);
                                }
                            }
                            else
                            {
                                using (FileStream file = File.Create(path + name + "." + imageFormat)) pic.Save(file, imgf);
                            }
                            pic.Dispose();
                            this.spliter.num++;
                        }
                    }
                    imgPhoto.Dispose();
                    return;
                }
                // The name must hold at least two '_'-separated integer parts; Convert.ToInt32
                // throws on a part that is not a number, and fewer than two parts throws on
                // indexing.
                String[] answer = pFileName.Split('_');
                int x0 = Convert.ToInt32(answer[0]);
                int y0 = Convert.ToInt32(answer[1]);
                // Each source image covers four tiles per side. For example, "3_5" gives x = 12
                // and y = 20, and the tiles written are 12..15 by 20..23, so the tile at i = 2, j
                // = 1 is named "14_21".
                int x = 4 * x0;
                int y = 4 * y0;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        Image pic = new Bitmap(64, 64);
                        // The file name is appended directly to this path, so the string
                        // GetTilePath returns serves as a prefix for the tile file.
                        string path = savePath + "\\" + Utils.GetTilePath((x + i).ToString(), (y + j).ToString());
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        string name = (x + i).ToString() + "_" + (y + j).ToString();
                        Graphics gph = Graphics.FromImage(pic);
                        Rectangle rect = new Rectangle(0, 0, 64, 64);
                        gph.DrawImage(imgPhoto, rect, i * 64, j * 64, 64, 64, GraphicsUnit.Pixel);
                        gph.Dispose();

                        if (imageFormat.Equals("gif"))
                        {
                            OctreeQuantizer quantizer = new OctreeQuantizer(255, 8);
                            using (Bitmap quantized = quantizer.Quantize(pic))
                            {
                                using (FileStream file = File.Create(path + name + "." + imageFormat)) quantized.Save(file, imgf);
                            }
                        }
                        else
                        {
                            using (FileStream file = File.Create(path + name + "." + imageFormat)) pic.Save(file, imgf);
                        }
                        pic.Dispose();
                    }
                }
                // The source image is disposed only after all sixteen tiles are written; an
                // exception before this point leaves it undisposed.
                imgPhoto.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 原图片所在文件夹
        /// </summary>
        private string sourcePath;
        /// <summary>
        /// 保存路径
        /// </summary>
        private string savePath;
        /// <summary>
        /// 用于连续命名图片
        /// </summary>
        public int num = 0;
        /// <summary>
        /// 保存的分割后图片的格式
        /// </summary>
        private string destFormat = "png";
        /// <summary>
        /// Copied into each DoSplit as its output format.
        /// </summary>
        public string DestFormat
        {
            get { return this.destFormat; }
            set { this.destFormat = value; }
        }
        /// <summary>
        /// 读入图片类型
        /// </summary>
        private string imageFormat = "png";
        /// <summary>
        /// The extension used to pick source files; the search pattern is "*." followed by this
        /// value, applied to all subfolders.
        /// </summary>
        public string ImageFormat
        {
            get { return this.imageFormat; }
            set { this.imageFormat = value; }
        }
        /// <summary>
        /// 是否连续命名
        /// 不是与背景外界地图图片混合时用的是连续命名
        /// </summary>
        private bool reNameed;
        /// <summary>
        /// Copied into each DoSplit to choose between counter names and coordinate names.
        /// </summary>
        public bool ReNameed
        {
            get { return this.reNameed; }
            set { this.reNameed = value; }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sourcePath">原图片路径</param>
        /// <param name="savePath">分隔后图片保存路径</param>
        public GTileSpliter(string sourcePath, string savePath)
        {
            this.sourcePath = sourcePath;
            this.savePath = savePath;
        }

        /// <summary>
        /// 执行
        /// </summary>
        private void Execute()
        {
            // Execute runs off the UI thread, so every progress-bar change goes through Invoke,
            // which runs the delegate on the bar's own thread and waits for it.
            if (progressBar != null)
            {
                this.progressBar.Invoke(new Delegate_ProgressBarInit(ProgressBarInit));
            }
            //获得当前文件路径下所有图片，存放在tileFiles
            tileFiles = Directory.GetFiles(sourcePath, "*." + imageFormat, SearchOption.AllDirectories);

            if (progressBar != null)
            {
                // The maximum is set to the file count, so one ProgressBarStep per file brings
                // Value to Maximum after the last file.
                this.progressBar.Invoke(new Delegate_SetProgressBarPro(SetProgressBarPro), tileFiles.Length, 0, 1);
            }

            for (int i = 0; i < tileFiles.Length; i++)
            {
                // The settings are copied in before Start because DoSplit.Start reads them
                // immediately; one file is split at a time on this thread.
                DoSplit dp = new DoSplit(tileFiles[i], savePath);
                dp.ImageFormat = destFormat;
                dp.ReNameed = reNameed;
                dp.Spliter = this;
                dp.Start();

                if (progressBar != null)
                {
                    this.progressBar.Invoke(new Delegate_ProgressBarStep(ProgressBarStep));
                }
            }
        }

        /// <summary>
        /// 开始分割
        /// </summary>
        public void Start()
        {
            // Returns at once; the work and any exception it throws stay on the new thread.
            System.Threading.Thread thread = new Thread(new ThreadStart(Execute));
            thread.Start();
        }

        /// <summary>
        /// 进度条
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar;

        /// <summary>
        /// 所有文件路径
        /// </summary>
        private string[] tileFiles;
        //设置进度条
        /// <summary>
        /// 设置进度条
        /// </summary>
        /// <param name="progressbar"></param>
        public void SetProgressBar(System.Windows.Forms.ProgressBar progressbar)
        {
            // Must be called before Start for progress to show; with no bar set, every update in
            // Execute is skipped.
            this.progressBar = progressbar;
        }

        //执行赋值
        /// <summary>
        /// 设置进度条范围与步长
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="step"></param>
        private void SetProgressBarPro(int max, int min, int step)
        {
            progressBar.Maximum = max;
            progressBar.Minimum = min;
            progressBar.Step = step;
        }
        /// <summary>
        /// 进度条前进一步
        /// </summary>
        private void ProgressBarStep()
        {
            // Adds to Value directly instead of calling PerformStep, so the step size set in
            // SetProgressBarPro has no effect here.
            this.progressBar.Value += 1;
        }
        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void ProgressBarInit()
        {
            // Zeroing Minimum and Maximum first keeps Value = 0 inside the range before the real
            // range is set.
            progressBar.Minimum = progressBar.Maximum = 0;
            progressBar.Value = 0;
        }

        #region 定义委托
        private delegate void Delegate_ProgressBarInit();

        private delegate void Delegate_ProgressBarStep();

        private delegate void Delegate_SetProgressBarPro(int max, int min, int step);
        #endregion
    }
}

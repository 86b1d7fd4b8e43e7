namespace Sky.BaseTypes
{
    /// <summary>
    /// 像素范围
    /// </summary>
    public class PixelBounds
    {
        private int left;
        private int top;
        private int right;
        private int bottom;

        /// <summary>
        /// 左边
        /// </summary>
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        /// <summary>
        /// 上边
        /// </summary>
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// 右边
        /// </summary>
        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        /// <summary>
        /// 底边
        /// </summary>
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="top">上边</param>
        /// <param name="right">右边</param>
        /// <param name="bottom">底边</param>
        public PixelBounds(int left, int top, int right, int bottom)
        {
            // No ordering between the edges is enforced; the values are stored as given.
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }
}

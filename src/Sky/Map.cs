using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sky.Layers;
using Sky.Tools;
using MapLib.Sky.BaseTypes;

namespace Sky
{
    /// <summary>
    /// 一张地图，表明地址
    /// </summary>
    public class Map
    {
        /// <summary>
        /// 地图文件位置 From MapCache
        /// </summary>
        public static string MapFile = @"D:\My Documents";

        /// <summary>
        ///地图最大级别
        /// </summary>
        private const int MAX_ZOOM = 17;
        /// <summary>
        ///地图最小级别 
        /// </summary>
        private const int MIN_ZOOM = 4;

        /// <summary>
        /// 地图容器
        /// </summary>
        private Panel container;

        /// <summary>
        /// 图层集合
        /// </summary>
        public List<ILayer> layers = new List<ILayer>();

        /// <summary>
        /// 图层容器
        /// </summary>
        private Panel layerContainer;

        /// <summary>
        /// 地图改变触发
        /// </summary>
        public event MapLoadEventHandler MapLoad;

        /// <summary>
        /// 缩放级别[*^_^*]
        /// </summary>
        private int zoom;

        /// <summary>
        /// 当前Tool
        /// </summary>
        private Tool curTool;

        /// <summary>
        /// 当前Tool [(*^__^*) 嘻嘻……]
        /// </summary>
        public Tool CurTool
        {
            get { return curTool; }
            set
            {
                curTool = value;
                // Assigning null throws here, because the tool is bound to the map at once.
                curTool.SetMap(this);
            }
        }

        /// <summary>
        /// 当前Tool
        /// </summary>
        private MapLib.Sky.Tools.MapAction mapTool;

        /// <summary>
        /// 当前Tool [(*^__^*) 嘻嘻……]
        /// </summary>
        public MapLib.Sky.Tools.MapAction MapTool
        {
            get { return mapTool; }
            set { mapTool = value; }
        }

        /// <summary>
        /// 只读的级别
        /// </summary>
        public int Zoom
        {
            get { return zoom; }
        }

        /// <summary>
        /// 图层容器
        /// </summary>
        public Panel LayerContainer
        {
            get { return layerContainer; }
        }

        /// <summary>
        /// 临时图层 
        /// </summary>
        private TransparentBox tempLayer;

        /// <summary>
        /// 临时图层 只读
        /// </summary>
        public TransparentBox TempLayer
        {
            get
            {
                return tempLayer;
            }
        }

        /// <summary>
        /// 容器,只读
        /// </summary>
        public Panel Container
        {
            get
            {
                return container;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="panel">地图，装地图的容器</param>
        public Map(Panel panel)
        {
            container = panel;

            //clone from container 
            layerContainer = new Panel();
            layerContainer.Width = container.Width;
            layerContainer.Height = container.Height;
            // The layer panel is disabled so it does not take mouse input; events go to the
            // container handlers below.
            layerContainer.Enabled = false;
            layerContainer.Left = 0;
            layerContainer.Top = 0;
            container.Controls.Add(layerContainer);

            // The temp layer lies under the layers and is disabled, so the mouse still reaches the
            // container.
            tempLayer = new TransparentBox();
            tempLayer.Width = container.Width;
            tempLayer.Height = container.Height;
            tempLayer.Enabled = false;
            tempLayer.Left = 0;
            tempLayer.Top = 0;
            container.Controls.Add(tempLayer);

            // The tool is set before the mouse handlers are attached, so no handler ever runs with
            // a null tool.
            CurTool = new Tools.Pan();

            // The current size is stored so SizeChanged can measure how much the container
            // changed.
            MapSize = container.Size;

            container.MouseDown += new System.Windows.Forms.MouseEventHandler(container_MouseDown);
            container.MouseUp += new System.Windows.Forms.MouseEventHandler(container_MouseUp);
            container.MouseMove += new System.Windows.Forms.MouseEventHandler(container_MouseMove);
            container.SizeChanged += new EventHandler(container_SizeChanged);
            container.Click += new EventHandler(container_DoubleClick);
        }

        /// <summary>
        /// 容器大小改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void container_SizeChanged(object sender, EventArgs e)
        {
            // Panning by half the change keeps the same map point in the centre. For example, a
            // width going from 800 to 600 gives dif_X = 400 - 300 = 100.
            int dif_X = MapSize.Width / 2 - container.Width / 2;
            int dif_Y = MapSize.Height / 2 - container.Height / 2;

            Pan(dif_X, dif_Y);

            MapSize = container.Size;
        }

        /// <summary>
        /// Map size
        /// </summary>
        private Size MapSize;

        /// <summary>
        /// 双击容器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void container_DoubleClick(object sender, EventArgs e)
        {
            this.curTool.DoubleClick(sender, e);
        }


        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void container_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            curTool.MouseMove(sender, e);
        }


        /// <summary>
        /// 点击放开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void container_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            curTool.MouseUp(sender, e);
        }

        /// <summary>
        /// 缩放图层
        /// </summary>
        /// <param name="zl">缩放值</param>
        public void ZoomTo(int zl)
        {
            // Levels outside 4..17 are ignored: nothing changes and no MapLoad event is raised.
            if (zl > MAX_ZOOM ||
                zl < MIN_ZOOM)
                return;

            zoom = zl;
            foreach (ILayer l in layers)
            {
                l.ZoomTo(zl);
            }
            MapLoadEventArgs ex = new MapLoadEventArgs();
            if (this.MapLoad != null)
                this.MapLoad(this, ex);
        }

        /// <summary>
        /// 鼠标单击
        /// </summary>
        /// <param name="sender">事件</param>
        /// <param name="e">鼠标</param>
        void container_MouseDown(object sender, MouseEventArgs e)
        {
            // Mono hands on a press over a disabled child (the tile boxes) in the child's own
            // coordinates; the cursor gives the point in the container's.
            Point p = container.PointToClient(Control.MousePosition);
            curTool.MouseDown(sender, new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
        }

        /// <summary>
        /// 添加图层
        /// </summary>
        /// <param name="layer">图层</param>
        public void AddLayer(ILayer layer)
        {
            layer.SetParent(this);
            this.layers.Add(layer);
        }

        /// <summary>
        /// 设置中心点经纬度
        /// </summary>
        /// <param name="lon">经度</param>
        /// <param name="lat">纬度</param>
        /// <param name="zoom">级别</param>
        public void SetCenter(double lon, double lat, int zoom)
        {
            // The level range is checked before any layer is moved, so an invalid call leaves
            // every layer unchanged.
            if (zoom > MAX_ZOOM ||
                zoom < MIN_ZOOM)
                return;

            this.zoom = zoom;

            foreach (ILayer l in layers)
            {
                l.SetCenter(lon, lat, zoom);
            }
            MapLoadEventArgs ex = new MapLoadEventArgs();
            if (this.MapLoad != null)
                this.MapLoad(this, ex);
        }


        /// <summary>
        /// pan到某点
        /// </summary>
        /// <param name="dx">X轴偏移</param>
        /// <param name="dy">y轴偏移</param>
        public void Pan(int dx, int dy)
        {
            foreach (ILayer l in layers)
            {
                l.Pan(dx, dy);
            }
            MapLoadEventArgs ex = new MapLoadEventArgs();
            if (this.MapLoad != null)
                this.MapLoad(this, ex);
        }

        /// <summary>
        /// 获取经纬度
        /// </summary>
        /// <param name="point">平面坐标</param>
        /// <returns>经纬度</returns>
        public Sky.BaseTypes.LonLat ScreenPointToLonLat(System.Drawing.Point point)
        {
            // This needs at least one layer. Layer 0 alone decides the conversion.
            return layers[0].ScreenPointToLonLat(point);
        }




        /// <summary>
        /// 将经纬度投影坐标
        /// </summary>
        /// <param name="lonlat">经纬度</param>
        /// <returns>平面坐标</returns>
        public Sky.BaseTypes.Pixel LonlatToProjectPixelPoint(Sky.BaseTypes.LonLat lonlat)
        {
            return layers[0].LonlatToProjectPixelPoint(lonlat);
        }
    }

    /// <summary>
    /// MapLoadEventArgs
    /// </summary>
    public class MapLoadEventArgs : EventArgs
    {
    }
}

/*
 * A tile layer that keeps the map centre both as longitude/latitude and as a pixel position in the
 * whole-world projected pixel space of the current zoom. It also holds a grid of tile objects,
 * keyed "row_col", that covers the visible panel. SetCenter, ZoomTo and Pan update the centre;
 * calculateGrid then drops tiles outside the needed range, adds missing ones and calls loadTiles,
 * which draws new tiles and moves loaded ones into place. SetParent must run first, since it
 * supplies the size and panel used here. Pan and ZoomTo also need an earlier SetCenter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sky.BaseTypes;
using Sky.Tiles;


using Newtonsoft.Json.Linq;
using Sky.Help;
using System.Data.SQLite;
using ImageQuantization;

namespace Sky.Layers
{
    public class GoogleMap : ILayer
    {

        /// <summary>
        /// Each value is the tile edge in pixels and is used directly as tileWidth and tileHeight.
        /// </summary>
        public enum TileType
        {
            Normal = 256,
            Min = 64,
        }


        internal TileType tileType;

        internal int tileWidth;

        internal int tileHeight;

       

        private Panel tileContainer;

        protected int width;

        protected int height;

        protected LonLat lgCenter;

        protected Panel parent;

        protected int zoom;

        protected PixelBounds projectPixelExtent;

        protected Pixel projectPixelCenter;

        protected bool zoomChanged;

        protected Dictionary<string, GoogleTile> grid = new Dictionary<string, Sky.Tiles.GoogleTile>();

        /// <summary>
        /// BaseTile divided by the tile edge gives how many tiles span one 256-pixel tile along
        /// each axis: 1 for Normal and 4 for Min.
        /// </summary>
        private int BaseTile = 256; //影像块的基础路级   256 为 影像级别  


        /// <summary>
        /// Zoom levels outside 0..MAX_ZOOM are ignored by both SetCenter overloads, which leave the
        /// layer state unchanged.
        /// </summary>
        public const int MAX_ZOOM = 17;


        public GoogleMap(TileType tileType)
        {
            this.tileType = tileType;
            this.tileHeight = this.tileWidth = (int)tileType;
        }

        public Panel TileContainer
        {
            get
            {
                return tileContainer;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        public int Zoom
        {
            get
            {
                return zoom;
            }
        }

        public Pixel ProjectPixelCenter
        {
            get
            {
                return projectPixelCenter;
            }
        }

        public PixelBounds ProjectPixelExtent
        {
            get
            {
                return projectPixelExtent;
            }
            set
            {
                projectPixelExtent = value;
            }
        }

        public Dictionary<string, GoogleTile> Grid
        {
            get { return grid; }
        }

        /// <summary>
        /// Takes the size of the map's LayerContainer at this moment and adds a disabled panel of
        /// that size for tiles. Later size changes of the parent are not picked up by this method.
        /// </summary>
        public void SetParent(Map map)
        {
            parent = map.LayerContainer;

            width = parent.Width;
            height = parent.Height;

            tileContainer = new Panel();
            tileContainer.Enabled = false;
            tileContainer.Width = width;
            tileContainer.Height = height;

            parent.Controls.Add(tileContainer);
        }

        public int GetZoom()
        {
            return zoom;
        }

        public void ZoomTo(int zl)
        {
            SetCenter(lgCenter.Lon, lgCenter.Lat, zl);
        }

        protected virtual void calculateGrid()
        {
            // After a zoom change every existing tile belongs to the old level, so all of them are
            // disposed and the grid is emptied before it is rebuilt.
            if (zoomChanged)
            {
                foreach (string cell in grid.Keys)
                {
                    grid[cell].Dispose();
                }
                grid.Clear();
            }

            int[] r = coord_to_tile(projectPixelCenter);

            int tileX = r[0];
            int tileY = r[1];

            // Tiles needed on each side of the centre are half the view in tiles plus one. For
            // example, an 800-wide view with 256-pixel tiles gives floor(400/256) + 1 = 2, so
            // indices tileX-2 through tileX+2 are covered.
            int tilesRequiredX = (int)Math.Floor((double)width / 2 / tileWidth) + 1;
            int tilesRequiredY = (int)Math.Floor((double)height / 2 / tileHeight) + 1;
            int size = BaseTile / (int)tileType;

            // Set display boundaries
            int maxRowNumber = (int)Math.Pow(2, Zoom) * size - 1;
            int maxColNumber = (int)Math.Pow(2, Zoom) * size - 1;
            // The row range is built from the X tile index and the column range from Y. Both are
            // clamped to 0 and the maximum, so near the world's edge fewer tiles are kept instead
            // of out-of-range ones.
            int minRowNumber = (tileX - tilesRequiredX < 0) ? 0 : tileX - tilesRequiredX;
            int minColNumber = (tileY - tilesRequiredY < 0) ? 0 : tileY - tilesRequiredY;
            int maxRow = (tileX + tilesRequiredX > maxColNumber) ? maxColNumber : tileX + tilesRequiredX;
            int maxCol = (tileY + tilesRequiredY > maxRowNumber) ? maxRowNumber : tileY + tilesRequiredY;

            // The values are copied to an array first because removing entries from grid while
            // enumerating it would throw.
            GoogleTile[] cells = new GoogleTile[grid.Values.Count];
            grid.Values.CopyTo(cells, 0);

            for (int i = 0; i < cells.Length; i++)
            {
                // Tiles outside the new window are disposed, and their keys are rebuilt as Row_Col
                // to match the keys used when tiles are added below.
                if (cells[i].Row > maxRow || cells[i].Row < minRowNumber ||
                   cells[i].Col > maxCol || cells[i].Col < minColNumber)
                {
                    cells[i].Dispose();
                    string cellKey = cells[i].Row + "_" + cells[i].Col;
                    grid.Remove(cellKey);
                }
            }


            for (int row = minRowNumber; row <= maxRow; row++)
            {
                for (int col = minColNumber; col <= maxCol; col++)
                {
                    // Only missing keys get a new tile, so tiles that stay in view while panning
                    // are reused without being loaded again.
                    string key = row + "_" + col;
                    if (!grid.ContainsKey(key))
                    {
                        GoogleTile cell = new GoogleTile(row, col, this);
                        cell.Layer = this;
                        grid.Add(key, cell);
                    }
                }
            }

            zoomChanged = false;

            loadTiles();

        }

        protected virtual void loadTiles()
        {
            GoogleTile cell;
            int x;
            int y;
            Point p;
            foreach (string key in grid.Keys)
            {
                cell = grid[key];

                // A tile with no image yet is asked to Draw. A tile that is already showing is
                // only moved: x = width/2 - centreX + the tile's left edge in projected pixels.
                // For example, width 800, centre X 1000 and tile left 768 give x = 168.
                if (cell.ImageBox.Image == null)
                {
                    cell.Draw();

                }
                else
                {
                    x = width / 2 - projectPixelCenter.X + cell.ProjectPixelBounds.Left;
                    y = height / 2 - projectPixelCenter.Y + cell.ProjectPixelBounds.Top;

                    p = new Point(x, y);
                    cell.MoveTo(p);
                }

            }

        }

        public Sky.BaseTypes.LonLat GetCenter()
        {
            return lgCenter;
        }

        /// <summary>
        /// 移动地图
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Pan(int dx, int dy)
        {
            // Shifts the projected centre by the pixel delta at the current zoom and recomputes
            // lon/lat from it. The zoom is kept, so calculateGrid only trims and adds tiles.
            projectPixelCenter.X = projectPixelCenter.X + dx;
            projectPixelCenter.Y = projectPixelCenter.Y + dy;



            lgCenter = Help.Utils.ProjectPixelPointToLonLat(projectPixelCenter, Zoom);

            zoomChanged = false;
            calculateGrid();


        }


        public void SetCenter(int x, int y, int zoom)
        {

            // The zoom is validated before anything is changed, so an invalid call leaves the
            // centre and the grid as they were.
            if (zoom > MAX_ZOOM || zoom < 0) //判断级别的合法性
            {
                return;
            }
            projectPixelCenter = new BaseTypes.Pixel(x, y);
            // The pixel belongs to the new zoom, so it is converted at that zoom.
            lgCenter = Help.Utils.ProjectPixelPointToLonLat(projectPixelCenter, zoom);

            // The flag is set only when the level really differs, so recentring at the same zoom
            // keeps the loaded tiles.
            if (this.zoom != zoom)
            {
                zoomChanged = true;
            }

            this.zoom = zoom;

            calculateGrid();


        }

        /// <summary>
        /// 设置地图中心经纬度与级别
        /// </summary>
        /// <param name="lon"></param>
        /// <param name="lat"></param>
        /// <param name="zoom"></param>
        public void SetCenter(double lon, double lat, int zoom)
        {
            if (zoom > MAX_ZOOM || zoom < 0) //判断缩放级别的合法性(影像级别限制为0-17)
            {
                return;
            }

            lgCenter = new LonLat(lon, lat);

            if (this.zoom != zoom)
            {
                zoomChanged = true;
            }


            this.zoom = zoom;

            // The zoom field must be updated before this call, because LonlatToProjectPixelPoint
            // reads it.
            projectPixelCenter = LonlatToProjectPixelPoint(lgCenter);
            calculateGrid();

        }

        private double Radians(double degrees)
        {
            return (Math.PI / 180) * degrees;
        }

        /// <summary>
        /// 此地图的像素坐标系中的点的位置（屏幕上的点）
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public LonLat ScreenPointToLonLat(Point point)
        {

            Pixel p = ScreenPointToProjectPixelPoint(point);


            return Help.Utils.ProjectPixelPointToLonLat(p, Zoom);
        }


        /// <summary>
        /// 屏幕上的点  转换为  此地图的像素坐标系的位置（即当前地图中心点位置的转换）
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Pixel ScreenPointToProjectPixelPoint(Point point)
        {
            // Offset from the panel centre plus the projected centre. For example, in an 800x600
            // view centred on (1000, 500), screen (0, 0) maps to (600, 200).
            int x = (point.X - width / 2) + projectPixelCenter.X;

            int y = (point.Y - height / 2) + projectPixelCenter.Y;

            Pixel p = new Pixel(x, y);

            return p;
        }


        /// <summary>
        /// 经纬度  转换为 此地图的像素坐标
        /// </summary>
        /// <param name="lonlat">经纬度坐标</param>
        /// <returns></returns>
        public Pixel LonlatToProjectPixelPoint(LonLat lonlat)
        {
            double n = Math.Pow(2, zoom);

            // Longitude maps linearly as 256 * n * (lon + 180) / 360. For example, at zoom 1 (n =
            // 2), lon 0 gives 256, the middle of a 512-pixel world. Y is scaled by 256 from
            // Help.Utils.getMercatordlat in the same way.
            double X = 256 * (1.0 * (180 + lonlat.Lon) / 360 * n);
            double Y = 256 * Help.Utils.getMercatordlat(lonlat.Lat, zoom);

            return new Pixel((int)X, (int)Y);

        }


        /// <summary>
        /// 转换 坐标
        /// </summary>
        /// <param name="pixel"></param>
        /// <returns></returns>
        public virtual int[] coord_to_tile(Pixel pixel)
        {
            int[] p = new int[2];
            // Uses floor division, so with 256-pixel tiles pixel 255 is in tile 0, pixel 256 is in
            // tile 1, and pixel -1 is in tile -1.
            p[0] = (int)(Math.Floor((double)pixel.X / tileWidth));
            p[1] = (int)(Math.Floor((double)pixel.Y / tileHeight));
            return p;
        }


        /// <summary>
        /// Gets the tile indices from Help.Utils for the given zoom level; unlike the pixel
        /// overload, it does not use this layer's tile size or current zoom.
        /// </summary>
        public int[] coord_to_tile(LonLat lonlat, int zl)
        {
            int[] p = new int[2];
            p[0] = Help.Utils.getMercatorLongitude(lonlat.Lon, zl);
            p[1] = Help.Utils.getMercatorLatitude(lonlat.Lat, zl);
            return p;
        }

    }


}

/*
 * A mouse tool that records the press point on MouseDown and then acts on release or double-click,
 * depending on the map's current MapTool. In Pan mode the drag distance moves the map, and in
 * Select mode a red rectangle is drawn over the container. In ZoomIn or ZoomOut mode, a
 * double-click recentres one level in or out on the last pressed point.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Sky.BaseTypes;
using Sky.Help;

namespace Sky.Tools
{
    public class Pan : AbstractTool
    {
        private Point sPoint;


        public override void MouseMove(object sender, MouseEventArgs e)
        {

        }

        public override void MouseUp(object sender, MouseEventArgs e)
        {
            if (map.MapTool == MapLib.Sky.Tools.MapAction.Select)
            {
             

                // The rectangle is drawn straight onto the container through CreateGraphics, so it
                // is not stored and is lost on the next repaint.
                Pen pen = new Pen(Color.Red, 2);
                Graphics g = map.Container.CreateGraphics();

                float dx = Math.Abs(sPoint.X - e.X);
                float dy = Math.Abs(sPoint.Y - e.Y);


                // From the upper-left corner, so a drag in any direction gives the dragged area.
                g.DrawRectangle(pen, Math.Min(sPoint.X, e.X), Math.Min(sPoint.Y, e.Y), dx, dy);
                g.Flush();
                g.Dispose();
                pen.Dispose();
                return;
            }


            if (map.MapTool == MapLib.Sky.Tools.MapAction.Pan)
            {
                int x = e.X - sPoint.X;
                int y = e.Y - sPoint.Y;
                // The delta is negated, so dragging 50 pixels to the right calls map.Pan(-50, 0),
                // and the content follows the mouse.
                map.Pan(-x, -y);
            }



        }

        public Pan()
        {
        }

        public override void MouseDown(object sender, MouseEventArgs e)
        {

            sPoint = new Point(e.X, e.Y);
        }


        public override void DoubleClick(object sender, EventArgs e)
        {
            if (map.MapTool == MapLib.Sky.Tools.MapAction.Pan
                || map.MapTool == MapLib.Sky.Tools.MapAction.Select)
            {
                return;
            }
            //放大
            if (map.MapTool == MapLib.Sky.Tools.MapAction.ZoomIn)
            {
                // Uses the point stored by the preceding MouseDown, not a location taken from the
                // double-click event itself.
                LonLat n = map.ScreenPointToLonLat(sPoint);

                map.SetCenter(n.Lon, n.Lat, map.Zoom + 1);
            }

            //缩小 
            if (map.MapTool == MapLib.Sky.Tools.MapAction.ZoomOut)
            {
                LonLat n = map.ScreenPointToLonLat(sPoint);
                map.SetCenter(n.Lon, n.Lat, map.Zoom - 1);

                return;
            }
        }
    }
}

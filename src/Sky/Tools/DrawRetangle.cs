/*
 * Draws a dragged rectangle: MouseDown stores the start point, and MouseUp draws a red two-pixel
 * outline on the map's temporary layer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Sky.Tools
{
   public class DrawRetangle:AbstractTool
    {
       Point sPoint;
        public override void MouseMove(object sender, MouseEventArgs e)
        {
        }
        public override void MouseUp(object sender, MouseEventArgs e)
        {
            Pen pen = new Pen(Color.Red, 2f);
            Graphics g = map.TempLayer.CreateGraphics();
            // Min and Abs handle a drag in any direction; down at (50, 40) and up at (10, 60)
            // draws at (10, 40), 40 wide and 20 high.
            float w = Math.Abs(sPoint.X - e.X);
            float h = Math.Abs(sPoint.Y - e.Y);
            g.DrawRectangle(pen, Math.Min(sPoint.X, e.X), Math.Min(sPoint.Y, e.Y), w, h);
            g.Flush();
            g.Dispose();
            pen.Dispose();
        }
        public override void MouseDown(object sender, MouseEventArgs e)
        {
            sPoint = new Point(e.X, e.Y);
        }

      
    }
}

/*
 * A base Tool with empty virtual mouse and double-click handlers, so subclasses override only what
 * they need; SetMap stores the map that subclasses such as DrawRetangle draw on, so it must be
 * called first.
 */
using System;
using System.Windows.Forms;


namespace Sky.Tools
{
   public class AbstractTool:Tool
    {
        protected Map map;
        #region Tool 成员

        public virtual void MouseMove(object sender, MouseEventArgs e)
        {
        }

        public virtual void MouseUp(object sender, MouseEventArgs e)
        {
        }
        public void SetMap(Map map)
        {
            this.map = map;
        }
        #endregion

        #region Tool 成员


        public virtual void MouseDown(object sender, MouseEventArgs e)
        {
            
        }

        public virtual void DoubleClick(object sender, EventArgs e)
        {
        }

        #endregion
    }
}

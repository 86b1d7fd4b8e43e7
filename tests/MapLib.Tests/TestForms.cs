using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace MapLib.Tests
{
    /// <summary>
    /// A panel whose mouse events a test can raise, as a user's clicks would.
    /// </summary>
    public class MousePanel : Panel
    {
        public void Down(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Up(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void ClickAt(int x, int y)
        {
            Down(x, y);
            Up(x, y);
            OnClick(EventArgs.Empty);
        }
    }

    public static class TestForms
    {
        /// <summary>
        /// Shows a form holding the control, so that handles exist for Invoke and drawing.
        /// </summary>
        public static Form Show(Control control)
        {
            Form form = new Form();
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(0, 0);
            form.ClientSize = new Size(control.Width + 20, control.Height + 20);
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Pumps the UI thread until done() holds or the time-out passes; gives done()'s last answer.
        /// </summary>
        public static bool Pump(Func<bool> done, int milliseconds = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}

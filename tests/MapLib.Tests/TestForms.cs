using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MapLib.Tests
{
    /// <summary>
    /// Raises a control's mouse events as a user's mouse would.
    /// </summary>
    public static class Mouse
    {
        private static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Puts the cursor on the point, then raises the press there; with 'child', in the
        /// child's own coordinates, as Mono hands on a press over a disabled child.
        /// </summary>
        public static void Down(Control control, int x, int y, MouseButtons button = MouseButtons.Left, Control child = null)
        {
            Point screen = control.PointToScreen(new Point(x, y));
            Cursor.Position = screen;
            Point given = child == null ? new Point(x, y) : child.PointToClient(screen);
            Raise(control, "OnMouseDown", new MouseEventArgs(button, 1, given.X, given.Y, 0));
        }

        public static void Move(Control control, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Raise(control, "OnMouseMove", new MouseEventArgs(button, 0, x, y, 0));
        }

        public static void Up(Control control, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Raise(control, "OnMouseUp", new MouseEventArgs(button, 1, x, y, 0));
        }

        public static void Click(Control control, int x, int y)
        {
            Down(control, x, y);
            Up(control, x, y);
            Raise(control, "OnClick", EventArgs.Empty);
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

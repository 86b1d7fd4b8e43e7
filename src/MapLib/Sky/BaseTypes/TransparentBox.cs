/*
 * A PictureBox that paints itself and accepts a transparent back color, so whatever is behind it
 * shows through; the constructor sets these styles once.
 */
using System.Drawing;
using System.Windows.Forms;
namespace MapLib.Sky.BaseTypes
{
	public class TransparentBox : PictureBox
	{
		private System.ComponentModel.IContainer components = null;
		public TransparentBox()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.SuspendLayout();
			base.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			base.SetStyle(ControlStyles.UserPaint, true);
			this.Name = "TransparentBox";
			this.Size = new System.Drawing.Size(427, 288);
			this.ResumeLayout(false);
			this.BackColor = Color.Transparent;
		}
	}
}

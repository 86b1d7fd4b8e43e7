/*
 * A mutable rectangle with double edges and an inclusive point test; the constructor takes its
 * edges in left, bottom, right, top order, with top above bottom.
 */
namespace Sky.BaseTypes
{
	public class Bounds
	{
		private double left;
		private double bottom;
		private double right;
		private double top;

		public double Left
		{
			get
			{
				return this.left;
			}
			set
			{
				this.left = value;
			}
		}
		public double Bottom
		{
			get
			{
				return this.bottom;
			}
			set
			{
				this.bottom = value;
			}
		}
		public double Right
		{
			get
			{
				return this.right;
			}
			set
			{
				this.right = value;
			}
		}
		public double Top
		{
			get
			{
				return this.top;
			}
			set
			{
				this.top = value;
			}
		}

		public Bounds(double left, double bottom, double right, double top)
		{
			this.left = left;
			this.right = right;
			this.bottom = bottom;
			this.top = top;
		}
		public bool Contains(double x, double y)
		{
			// Points on an edge count as inside; if left exceeds right or bottom exceeds top, no
			// point passes.
			return x >= this.left && x <= this.right && y >= this.bottom && y <= this.top;
		}
	}
}

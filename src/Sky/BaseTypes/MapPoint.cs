/*
 * A mutable pair of double X and Y values; the parameterless constructor leaves both at zero.
 */
namespace Sky.BaseTypes
{
	public class MapPoint
	{
		private double x;
		private double y;
		public double X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}
		public double Y
		{
			get
			{
				return this.y;
			}
			set
			{
				this.y = value;
			}
		}
		public MapPoint(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
		public MapPoint()
		{
		}
	}
}

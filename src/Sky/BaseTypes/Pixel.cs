namespace Sky.BaseTypes
{
	/// <summary>
	/// Mutable pixel position in the project pixel plane; callers move it by setting X and Y.
	/// </summary>
	public class Pixel
	{
		private int x;
		private int y;
		public int X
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
		public int Y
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
		public Pixel(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}

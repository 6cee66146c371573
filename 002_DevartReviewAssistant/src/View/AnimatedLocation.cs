/*
 * Holds the start and end left and top coordinates of a moving element; the setters are private,
 * so the values are fixed once the constructor runs.
 */
using System.Windows;

namespace Devart.ReviewAssistant.View
{
	public class AnimatedLocation
	{
		#region FIELDS AND CTORS

		private double fromLeft;
		private double toLeft;
		private double fromTop;
		private double toTop;
		public AnimatedLocation(double fromLeft, double toLeft, double fromTop, double toTop)
		{
			this.FromLeft = fromLeft;
			this.ToLeft = toLeft;
			this.FromTop = fromTop;
			this.ToTop = toTop;

		}
		#endregion
		#region Properties
		public double FromLeft
		{
			get { return fromLeft; }
			private set { fromLeft = value; }
		}

		public double ToLeft
		{
			get { return toLeft; }
			private set { toLeft = value; }
		}

		public double FromTop
		{
			get { return fromTop; }
			private set { fromTop = value; }
		}

		public double ToTop
		{
			get { return toTop; }
			private set { toTop = value; }
		}
		#endregion

	}
}

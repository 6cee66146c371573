using System;
using System.Diagnostics.CodeAnalysis;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// This class encapsulates the ReviewAssistant DateTime helper methods.
	/// </summary>
    public static class DateTimeHelper
    {
		#region Properties

		#region Now
		/// <summary>
		/// Gets the current date and time.
		/// </summary>
		/// <value>The current date and time.</value>
		[SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP0100:AdvancedNamingRules", Justification = "This item has good, reasonable name.")]
		public static DateTime Now
		{
			get { return DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified); }
		}
		#endregion Now

		#endregion Properties

		#region Extension methods
		#region ToUnspecifiedTime
		/// <summary>
		/// Converts time to unspecified date time kind.
		/// </summary>
		/// <param name="time">Time to convert.</param>
		/// <returns>Converted time.</returns>
		public static DateTime ToUnspecifiedTime(this DateTime time)
		{
			if (time.Kind == DateTimeKind.Local)
				time = time.ToUniversalTime();
			return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
		}
		#endregion ToUnspecifiedTime
		#endregion Extension methods

		#region Methods
		/// <summary>
		/// Sets the <see cref="DateTimeKind"/> property to <see cref="DateTimeKind.Unspecified"/>.
		/// </summary>
		/// <param name="dateTime">Original date time value.</param>
		/// <returns>New date time with unspecified kind.</returns>
		public static DateTime Normalize(DateTime dateTime)
		{
			return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
		}

		/// <summary>
		/// Normalizes the specified date time.
		/// </summary>
		/// <param name="dateTime">The date time.</param>
		/// <param name="roundToSeconds">if set to <c>true</c> rounds new date time to seconds.</param>
		/// <returns>New date time with unspecified kind and rounded to seconds if specified.</returns>
		public static DateTime Normalize(DateTime dateTime, bool roundToSeconds)
		{
			const long ticksToSeconds = TimeSpan.TicksPerSecond;
			dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
			if (roundToSeconds)
				dateTime = new DateTime(((dateTime.Ticks + (ticksToSeconds / 2)) / ticksToSeconds) * ticksToSeconds);
			return dateTime;
		}

		/// <summary>
		/// Adds a specified time interval to a specified time without generating exception.
		/// </summary>
		/// <param name="dateTime">Original time.</param>
		/// <param name="timeSpan">New time interval.</param>
		/// <returns>New time.</returns>
		public static DateTime SafeAdd(DateTime dateTime, TimeSpan timeSpan)
		{
			if ((timeSpan.Ticks > 0) && (dateTime.Ticks > DateTime.MaxValue.Ticks - timeSpan.Ticks))
				return DateTime.SpecifyKind(DateTime.MaxValue, dateTime.Kind);
			if ((timeSpan.Ticks < 0) && (dateTime.Ticks + timeSpan.Ticks < DateTime.MinValue.Ticks))
				return DateTime.SpecifyKind(DateTime.MinValue, dateTime.Kind);
			return dateTime + timeSpan;
		}
		#endregion Methods
	}
}

/*
 * Converts times to display text. GetTimeText treats the value as UTC and shows it as local short
 * date and time. GetPassedTimeText walks the Values table from largest unit down, takes the first
 * unit whose threshold the elapsed seconds reach, and rounds to a whole count.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Devart.ReviewAssistant.Common
{
    /// <summary>
    /// Provides a set of methods for formatting date and time.
    /// </summary>
    public static class DateTimeFormatter
    {
        /// <summary>
        /// Unit lengths in seconds, largest first; the loop returns at the first match, so this
        /// order is required. A year is 365.25 days and a month is one twelfth of that.
        /// </summary>
        private static readonly Tuple<string, double>[] Values = new []
                                                                     {
                                                                         Tuple.Create("year", 31557600d),
                                                                         Tuple.Create("month", 2629800d),
                                                                         Tuple.Create("day", 86400d),
                                                                         Tuple.Create("hour", 3600d),
                                                                         Tuple.Create("minute", 60d),
                                                                         Tuple.Create("second", 1d)
                                                                     };

        #region Methods

		#region GetTimeText
		/// <summary>
		/// Gets time as a human-readable text.
		/// </summary>
		/// <param name="date">Date to get human-readable text for.</param>
		/// <returns>Human-readable time.</returns>
        public static string GetTimeText(DateTime date)
        {
            // Any Kind is overwritten to UTC, so ToLocalTime always shifts by the local offset.
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            return String.Format(CultureInfo.CurrentCulture, "{0} {1}", date.ToShortDateString(), date.ToShortTimeString());
        }
		#endregion GetTimeText

		#region GetPassedTimeText
		/// <summary>
		/// Gets the passed time as a human-readable text.
		/// </summary>
		/// <param name="timeSpan">The passed time span.</param>
		/// <returns>The passed time as a human-readable text.</returns>
        public static string GetPassedTimeText(TimeSpan timeSpan)
        {
            var seconds = timeSpan.TotalSeconds;
            // Spans under 60 seconds, including negative ones, fall through to "now".
            if (seconds >= 60)
            {
                for (int i = 0; i < Values.Length; i++)
                {
                    var limit = Values[i].Item2;
                    var limit2 = limit;
                    // The threshold drops by half the next smaller unit, so a value that would
                    // round to a full unit moves up early. For 3580 s the hour threshold is 3600 -
                    // 30 = 3570, which is reached, giving "1 hour ago". For 3500 s it is not
                    // reached, and the minute step gives 58.
                    if (i + 1 < Values.Length)
                        limit2 -= (Values[i + 1].Item2 * 0.5);

                    if (seconds >= limit2)
                    {
                        var v = (int)Math.Round(seconds / limit, MidpointRounding.AwayFromZero);
                        var measure = Values[i].Item1;

                        var builder = new StringBuilder(16);
                        builder.Append(v);
                        builder.Append(' ');
                        builder.Append(measure);
                        // Only counts above 1 get the plural "s".
                        if (v > 1) builder.Append('s');
                        builder.Append(" ago");
                        return builder.ToString();
                    }
                }
            }
            return "now";
        }
		#endregion GetPassedTimeText
		#endregion Methods
    }
}

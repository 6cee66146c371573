using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Shows a report grid value as a duration (written from GridDataViewer, its only caller, which sets it on columns
    /// with the Duration option): a TimeSpan as it is, a date as the time since it when <c>sinceDate</c> is set.
    /// </summary>
    public sealed class DurationToStringConverter : IValueConverter
    {
        private readonly bool sinceDate;

        public DurationToStringConverter(bool sinceDate)
        {
            this.sinceDate = sinceDate;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
                return FormatDuration((TimeSpan)value, culture);
            if (sinceDate && value is DateTime)
                return FormatDuration(DateTime.Now - (DateTime)value, culture);
            return value == null ? string.Empty : System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string FormatDuration(TimeSpan duration, CultureInfo culture)
        {
            if (duration.Days > 0)
                return string.Format(culture, "{0}d {1}h", duration.Days, duration.Hours);
            if (duration.Hours > 0)
                return string.Format(culture, "{0}h {1}m", duration.Hours, duration.Minutes);
            return string.Format(culture, "{0}m", Math.Max(duration.Minutes, 0));
        }
    }
}

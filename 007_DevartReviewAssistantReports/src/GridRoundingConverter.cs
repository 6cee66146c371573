using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Shows a number of a report grid column rounded to the given decimal places (written from GridDataViewer,
    /// its only caller).
    /// </summary>
    public sealed class GridRoundingConverter : IValueConverter
    {
        private readonly int precision;

        public GridRoundingConverter(int precision)
        {
            this.precision = precision;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
                return Math.Round((double)value, precision).ToString(culture);
            return value == null ? string.Empty : System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

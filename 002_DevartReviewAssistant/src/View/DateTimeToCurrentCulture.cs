/*
 * Formats a bound DateTime as display text, using a format string fetched from StringResolver and
 * the thread's current culture. Conversion runs in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Convert WPF DataTime to correct culture string.
    /// </summary>
    public class DateTimeToCurrentCulture : IValueConverter
    {
        /// <summary>
        /// Init DateTimeToCurrentCulture
        /// </summary>
        public DateTimeToCurrentCulture()
        {
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The culture argument supplied by the binding is ignored in favour of
            // CultureInfo.CurrentCulture. A boxed nullable DateTime that holds a value also passes
            // this test.
            if (value is DateTime)
                return ((DateTime)value).ToString(StringResolver.GetString(1489266400), CultureInfo.CurrentCulture);
            // Null, or any value that is not a DateTime, produces null rather than an exception.
            return null;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws on every call, so this converter suits only bindings that never write back to
            // their source.
            throw new NotSupportedException();
        }
    }
}

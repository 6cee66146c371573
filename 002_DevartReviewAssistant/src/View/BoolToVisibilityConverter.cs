using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// IValueConverter implementation that converts a boolean to a Visibility value.
    /// </summary>
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        ///	<summary>	
        /// Converts a boolean value into a visibility value.	
        /// </summary>	
        /// <param name="value">The boolean to convert to a Visibility.</param>	
        /// <param name="targetType">The type of the property the value will be bound to; unused.</param>	
        /// <param name="parameter">Parameter; unused.</param>	
        /// <param name="culture">The culture.  This is unused.</param>	
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool booleanValue = true;

            if (value == null || !bool.TryParse(value.ToString(), out booleanValue))
                return null;

            return booleanValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

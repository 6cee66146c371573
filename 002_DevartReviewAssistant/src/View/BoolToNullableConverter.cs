/*
 * Passes a bool between a bool source and a bool? target, and throws for any target type other
 * than those or object.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public sealed class BoolToNullableConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool?) && targetType != typeof(object))
                throw new InvalidOperationException("The target must be a nullable bool");

            // The value has to be a boxed bool, since the unboxing cast throws otherwise.
            return (bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool) && targetType != typeof(object))
                throw new InvalidOperationException("The target must be a bool");

            // Null and false both come back as false, so a cleared three-state value writes false
            // to the source; a value of another type makes the cast throw.
            return value != null && (bool?) value == true;
        }

        #endregion
    }
}

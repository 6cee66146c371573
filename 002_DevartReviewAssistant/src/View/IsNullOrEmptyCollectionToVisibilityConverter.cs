/*
 * Yields Visible only for an ICollection with at least one element. Null, empty and
 * non-ICollection values, including plain IEnumerable sequences, become Collapsed. The conversion
 * is one-way.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public sealed class IsNullOrEmptyCollectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = Visibility.Collapsed;
            var collection = value as ICollection;
            if (collection != null && collection.Count > 0)
                result = Visibility.Visible;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

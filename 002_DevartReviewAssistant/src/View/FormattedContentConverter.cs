/*
 * Combines a text value and a format string from a multi-binding into one display string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public sealed class FormattedContentConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values.Length < 2)
                return null;

            string text = values[0] == null ? null : values[0].ToString();
            string format = values[1] == null ? null : values[1].ToString();

            // Without a format the text is shown as is; e.g. text "a.cs" with format "File: {0}"
            // gives "File: a.cs".
            if(string.IsNullOrEmpty(format))
                return text;

            // Only one argument is passed, so a format that uses index 1 or higher throws
            // FormatException.
            return string.Format(format, text);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}

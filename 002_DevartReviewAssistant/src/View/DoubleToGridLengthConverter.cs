/*
 * Converts a double into a pixel GridLength for binding a row or column size, with negative
 * numbers becoming Auto. ConvertBack turns Auto into -1, and values of any other type pass through
 * unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
  public sealed class DoubleToGridLengthConverter : IValueConverter
  {
    #region Value Converter Interface Implementation
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is double)
        return ((double)value >= 0) ? new GridLength((double)value) : GridLength.Auto;
      else
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is GridLength)
        return ((GridLength)value).IsAuto ? -1 : ((GridLength)value).Value;
      else
        return value;
    }
    #endregion
  }
}

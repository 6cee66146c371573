/*
 * One-way converter that turns any value into plain text by passing its ToString result to
 * TextHelper.GetPlainText, maps null to an empty string, and throws NotSupportedException when
 * converting back.
 */
using System;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
  public sealed class PlainTextConverter : IValueConverter 
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        return string.Empty;
      }

      return Devart.ReviewAssistant.Common.TextHelper.GetPlainText(value.ToString(), true);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}

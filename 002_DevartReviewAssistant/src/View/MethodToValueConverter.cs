/*
 * Binding converter that calls the public parameterless method named by the converter parameter on
 * the bound value and returns that method's result. The value passes through unchanged when the
 * value or parameter is null or no such method exists. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
  public sealed class MethodToValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var method = parameter as string;
      if (value == null || method == null)
      {
        return value;
      }

      var mi = value.GetType().GetMethod(method, new Type[0]);
      if (mi == null)
      {
        return value;
      }

      return mi.Invoke(value, new object[0]);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}

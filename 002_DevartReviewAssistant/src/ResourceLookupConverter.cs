/*
 * Multi-binding converter that finds a resource from an element and a key, where values[0] is a
 * FrameworkElement and values[1] is the key. The key is first mapped by the optional value
 * converter or, failing that, by the format string. The result is then looked up with
 * TryFindResource. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Devart.ReviewAssistant
{
  sealed class ResourceLookupConverter : IMultiValueConverter
  {
    private IValueConverter m_valueConverter;
    private object m_converterParameter;
    private string m_formatString;

    public IValueConverter GetValueConverter()
    {
      return m_valueConverter;
    }

    public void SetValueConverter(IValueConverter valueConverter)
    {
      m_valueConverter = valueConverter;
    }

    public object GetConverterParameter()
    {
      return m_converterParameter;
    }

    public void SetConverterParameter(object converterParameter)
    {
      m_converterParameter = converterParameter;
    }

    public string GetFormatString()
    {
      return m_formatString;
    }

    public void SetFormatString(string formatString)
    {
      m_formatString = formatString;
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Fewer than two bound values give null.
      if (values.Length < 2)
        return null;

      FrameworkElement element = values[0] as FrameworkElement;
      object resourceKey = values[1];
      // The value converter takes priority over the format string, and the format string applies
      // only to string keys. For example, format "Icon{0}" with key "Save" looks up "IconSave".
      if (GetValueConverter() != null)
        resourceKey = GetValueConverter().Convert(resourceKey, targetType, GetConverterParameter(), culture);
      else if (GetFormatString() != null && resourceKey is string)
        resourceKey = string.Format(GetFormatString(), resourceKey);

      // A missing element or a null key after mapping yields null instead of a lookup.
      if (resourceKey == null || element == null)
        return null;

      return element.TryFindResource(resourceKey);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}

/*
 * Loads shared style dictionaries from component XAML by URI, creating each on first access and
 * caching it in a static field.
 */
using System;
using System.Windows;

namespace Devart.ReviewAssistant.View
{
  public static class ResourceHelper
  {
    public static ResourceDictionary CommonStyles
    {
      get
      {
        return commonStyles ?? (commonStyles = GetResource(/*/View/Styles/CommonStyles.xaml*/global::StringResolver.GetString(1489269165)));
      }
    }

    public static ResourceDictionary AutoCompleteStyles
    {
      get
      {
        return autoCompleteStyles ?? (autoCompleteStyles = GetResource(/*/View/Styles/AutoCompleteStyles.xaml*/global::StringResolver.GetString(1489269199)));
      }
    }

    public static ResourceDictionary GetResource(string path)
    {
      // Each call builds a new dictionary, so the caching lives only in the properties above. The
      // path is appended to a prefix resolved through StringResolver and parsed as relative or
      // absolute.
      return new ResourceDictionary() { Source = new Uri(/*pack://application:,,,*/ global::StringResolver.GetString(1489269023) + path, UriKind.RelativeOrAbsolute) };
    }

    private static ResourceDictionary commonStyles;
    private static ResourceDictionary autoCompleteStyles;
  }
}

/*
 * Looks up Visual Studio automation properties through DTE2 by category, page and name, and caches
 * each result in a static dictionary keyed by "category\page\name". A failed or empty lookup
 * caches null, so later calls return null without asking DTE again. When DTE is unavailable
 * nothing is cached, and the next call tries again.
 */
using EnvDTE;
using EnvDTE80;
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
  public static class VsPropertyProvider
  {
    private static readonly Dictionary<string, Property> _properties = new Dictionary<string, Property>();

    public static Property GetProperty(string category, string page, string propertyName)
    {
      string propertySignature = GetPropertySignature(category, page, propertyName);
      if (!VsPropertyProvider._properties.TryGetValue(propertySignature, out var value))
      {
        DTE2 dTE = VsDocumentUtils.DTE as DTE2;
        if (dTE != null)
        {
          try
          {
            EnvDTE.Properties val = dTE.get_Properties(category, page);
            if (val.Count > 0)
            {
              value = val.Item(propertyName);
            }
          }
          catch
          {
          }
          VsPropertyProvider._properties.Add(propertySignature, value);
        }
      }
      return value;
    }

    private static string GetPropertySignature(string category, string page, string propertyName)
    {
      return $"{category}\\{page}\\{propertyName}";
    }
  }
}

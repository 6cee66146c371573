/*
 * Maps a reply collection to Visibility: Visible only for a non-empty ReadOnlyCollection of
 * ReplyViewModel.
 */
using System;
using Devart.Common;
using System.Windows.Data;
using System.Windows;

namespace Devart.ReviewAssistant.View
{
  public sealed class RepliesCollectionToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null, a different type and an empty collection all give Hidden rather than Collapsed, so
      // the bound element keeps its layout space.
      Visibility result = Visibility.Hidden;

      ReadOnlyCollection<ReplyViewModel> replies = value as ReadOnlyCollection<ReplyViewModel>;
      if (replies != null && replies.Count > 0)
      {
        result = Visibility.Visible;
      }

      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}

/*
 * Maps a comment status to an image key for one-way bindings. The value may be a raw
 * CommentStatusWithDefect or its EnumDescription wrapper, and the result is a key from Images, not
 * an image itself.
 */
using System;
using System.Windows.Data;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Конвертер статуса комментария в иконку.
  /// </summary>
  public sealed class CommentStatusToImageConverter : IValueConverter
  {
    #region IValueConverter

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Any other input, including null, keeps Open and so falls to the default normal-comment
      // key.
      CommentStatusWithDefect status = CommentStatusWithDefect.Open;
      if (value is CommentStatusWithDefect)
      {
        status = (CommentStatusWithDefect)value;
      }
      else if (value is EnumDescription<CommentStatusWithDefect>)
      {
        status = ((EnumDescription<CommentStatusWithDefect>)value).Value;
      }

      switch (status)
      {
        case CommentStatusWithDefect.DefectFixed:
          return Images.CommentBugFixedKey;
        case CommentStatusWithDefect.DefectClosed:
          return Images.CommentBugClosedKey;
        case CommentStatusWithDefect.HasDefect:
          return Images.CommentBugKey;
        case CommentStatusWithDefect.Fixed:
          return Images.CommentNormalFixedKey;
        case CommentStatusWithDefect.Closed:
          return Images.CommentNormalClosedKey;
        default:
          return Images.CommentNormalKey;
      }
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      // One-way only; converting back throws.
      throw new NotImplementedException();
    }

    #endregion
  }
}

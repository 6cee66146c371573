/*
 * Multi-binding converter that picks a comment's background brush from its type and status. Closed
 * comments are gray whatever their type, and the others get the color BrushHelper gives for their
 * type.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Конвертер для типа и статуса комментария в фон.
  /// </summary>
  public sealed class CommentTypeAndStatusToBackgroundConverter : IMultiValueConverter
  {
    #region IMultiValueConverter

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length != 2 || !(values[0] is CommentType) || !(values[1] is CommentStatus))
      {
        // While a source is still unset the binding keeps its current value instead of failing;
        // any other wrong input throws.
        if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
          return Binding.DoNothing;
        else
          throw new ArgumentException("Invalid values returned.");
      }

      CommentType type = (CommentType)values[0];
      CommentStatus status = (CommentStatus)values[1];
      if (status == CommentStatus.Closed)
        return Brushes.Gray;

      // A type outside the three cases stays transparent.
      Color color = Colors.Transparent;
      switch (type)
      {
        case CommentType.Defect:
          color = BrushHelper.DefectCommentColor;
          break;
        case CommentType.Question:
          color = BrushHelper.QuestionCommentColor;
          break;
        case CommentType.Comment:
          color = BrushHelper.NormalCommentColor;
          break;
      }
      // A new brush is built on each call.
      return new SolidColorBrush(color);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}

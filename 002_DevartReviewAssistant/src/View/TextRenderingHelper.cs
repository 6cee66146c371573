/*
 * Written from its only caller, PathLabel: builds the label's text with the label's font, and
 * shortens a path to the width the label has, putting an ellipsis in the middle (EllipsisFormat.Both:
 * the start and the end of the path stay) or at the end.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Devart.ReviewAssistant.View
{
    public static class TextRenderingHelper
    {
        private const string Ellipsis = "...";

        public static FormattedText GetFormattedText(PathLabel label, string text)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(label.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                label.FontSize, label.Foreground, VisualTreeHelper.GetDpi(label).PixelsPerDip);
        }

        public static string Compact(string text, PathLabel label, EllipsisFormat format, double availableWidth, out double width)
        {
            text = text ?? string.Empty;
            width = GetFormattedText(label, text).WidthIncludingTrailingWhitespace;
            if (width <= availableWidth || format == EllipsisFormat.None || text.Length == 0)
                return text;

            bool keepStart = (format & EllipsisFormat.End) != 0;
            bool keepEnd = (format & EllipsisFormat.Start) != 0;
            for (int removed = 1; removed < text.Length; removed++)
            {
                int kept = text.Length - removed;
                int startLength = keepStart && keepEnd ? kept / 2 : keepStart ? kept : 0;
                string candidate = text.Substring(0, startLength) + Ellipsis + text.Substring(text.Length - (kept - startLength));
                width = GetFormattedText(label, candidate).WidthIncludingTrailingWhitespace;
                if (width <= availableWidth)
                    return candidate;
            }
            width = GetFormattedText(label, Ellipsis).WidthIncludingTrailingWhitespace;
            return Ellipsis;
        }
    }
}

/*
 * Turns WPF and System.Drawing color values into one WPF Color and classifies it as dark or blue.
 */
using System.Windows.Media;
using SysMedia = System.Drawing;

namespace Devart.ReviewAssistant
{
  public static class ColorHelper
  {
    /// <summary>
    /// A gradient brush yields its first stop's color; null or unrecognised values yield black.
    /// </summary>
    public static Color GetColor(object value)
    {
      if (value is Color) {
        return (Color)value;
      }

      SolidColorBrush brush = value as SolidColorBrush;
      if (brush != null) {
        return brush.Color;
      }

      GradientBrush gradientBrush = value as GradientBrush;
      if (gradientBrush != null && gradientBrush.GradientStops != null && gradientBrush.GradientStops.Count > 0) {
        return gradientBrush.GradientStops[0].Color;
      }

      if (value is SysMedia.Color) {
        SysMedia.Color sysColor = (SysMedia.Color)value;
        return Color.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B);
      }

      return Colors.Black;
    }

    public static HslColor GetHslColor(object value)
    {
      return new HslColor(GetColor(value));
    }

    public static bool IsDarkColor(object value)
    {
      return IsDarkColor(GetColor(value));
    }

    public static bool IsDarkColor(Color color)
    {
      const int brightnessThreshold = 153; // 255 * 0.6
      // The weights 0.299, 0.587 and 0.114 are the common luma formula. Pure red gives 76.2 and
      // counts as dark, while white gives 255 and does not.
      double brightness = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;

      return brightness < brightnessThreshold;
    }

    public static bool IsBlueColor(object value)
    {
      return IsBlueColor(GetColor(value));
    }

    public static bool IsBlueColor(Color color)
    {
      // Blue must exceed red by more than 8% and green by more than 6%, so (100,100,120) passes.
      // Black gives 0/0, which is NaN, so it is not blue.
      return color.B / (double)color.R > 1.08 && color.B / (double)color.G > 1.06;
    }
  }
}

/*
 * Draws a single path string inside a canvas, shortened with ellipses to fit the arranged width,
 * and lets it act like a link that runs an ICommand. When Path changes, or arrangement produces a
 * new width, UpdatePath asks TextRenderingHelper.Compact for the shortened text and its pixel
 * width and caches both in two fields. OnRender draws that cached text and, while the mouse is
 * over the control, an underline as long as the cached width. A left click runs the command
 * through mouse capture, with the press capturing and a release over the control executing; Space
 * on key-up and Return on key-down also run it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
  public class PathLabel : Canvas
  {
    /// <summary>
    /// Canvas has no font or foreground properties of its own, so they are declared here, and
    /// OnRender reads FontSize, FontFamily and Foreground for the underline. These registrations
    /// have no change callback, so changing them does not recompute the compacted text by itself.
    /// </summary>
    public static readonly DependencyProperty FontFamilyProperty = System.Windows.DependencyProperty.Register(/*FontFamily*/global::StringResolver.GetString(1489270109), typeof(FontFamily), typeof(PathLabel), new UIPropertyMetadata(new FontFamily(/*Segoe UI*/global::StringResolver.GetString(1489270082))));
    public static readonly DependencyProperty FontSizeProperty = System.Windows.DependencyProperty.Register(/*FontSize*/global::StringResolver.GetString(1489270141), typeof(double), typeof(PathLabel), new UIPropertyMetadata((double)10));
    public static readonly DependencyProperty ForegroundProperty = System.Windows.DependencyProperty.Register(/*Foreground*/global::StringResolver.GetString(1489270124), typeof(Brush), typeof(PathLabel), new UIPropertyMetadata(Brushes.Black));

    /// <summary>
    /// Only Path has a change callback: setting it recomputes the compacted text from the current
    /// ActualWidth, which is 0 before the first layout pass.
    /// </summary>
    public static readonly DependencyProperty PathProperty = System.Windows.DependencyProperty.Register(/*Path*/global::StringResolver.GetString(1489269917), typeof(string), typeof(PathLabel), new FrameworkPropertyMetadata((string)null, OnPathPropertyChanged));
    /// <summary>
    /// The command is always queried and run with a null parameter.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = System.Windows.DependencyProperty.Register(/*Command*/global::StringResolver.GetString(1489265425), typeof(ICommand), typeof(PathLabel), new UIPropertyMetadata((PropertyChangedCallback)null));

    public PathLabel()
    {
    }

    public FontFamily FontFamily
    {
      get { return (FontFamily)GetValue(FontFamilyProperty); }
      set { SetValue(FontFamilyProperty, value); }
    }

    public double FontSize
    {
      get { return (double)GetValue(FontSizeProperty); }
      set { SetValue(FontSizeProperty, value); }
    }

    public Brush Foreground
    {
      get { return (Brush)GetValue(ForegroundProperty); }
      set { SetValue(ForegroundProperty, value); }
    }

    public string Path
    {
      get { return (string)GetValue(PathProperty); }
      set { SetValue(PathProperty, value); }
    }

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// A left press captures the mouse only when the command can run at that moment. Without the
    /// capture OnMouseUp ignores the release, so a press that started elsewhere never triggers the
    /// command.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);

      if (e.LeftButton == MouseButtonState.Pressed && Command != null && Command.CanExecute(null))
      {
        CaptureMouse();
        e.Handled = true;
      }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);

      // Capture is released on any left-button release, but the command runs only if the pointer
      // is still over the control, so dragging off before releasing cancels the click.
      if (e.LeftButton == MouseButtonState.Released && IsMouseCaptured)
      {
        ReleaseMouseCapture();

        if (IsMouseOver && ExecuteCommand())
        {
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// A handled key returns early, so the base handler never sees it.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (HandleKey(e, Key.Space))
        return;

      base.OnKeyUp(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (HandleKey(e, Key.Return))
        return;

      base.OnKeyDown(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      // Redraw so that OnRender adds or drops the hover underline.
      InvalidateVisual();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);

      // Clip to the control's bounds so text or underline wider than the arranged size is cut off;
      // the finally block pops the clip even if drawing throws.
      dc.PushClip(new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight)));

      try
      {
        dc.DrawText(TextRenderingHelper.GetFormattedText(this, calculatedText), new Point(0, 0));

        if (IsMouseOver)
        {
          // Baseline is a fraction of the em size. For example, FontSize 10 with a baseline of 0.9
          // gives Math.Round(9) + 1.5 = 10.5, which places the 1-pixel line just below the glyphs.
          double baseline = Math.Round(FontSize * FontFamily.Baseline) + 1.5;
          dc.DrawLine(new Pen(Foreground, 1), new Point(0, baseline), new Point(calculatedWidth, baseline));
        }
      }
      finally
      {
        dc.Pop();
      }
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      // The text is recompacted only when the arranged width differs from ActualWidth, which still
      // reflects the previous arrangement at this point.
      Size result = base.ArrangeOverride(arrangeBounds);
      if (result.Width != this.ActualWidth)
      {
        UpdatePath(result.Width);
      }

      return result;
    }

    private static void OnPathPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      PathLabel pathLabel = dependencyObject as PathLabel;
      if (pathLabel != null)
      {
        pathLabel.UpdatePath(pathLabel.ActualWidth);
      }
    }

    /// <summary>
    /// Returns true only when the command actually ran, so callers mark the event handled only
    /// then.
    /// </summary>
    private bool ExecuteCommand()
    {
      if (Command != null && Command.CanExecute(null))
      {
        Command.Execute(null);
        return true;
      }

      return false;
    }

    private bool HandleKey(KeyEventArgs e, Key key)
    {
      // Only a first, unmodified press of the given key counts; auto-repeat and any modifier
      // combination pass through to the base handler.
      if (e.Key == key && !e.IsRepeat && Keyboard.Modifiers == ModifierKeys.None)
      {
        if (ExecuteCommand())
        {
          e.Handled = true;
          return true;
        }
      }

      return false;
    }

    private void UpdatePath(double availableWidth)
    {
      var oldCalculatedText = calculatedText;
      // Compact returns the text to draw and writes its measured width through the out parameter,
      // which OnRender uses as the underline length.
      calculatedText = TextRenderingHelper.Compact(Path, this, EllipsisFormat.Both, availableWidth, out calculatedWidth);
      // A redraw is requested only when the string differs, so layout passes that leave the text
      // unchanged cause no redraw.
      if (calculatedText != oldCalculatedText)
        InvalidateVisual();
    }

    /// <summary>
    /// Written only by UpdatePath and read only by OnRender.
    /// </summary>
    private string calculatedText;
    private double calculatedWidth;
  }
}

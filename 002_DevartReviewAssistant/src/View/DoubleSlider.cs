/*
 * Draws a horizontal track with evenly spaced ticks and lets the user drag two thumbs that snap to
 * tick indexes, stored in LeftPosition and RightPosition. The panel builds its own children (two
 * transparent thumbs, each holding a coloured line, and two read-only text boxes) and does all
 * layout itself. ArrangeOverride places the thumbs at index * step + 10 and spreads the labels so
 * they don't overlap; OnRender draws the track, the ticks and the selection line between the
 * thumbs. Property-changed callbacks keep label text, tooltips, colours and visibility in step
 * with Ticks, TicksToolTips and the brush properties. A drag captures the mouse on a thumb, turns
 * the pointer's x into the nearest index on every move and releases on mouse-up; failures inside
 * callbacks go to the IOperationFailedProvider service instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
	public class DoubleSlider : Panel
	{
		/// <summary>
		/// Defaults 0 and 1 select the first two ticks. Both positions share one callback, which
		/// does nothing until Ticks is set.
		/// </summary>
		public static readonly DependencyProperty LeftPositionProperty = DependencyProperty.Register("LeftPosition", typeof(int), typeof(DoubleSlider), new FrameworkPropertyMetadata(0, RelativeOverallNumberChangedCallback));
		public static readonly DependencyProperty RightPositionProperty = DependencyProperty.Register("RightPosition", typeof(int), typeof(DoubleSlider), new FrameworkPropertyMetadata(1, RelativeOverallNumberChangedCallback));
		public static readonly DependencyProperty SelectionLineColorProperty = DependencyProperty.Register("SelectionLineColor", typeof(Brush), typeof(DoubleSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 122, 204)), SelectionLineColorPropertyChangedCallback));
		public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register("TextColor", typeof(Brush), typeof(DoubleSlider), new FrameworkPropertyMetadata(Brushes.Black, TextColorPropertyChangedCallback));
		public static readonly DependencyProperty ThumbNormalColorProperty = DependencyProperty.Register("ThumbNormalColor", typeof(Brush), typeof(DoubleSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 122, 204)), ThumbNormalColorPropertyChangedCallback));
		/// <summary>
		/// Has no changed callback because this brush is read each time the pointer enters a thumb,
		/// so a new value shows on the next hover.
		/// </summary>
		public static readonly DependencyProperty ThumbSelectedColorProperty = DependencyProperty.Register("ThumbSelectedColor", typeof(Brush), typeof(DoubleSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(85, 170, 255))));
		public static readonly DependencyProperty TicksColorProperty = DependencyProperty.Register("TicksColor", typeof(Brush), typeof(DoubleSlider), new FrameworkPropertyMetadata(Brushes.LightGray, TicksColorPropertyChangedCallback));
		/// <summary>
		/// Holds one label per index. With fewer than two entries the thumbs and labels are hidden,
		/// because the step width divides by Count - 1.
		/// </summary>
		public static readonly DependencyProperty TicksProperty = DependencyProperty.Register("Ticks", typeof(IList<string>), typeof(DoubleSlider), new FrameworkPropertyMetadata(null, TicksPropertyChangedCallback));
		public static readonly DependencyProperty TicksToolTipsProperty = DependencyProperty.Register("TicksToolTips", typeof(IList<string>), typeof(DoubleSlider), new FrameworkPropertyMetadata(null, TicksToolTipsPropertyChangedCallback));

		/// <summary>
		/// These are assigned once in InitializeComponent, which the constructor calls. The
		/// property callbacks use them without null checks.
		/// </summary>
		private TextBox _leftLabelTextBox;
		/// <summary>
		/// Each thumb is a transparent 18x22 hit area. Only its inner thumb line is coloured, and
		/// that line switches between the normal and selected brushes.
		/// </summary>
		private DockPanel _leftThumb;
		private DockPanel _leftThumbLine;
		private TextBox _rightLabelTextBox;
		private DockPanel _rightThumb;
		private DockPanel _rightThumbLine;

		public DoubleSlider()
		{
			SnapsToDevicePixels = true;
			// Aliased edges turn off anti-aliasing for the thin tick and selection lines.
			Loaded += (s, e) =>
			{
				VisualEdgeMode = EdgeMode.Aliased;
			};
			// Layout uses fixed y offsets (thumbs at 1, track at 12, labels at 20) rather than
			// this height.
			Height = 35;

			InitializeComponent();
		}

		/// <summary>
		///     Gets or sets position of left element.
		/// </summary>
		public int LeftPosition
		{
			get { return (int)this.GetValue(LeftPositionProperty); }
			set { this.SetValue(LeftPositionProperty, value); }
		}

		/// <summary>
		///     Gets or sets position of right element.
		/// </summary>
		public int RightPosition
		{
			get { return (int)this.GetValue(RightPositionProperty); }
			set { this.SetValue(RightPositionProperty, value); }
		}

		/// <summary>
		///     Gets or sets color of a blue line between the selectors.
		/// </summary>
		public Brush SelectionLineColor
		{
			get { return (Brush)this.GetValue(SelectionLineColorProperty); }
			set { this.SetValue(SelectionLineColorProperty, value); }
		}

		/// <summary>
		///     Gets or sets color of textboxes with values.
		/// </summary>
		public Brush TextColor
		{
			get { return (Brush)this.GetValue(TextColorProperty); }
			set { this.SetValue(TextColorProperty, value); }
		}

		/// <summary>
		///     Gets or sets background color of a thumb in a normal state.
		/// </summary>
		public Brush ThumbNormalColor
		{
			get { return (Brush)this.GetValue(ThumbNormalColorProperty); }
			set { this.SetValue(ThumbNormalColorProperty, value); }
		}

		/// <summary>
		///     Gets or sets background color of a thumb in a selected state.
		/// </summary>
		public Brush ThumbSelectedColor
		{
			get { return (Brush)this.GetValue(ThumbSelectedColorProperty); }
			set { this.SetValue(ThumbSelectedColorProperty, value); }
		}

		/// <summary>
		///     Gets or sets list of ticks.
		/// </summary>
		public IList<string> Ticks
		{
			get { return (IList<string>)GetValue(TicksProperty); }
			set { SetValue(TicksProperty, value); }
		}

		/// <summary>
		///     Gets or sets the list of tooltips for ticks.
		/// </summary>
		public IList<string> TicksToolTips
		{
			get { return (IList<string>)GetValue(TicksToolTipsProperty); }
			set { SetValue(TicksToolTipsProperty, value); }
		}

		/// <summary>
		///     Gets or sets background color of a ticks.
		/// </summary>
		public Brush TicksColor
		{
			get { return (Brush)GetValue(TicksColorProperty); }
			set { SetValue(TicksColorProperty, value); }
		}

		#region Panel overrides

		/// <summary>
		/// Positions come from the width only, and the panel accepts whatever size it is given.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			ArrangeElements(finalSize.Width);
			return finalSize;
		}

		/// <summary>
		/// Clips to the rendered size only when ClipToBounds is set. Otherwise labels pushed past
		/// an edge can draw outside the panel.
		/// </summary>
		protected override Geometry GetLayoutClip(Size layoutSlotSize)
		{
			return ClipToBounds ? new RectangleGeometry(new Rect(RenderSize)) : null;
		}

		/// <summary>
		/// Measuring with infinite space makes each child's DesiredSize its natural size, which
		/// ArrangeElements and ArrangeLabels rely on. Returning an empty size means the panel
		/// requests no space of its own.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size infinity = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
			foreach (UIElement child in InternalChildren)
			{
				if (child != null)
				{
					child.Measure(infinity);
				}
			}

			return new Size();
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (dc == null)
			{
				return;
			}

			// Draw a line as separator under a labels
			Pen separatorLinePen = new Pen(TicksColor, 2);
			// The track runs from x 10 to width - 10. That 10-pixel margin is the same +10 offset
			// used for thumb positions.
			dc.DrawLine(separatorLinePen, new Point(10, 12), new Point(ActualWidth - 10, 12));

			// If some labels were exist. 
			if (Ticks != null && Ticks.Count >= 2)
			{
				// The step is the pixel gap between ticks. For example, a width of 222 with 5
				// ticks gives (222 - 22) / 4 = 50.
				double xPos = CalculateStepX(ActualWidth);
				const int yValue = 12;

				// Calculate 'x' value of the start position of first ticks.
				double x = 10 + separatorLinePen.Thickness / 2;

				// Draw ticks.
				for (int i = 0; i < Ticks.Count; i++)
				{
					// Each tick is 8 pixels tall and centred on the track. The first is at x 11,
					// which is the margin plus half the 2-pixel pen.
					dc.DrawLine(separatorLinePen, new Point(x, yValue - 4), new Point(x, yValue + 4));

					x += xPos;
				}

				// Draw link line between the thumbs.
				Pen linkLinePen = new Pen(SelectionLineColor, 3);
				// Uses the same index * step + 10 formula as ArrangeElements, so the line spans
				// between the two thumbs.
				dc.DrawLine(linkLinePen, new Point(LeftPosition * xPos + 10, yValue), new Point(RightPosition * xPos + 10, yValue));
			}

			base.OnRender(dc);
		}

		#endregion

		#region Dependency properties changed callbacks

		/// <summary>
		/// In WPF, InvalidateVisual also invalidates arrange, so ArrangeElements re-places the
		/// thumbs and labels as well as redrawing the selection line. Positions set before Ticks
		/// only show once Ticks arrives.
		/// </summary>
		private static void RelativeOverallNumberChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			try
			{
				DoubleSlider slider = sender as DoubleSlider;
				if (slider != null)
				{
					if (slider.Ticks != null)
					{
						slider.UpdateLabels();
						slider.UpdateToolTips();

						// Invalidate the layout
						slider.InvalidateVisual();
					}
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeRelativeOverallNumberError");
			}
		}

		private static void SelectionLineColorPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			try
			{
				DoubleSlider slider = sender as DoubleSlider;
				if (slider != null)
				{
					// Invalidate the layout.
					slider.InvalidateVisual();
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeSelectionLineColorError");
			}
		}

		private static void TextColorPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			try
			{
				DoubleSlider slider = sender as DoubleSlider;
				if (slider != null)
				{
					// CreateLabelTextBox copies TextColor only when a box is created, so this
					// callback carries later changes to the existing boxes.
					Brush newTextColor = (Brush)propertyChanged.NewValue;
					slider._leftLabelTextBox.Foreground = newTextColor;
					slider._rightLabelTextBox.Foreground = newTextColor;
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeTextColorError");
			}
		}

		private static void ThumbNormalColorPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			try
			{
				DoubleSlider slider = sender as DoubleSlider;
				if (slider != null)
				{
					// Only the inner lines are recoloured; the outer thumb panels stay
					// transparent.
					Brush newThumbNormalColor = (Brush)propertyChanged.NewValue;
					slider._leftThumbLine.Background = newThumbNormalColor;
					slider._rightThumbLine.Background = newThumbNormalColor;
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeNormalThumbColorError");
			}
		}

		private static void TicksColorPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			try
			{
				DoubleSlider slider = sender as DoubleSlider;
				if (slider != null)
				{
					// Invalidate the layout
					slider.InvalidateVisual();
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeTicksError");
			}
		}

		private static void TicksToolTipsPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			DoubleSlider slider = sender as DoubleSlider;
			if (slider == null)
			{
				return;
			}

			try
			{
				slider.UpdateToolTips();
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_ChangeTicksToolTipsError");
			}
		}

		private static void TicksPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs propertyChanged)
		{
			DoubleSlider slider = sender as DoubleSlider;
			if (slider == null)
			{
				return;
			}

			try
			{
				IList<string> ticks = (IList<string>)propertyChanged.NewValue;

				if (ticks != null && ticks.Count >= 2)
				{
					List<string> beforeCorrectingList = new List<string>(ticks);
					slider._leftThumb.Visibility = Visibility.Visible;
					slider._rightThumb.Visibility = Visibility.Visible;
					slider._leftLabelTextBox.Visibility = Visibility.Visible;
					slider._rightLabelTextBox.Visibility = Visibility.Visible;
					slider.UpdateLabels();

					// Whenever Ticks changes, the right thumb jumps to the last index and
					// LeftPosition is kept unless it would reach the right thumb. With 6 ticks RightPosition becomes 5, which fires the
					// position callback to refresh the labels and redraw. If it is already 5 no
					// notification fires, so the redraw is requested here; the labels were already
					// refreshed just above.
					int oldRightPos = beforeCorrectingList.Count - 1;
					if (slider.LeftPosition >= oldRightPos)
					{
						slider.LeftPosition = oldRightPos - 1;
					}
					if (slider.RightPosition != oldRightPos)
					{
						// Slder thumbs need changing. Change property values.
						slider.RightPosition = oldRightPos;
					}
					else
					{
						// Property values not changed. We have to re-draw sliders ourself.
						// Invalidate the layout
						slider.InvalidateVisual();
					}
				}
				else
				{
					// Hidden rather than Collapsed, so the children keep taking part in layout.
					slider._leftThumb.Visibility = Visibility.Hidden;
					slider._rightThumb.Visibility = Visibility.Hidden;
					slider._leftLabelTextBox.Visibility = Visibility.Hidden;
					slider._rightLabelTextBox.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "F_Common_DoubleSliderSetVisibility");
			}
		}

		/// <summary>
		/// A ZIndex of 1 keeps the thumbs above the labels (ZIndex 0), so a thumb stays grabbable
		/// where the two overlap.
		/// </summary>
		private static DockPanel CreateThumb()
		{
			DockPanel thumb = new DockPanel
			{
				Width = 18,
				Height = 22,
				Background = Brushes.Transparent
			};

			Panel.SetZIndex(thumb, 1);

			return thumb;
		}

		#endregion

		#region Create UI and its handlers. Also label management code

		/// <summary>
		/// A drag works by attaching MouseMove on mouse-down and detaching it on mouse-up or when capture is lost, so
		/// pointer movement without a pressed button never moves a thumb. The hover lambdas refer
		/// to the thumb lines, which are created further down; this works because the lambdas only
		/// run after construction.
		/// </summary>
		private void InitializeComponent()
		{
			_leftThumb = CreateThumb();
			Children.Add(_leftThumb);

			// Subsribe slider handlers.
			_leftThumb.MouseDown += LeftThumbMouseDown;
			_leftThumb.MouseUp += LeftThumbMouseUp;
			_leftThumb.LostMouseCapture += (o, e) => _leftThumb.MouseMove -= LeftThumbMouseMove;
			_leftThumb.MouseEnter += (o, e) =>
			{
				_leftThumbLine.Background = ThumbSelectedColor;
			};
			_leftThumb.MouseLeave += (o, e) =>
			{
				_leftThumbLine.Background = ThumbNormalColor;
			};

			_rightThumb = CreateThumb();
			Children.Add(_rightThumb);

			_rightThumb.MouseDown += (o, e) =>
			{
				_rightThumb.CaptureMouse();
				_rightThumb.MouseMove += RightThumbMouseMove;
			};

			_rightThumb.MouseUp += RightThumbMouseUp;
			_rightThumb.LostMouseCapture += (o, e) => _rightThumb.MouseMove -= RightThumbMouseMove;
			_rightThumb.MouseEnter += (o, e) =>
			{
				_rightThumbLine.Background = ThumbSelectedColor;
			};
			_rightThumb.MouseLeave += RightThumbMouseLeave;

			_leftThumbLine = CreateThumbLine();
			_leftThumb.Children.Add(_leftThumbLine);
			_rightThumbLine = CreateThumbLine();
			_rightThumb.Children.Add(_rightThumbLine);

			_leftLabelTextBox = CreateLabelTextBox();
			Children.Add(_leftLabelTextBox);
			_rightLabelTextBox = CreateLabelTextBox();
			Children.Add(_rightLabelTextBox);
		}

		private TextBox CreateLabelTextBox()
		{
			// The boxes are read-only, borderless and transparent, so they show the tick label as
			// selectable text.
			var result = new TextBox
			{
				Foreground = TextColor,
				Background = Brushes.Transparent,
				BorderThickness = new Thickness(0),
				Padding = new Thickness(0),
				IsReadOnly = true,
				FontSize = 12,
				Height = 21,
				VerticalContentAlignment = VerticalAlignment.Stretch
			};
			Panel.SetZIndex(result, 0);
			FocusHelper.SetSelectOnMouseFocus(result, true);
			FocusHelper.SetSelectOnKeyboardFocus(result, true);
			return result;
		}

		/// <summary>
		/// The line is 6x14 inside the 18x22 thumb. ArrangeLabels also uses its Width to offset the
		/// labels.
		/// </summary>
		private DockPanel CreateThumbLine()
		{
			return new DockPanel
			{
				Background = ThumbNormalColor,
				Width = 6,
				Height = 14
			};
		}

		/// <summary>
		/// An index at or past the end of the list gives empty text instead of throwing.
		/// </summary>
		void UpdateLabels()
		{
			IList<string> ticks = Ticks;

			if (ticks != null)
			{
				_leftLabelTextBox.Text = (LeftPosition < ticks.Count) ? ticks[LeftPosition] : String.Empty;
				_rightLabelTextBox.Text = (RightPosition < ticks.Count) ? ticks[RightPosition] : String.Empty;
			}
		}

		/// <summary>
		/// Tooltips match ticks by index, so a shorter list leaves later ticks with an empty
		/// tooltip. A null list leaves the current tooltips unchanged.
		/// </summary>
		void UpdateToolTips()
		{
			IList<string> t = TicksToolTips;

			if (t != null)
			{
				_leftLabelTextBox.ToolTip = LeftPosition < t.Count ? t[LeftPosition] : String.Empty;
				_rightLabelTextBox.ToolTip = RightPosition < t.Count ? t[RightPosition] : String.Empty;
			}
		}

		/// <summary>
		/// Subtracts the 11-pixel offset from the pointer's x, divides by the step and rounds to the nearest index; with a step of 50,
		/// x 137 gives 2.52, which rounds to 3. The left thumb only takes indexes below
		/// RightPosition and the right thumb only indexes above LeftPosition, so the thumbs never
		/// meet or cross.
		/// </summary>
		void ChangeLabelPosition(bool left)
		{
			if (Ticks == null)
			{
				return;
			}

			Point mousePoint = Mouse.GetPosition(this);
			double minValue = 11;
			// Pointer positions within 11 pixels of either edge are ignored.
			if (mousePoint.X >= minValue && mousePoint.X <= ActualWidth - minValue)
			{
				int relPos = (int)Math.Round((mousePoint.X - minValue) / CalculateStepX(ActualWidth));
				if (left)
				{
					if (relPos < RightPosition && relPos != LeftPosition)
					{
						LeftPosition = relPos;
					}
				}
				else
				{
					if (relPos > LeftPosition && relPos != RightPosition)
					{
						RightPosition = relPos;
					}
				}
			}
		}

		/// <summary>
		/// Subtracts the two 10-pixel margins plus 2 pixels, then divides by the number of gaps.
		/// Callers must make sure Ticks is not null.
		/// </summary>
		double CalculateStepX(double actualWidth)
		{
			return (actualWidth - 20 - 2) / (Ticks.Count - 1);
		}

		/// <summary>
		/// Returns early when Ticks is null, so thumbs and labels stay where they were until Ticks
		/// is set.
		/// </summary>
		void ArrangeElements(double width)
		{
			if (Ticks == null)
			{
				return;
			}

			double xPos = CalculateStepX(width);
			double l = LeftPosition * xPos + 10;
			double r = RightPosition * xPos + 10;
			// For example, a step of 50 and LeftPosition 2 give l = 110, so the 18-wide thumb's
			// left edge is at 110 - 9 + 1 = 102.
			double lx = l - _leftThumb.Width / 2 + 1;
			double rx = r - _rightThumb.Width / 2 + 1;
			Point leftThumbLocation = new Point(lx, 1);
			Point rightThumbLocation = new Point(rx, 1);
			Size leftThumbSize = _leftThumb.DesiredSize;
			Size rightThumbSize = _rightThumb.DesiredSize;

			_leftThumb.Arrange(new Rect(leftThumbLocation, leftThumbSize));
			_rightThumb.Arrange(new Rect(rightThumbLocation, rightThumbSize));
			ArrangeLabels(width, l, r);
		}

		void ArrangeLabels(double width, double l, double r)
		{
			// Lets arrange labels :)
			double leftLabelWidth = _leftLabelTextBox.DesiredSize.Width;
			double rightLabelWidth = _rightLabelTextBox.DesiredSize.Width;

			// The left label starts 5 pixels left of its thumb (l - 5). The right label is placed
			// so that its right edge is 6 pixels past r.
			double lEnd = l + leftLabelWidth;
			double lStart = l - (_leftThumbLine.Width - 1);
			double rEnd = r - (rightLabelWidth - _rightThumbLine.Width);
			double widthBounds = width - 10;
			// The labels overlap when the left label's end reaches the right label's start. For
			// example, l = 110, r = 160 and both widths 40 give lEnd 150 and rEnd 126.
			if (lEnd >= rEnd)
			{
				// We are here. Soo.. we got intersection.
				// Let's be human and beg to computer to move things away :)
				double together = leftLabelWidth + rightLabelWidth;
				// The pair is recentred on the middle of the span from the left label's start to
				// the right label's end, with a 5-pixel gap between them. In the example the
				// midpoint is (105 + 126 + 40) / 2 = 135.5, which gives lStart 95.5 and rEnd
				// 140.5.
				double midpoint = (lStart + rEnd + rightLabelWidth) / 2;
				lStart = midpoint - together / 2;
				rEnd = lStart + leftLabelWidth + 5;

				// We beg that something fits. All we need is space :)
				if (rEnd + _rightLabelTextBox.DesiredSize.Width > widthBounds)
				{
					// If the right label would pass width - 10, both labels shift left by the
					// overflow.
					double over = lStart + _leftLabelTextBox.DesiredSize.Width + _rightLabelTextBox.DesiredSize.Width - widthBounds + 1;
					lStart = lStart - over;
					rEnd = rEnd - over;
				}
				else if (lStart < 10)
				{
					// If the left label starts left of x 10, both labels shift right so it starts
					// at x 5, the same place it takes at index 0.
					double less = lStart - 10 + (_leftThumbLine.Width - 1);
					lStart = lStart - less;
					rEnd = rEnd - less;
				}
			}

			_leftLabelTextBox.Arrange(new Rect(new Point(lStart, 20), _leftLabelTextBox.DesiredSize));
			_rightLabelTextBox.Arrange(new Rect(new Point(rEnd, 20), _rightLabelTextBox.DesiredSize));
		}

		/// <summary>
		/// Capturing the mouse keeps MouseMove and MouseUp coming to the thumb while the pointer is
		/// outside it.
		/// </summary>
		void LeftThumbMouseDown(object sender, MouseButtonEventArgs e)
		{
			_leftThumb.CaptureMouse();
			_leftThumb.MouseMove += LeftThumbMouseMove;
		}

		void LeftThumbMouseMove(object sender, MouseEventArgs e)
		{
			ChangeLabelPosition(true);
		}

		/// <summary>
		/// Releases the capture, detaches the move handler and restores the normal brush that hover
		/// may have replaced.
		/// </summary>
		void LeftThumbMouseUp(object sender, MouseButtonEventArgs e)
		{
			_leftThumb.ReleaseMouseCapture();
			_leftThumb.MouseMove -= LeftThumbMouseMove;
			_leftThumbLine.Background = ThumbNormalColor;
		}

		void RightThumbMouseMove(object sender, MouseEventArgs e)
		{
			ChangeLabelPosition(false);
		}

		void RightThumbMouseUp(object sender, MouseButtonEventArgs e)
		{
			_rightThumb.ReleaseMouseCapture();
			_rightThumb.MouseMove -= RightThumbMouseMove;
			_rightThumbLine.Background = ThumbNormalColor;
		}

		/// <summary>
		/// The left thumb uses a lambda and the right thumb this named handler; both restore the
		/// normal brush.
		/// </summary>
		void RightThumbMouseLeave(object sender, MouseEventArgs e)
		{
			_rightThumbLine.Background = ThumbNormalColor;
		}

		#endregion
	}
}

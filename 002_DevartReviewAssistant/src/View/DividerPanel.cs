/*
 * Lays children out in a horizontal row and draws a vertical line in the gap before each visible
 * child that follows another visible one. Measuring either defers to StackPanel or, when
 * UseOnlyLeftAlign is false, gives the first child whatever width the others leave. Arranging
 * always uses StackPanel and then requests a redraw. OnRender walks the children again to place
 * the lines from their margins and actual widths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Devart.ReviewAssistant.View
{
    public class DividerPanel : StackPanel
    {
        /// <summary>
        /// By default lines are 16 units long, 1 unit thick and gray, and measuring is left to
        /// StackPanel. No metadata options are set, so changing these values does not by itself
        /// trigger new layout or rendering.
        /// </summary>
        public static readonly DependencyProperty DividerHeightProperty = DependencyProperty.Register("DividerHeight", typeof(double), typeof(DividerPanel), new PropertyMetadata(16.0));
        public static readonly DependencyProperty DividerForegroundProperty = DependencyProperty.Register("DividerForeground", typeof(Brush), typeof(DividerPanel), new PropertyMetadata(Brushes.Gray));
        public static readonly DependencyProperty DividerWidthProperty = DependencyProperty.Register("DividerWidth", typeof(double), typeof(DividerPanel), new PropertyMetadata(1.0));
        public static readonly DependencyProperty UseOnlyLeftAlignProperty = DependencyProperty.Register("UseOnlyLeftAlign", typeof(bool), typeof(DividerPanel), new PropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="DividerPanel"/> class.
        /// </summary>
        public DividerPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        ///  Gets or sets the height value of divider line.
        /// </summary>
        /// <value>
        /// The height of the divider.
        /// </value>
        public double DividerHeight
        {
            get { return (double)GetValue(DividerHeightProperty); }
            set { SetValue(DividerHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width value of divider line.
        /// </summary>
        /// <value>
        /// The width of the divider.
        /// </value>
        public double DividerWidth
        {
            get { return (double)GetValue(DividerWidthProperty); }
            set { SetValue(DividerWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the divider line color.
        /// </summary>
        /// <value>
        /// The color of the divider line.
        /// </value>
        public Brush DividerForeground
        {
            get { return (Brush)GetValue(DividerForegroundProperty); }
            set { SetValue(DividerForegroundProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance uses only left align.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance use only left align; otherwise, <c>false</c>.
        /// </value>
        public bool UseOnlyLeftAlign
        {
            get { return (bool)GetValue(UseOnlyLeftAlignProperty); }
            set { SetValue(UseOnlyLeftAlignProperty, value); }
        }


        /// <summary>
        /// Measure the children elements.
        /// </summary>
        /// <param name="availableSize">Desired layout size.</param>
        /// <returns> The maximum size of a child adding together.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            //When the Align is not Left Aligned, it's necessary to fill the space of the last Item with the remain space
            if (UseOnlyLeftAlign)
                return base.MeasureOverride(availableSize);

            double maxHeight = 0;
            double totalActualWidth = 0;

            // Walks from the last child to the first, so the widths of all the others are already
            // summed when index 0 is reached.
            for (int childIndex = Children.Count - 1; childIndex >= 0; childIndex--)
            {
                FrameworkElement child = Children[childIndex] as FrameworkElement;

                if (childIndex == 0)
                {
                    double minWidth = child.MinWidth + child.Margin.Right + child.Margin.Left;
                    double proposedWidth = availableSize.Width - totalActualWidth;
                    // Index 0 is offered the remaining width, but never less than its MinWidth
                    // plus horizontal margins. With 300 available, others taking 80 and 70, and a
                    // MinWidth of 100 with margins of 5 and 5, it is offered max(150, 110) = 150.
                    child.Measure(new Size(Math.Max(proposedWidth, minWidth), availableSize.Height));
                }
                else
                {
                    child.Measure(availableSize);
                }
                if (child.DesiredSize.Height > maxHeight)
                    maxHeight = child.DesiredSize.Height;
                totalActualWidth += child.DesiredSize.Width;
            }

            // Clamped to the available size, so the panel never reports more than it was given,
            // even when the first child's minimum pushes the total over.
            return new Size(Math.Min(totalActualWidth, availableSize.Width), Math.Min(maxHeight, availableSize.Height));
        }


        protected override Size ArrangeOverride(Size arrangeSize)
        {
            //invalidate the rendering, since it must be drawd over and over again.
            InvalidateVisual();

            // StackPanel positions the children from their desired sizes, so the first child's
            // enlarged measure becomes its arranged width.
            return base.ArrangeOverride(arrangeSize);
        }


        /// <summary>
        /// Defines how its children should render themselves.
        /// </summary>
        /// <param name="dc">The drawing instructions.</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            //set to aliased, or divider border is too bold.
            VisualEdgeMode = EdgeMode.Aliased;

            Pen pen = new Pen(DividerForeground, DividerWidth);

            double x = 0;
            double lastMargin = 0;
            // Centres each line vertically. With ActualHeight 30 and DividerHeight 16 it runs from
            // 7 to 23. A DividerHeight above ActualHeight gives a negative start, and the line
            // extends past the panel.
            double halfHeight = (ActualHeight - DividerHeight) / 2;
            double halfHeightPlus = halfHeight + DividerHeight;

            bool renderedLastChild = false;

            foreach (object child in Children)
            {

                FrameworkElement child1 = child as FrameworkElement;
                if (child1 == null || child1.Visibility == Visibility.Collapsed)
                    continue;

                var currMargin = child1.Margin.Left;
                var postMargin = child1.Margin.Right;
                var currWidth = child1.ActualWidth;

                // A Hidden child still advances x but draws no line and leaves renderedLastChild
                // unchanged, so a later visible child still gets its line.
                if (child1.Visibility == Visibility.Visible)
                {
                    if (renderedLastChild)
                    {
                        // x is the right edge of the previous child's content, so the line sits in
                        // the middle of the gap. A child 50 wide with right margin 4, followed by
                        // one with left margin 6, puts the line at 50 + (4 + 6) / 2 = 55.
                        var dividerX = x + (lastMargin + currMargin) / 2;
                        dc.DrawLine(pen, new Point(dividerX, halfHeight), new Point(dividerX, halfHeightPlus));
                    }
                    renderedLastChild = true;
                }
                x += lastMargin + currMargin + currWidth;
                lastMargin = postMargin;
            }
        }
    }
}

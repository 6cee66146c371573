/*
 * Keeps a ScrollBar and a separately supplied ScrollViewer in step in both directions. Assigning
 * BoundScrollViewer wires the bar's Scroll event to move the viewer and the viewer's ScrollChanged
 * event to move the bar's Value. For a vertical bar it also binds Maximum and ViewportSize to the
 * viewer's extent and viewport heights. A shared isSyncing flag stops either handler from acting
 * while the other is running. Orientation has to be set before the viewer is assigned, because the
 * bindings are chosen at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// A Scrollbar that binds to an external scroll viewer
    /// </summary>
    public class BindableScrollBar : System.Windows.Controls.Primitives.ScrollBar
    {
        ScrollViewer _boundScrollViewer;
        /// <summary>
        /// True only while one of the two handlers is running; the other handler checks it and
        /// returns at once, so a call arriving during that time is not passed back.
        /// </summary>
        bool isSyncing = false;

        public BindableScrollBar()
        {
        }

        /// <summary>
        /// The bound scrollviewer.  When setting this, the Orientation
        /// must already be set
        /// </summary>
        public ScrollViewer BoundScrollViewer
        {
            get { return _boundScrollViewer; }
            set
            {
                // Each assignment runs BindScrolls, which dereferences the new viewer, so a null
                // value fails there.
                _boundScrollViewer = value;

                BindScrolls();
            }
        }

        public void OnScroll(Object sender, ScrollEventArgs e)
        {
            if (isSyncing) return;

            isSyncing = true;

            // Page clicks on the track use the viewer's own page moves rather than the bar's
            // NewValue; every other kind of scroll, such as a thumb drag, jumps the viewer to
            // NewValue as a vertical offset.
            if (e.ScrollEventType == ScrollEventType.LargeIncrement)
                BoundScrollViewer.PageDown();
            else if (e.ScrollEventType == ScrollEventType.LargeDecrement)
                BoundScrollViewer.PageUp();
            else
                BoundScrollViewer.ScrollToVerticalOffset(e.NewValue);

            isSyncing = false;
        }

        public void BoundScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            if (isSyncing) return;

            isSyncing = true;

            // Only the vertical offset is copied, whatever the bar's Orientation.
            this.Value = e.VerticalOffset;

            isSyncing = false;
        }

        private void BindScrolls()
        {
            this.AddHandler(ScrollEvent, new ScrollEventHandler(OnScroll));
            BoundScrollViewer.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(BoundScrollChanged));

            Minimum = 0d;

            // A horizontal bar gets no Maximum or ViewportSize binding here, only the handlers and
            // the zero Minimum.
            if (Orientation == Orientation.Vertical)
            {
                var maxBinding = new Binding("ExtentHeight")
                {
                    Source = BoundScrollViewer,
                    Mode = BindingMode.OneWay
                };

                var viewportBinding = new Binding("ViewportHeight")
                {
                    Source = BoundScrollViewer,
                    Mode = BindingMode.OneWay
                };

                SetBinding(MaximumProperty, maxBinding);
                SetBinding(ViewportSizeProperty, viewportBinding);
            }
        }
    }
}

/*
 * Places children left to right, starting a new line whenever the next child's desired width would
 * overflow the available width. A child wider than the whole width gets a line of its own.
 * MeasureOverride and ArrangeOverride repeat the same walk over the children in order, so the
 * lines that are measured match the lines that arrangeLine places.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class CustomWrapPanel : Panel
    {
        public CustomWrapPanel()
            : base()
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UIElementCollection children = this.InternalChildren;

            Size curLineSize = new Size();
            Size panelSize = new Size();
            for (int i = 0; i < children.Count; i++)
            {
                UIElement child = children[i];
                child.Measure(constraint);
                var desiredSize = child.DesiredSize;
                // Wraps before this child. With a width of 100 and children 60, 50 and 30, the 50
                // opens a second line and the 30 joins it, so the panel measures 80 wide and as
                // tall as both lines together.
                if (curLineSize.Width + desiredSize.Width > constraint.Width)
                {
                    panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
                    panelSize.Height += curLineSize.Height;
                    curLineSize = desiredSize;

                    // An oversized child is closed off as a line of its own, so the next child
                    // starts on an empty line.
                    if (desiredSize.Width > constraint.Width)
                    {
                        panelSize.Width = Math.Max(desiredSize.Width, panelSize.Width);
                        panelSize.Height += desiredSize.Height;
                        curLineSize = new Size();
                    }
                }
                else
                {
                    curLineSize.Width += desiredSize.Width;
                    curLineSize.Height = Math.Max(desiredSize.Height, curLineSize.Height);
                }
            }
            // Adds the last open line, which the loop never counts. An infinite width never wraps,
            // so everything stays on one line.
            panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
            panelSize.Height += curLineSize.Height;
            return panelSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            double accumulatedHeight = 0.0;
            Size curLineSize = new Size();
            UIElementCollection children = this.InternalChildren;

            for (int i = 0; i < children.Count; i++)
            {
                Size sz = children[i].DesiredSize;
                if (curLineSize.Width + sz.Width > arrangeBounds.Width)
                {
                    // Places children firstInLine up to i - 1. The range is empty when the very
                    // first child is oversized.
                    arrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, i);
                    accumulatedHeight += curLineSize.Height;
                    curLineSize = sz;
                    firstInLine = i;

                    if (sz.Width > arrangeBounds.Width)
                    {
                        arrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1);
                        accumulatedHeight += sz.Height;
                        curLineSize = new Size();
                        firstInLine = i + 1;
                    }
                }
                else
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
                }
            }

            if (firstInLine < children.Count)
                arrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, children.Count);

            return arrangeBounds;
        }

        private void arrangeLine(double y, Size curLine, double freeWidth, int start, int end)
        {
            double x = 0.0;

            UIElementCollection children = this.InternalChildren;

            for (int i = start; i < end; i++)
            {
                UIElement child = children[i] as UIElement;
                child.Arrange(new Rect(x, y, child.DesiredSize.Width, curLine.Height));
                x += child.DesiredSize.Width;
            }
        }
    }
}

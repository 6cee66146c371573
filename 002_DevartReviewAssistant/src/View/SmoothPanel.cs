/*
 * Written from its caller, CommentsControl: the panel that lays out the comment list and brings one
 * item into view (NavigateToComment), handing the shown element to the caller (which focuses it).
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class SmoothPanel : StackPanel
    {
        public void ScrollIntoView(int index, Action<UIElement> onShown)
        {
            if (index < 0 || index >= Children.Count)
                return;
            UIElement element = Children[index];
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
                frameworkElement.BringIntoView();
            if (onShown != null)
                onShown(element);
        }
    }
}

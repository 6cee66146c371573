/*
 * When an element becomes hidden while it, or an element sharing its parent, holds keyboard focus,
 * moves focus up the tree. Focus goes to the nearest visible ancestor that still has a visible
 * child.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Devart.ReviewAssistant;

internal static class FocusRestorer
{
    public static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Reacts only to the element becoming invisible.
        if (!e.NewValue.Equals(false))
        {
            return;
        }
        DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
        if (focusedElement == null)
        {
            return;
        }
        UIElement element = VisualTreeHelperEx.GetParent(focusedElement) as UIElement;
        // The focused element must share the hidden element's parent; it may be the hidden element
        // itself.
        if (element != VisualTreeHelperEx.GetParent((DependencyObject)sender))
        {
            return;
        }
        // The walk stops without moving focus at the first ancestor that is invisible or null.
        while (element != null && element.IsVisible)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int index = 0; index < childrenCount; index++)
            {
                UIElement child = VisualTreeHelper.GetChild(element, index) as UIElement;
                if (child != null && child.IsVisible)
                {
                    FocusHelper.Focus(element);
                    return;
                }
            }
            element = VisualTreeHelperEx.GetParent(element) as UIElement;
        }
    }
}

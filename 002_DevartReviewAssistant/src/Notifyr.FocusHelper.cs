/*
 * Makes text inputs select their content when they get focus, and focuses elements from code
 * through the dispatcher. Two attached boolean properties, one for keyboard focus and one for
 * mouse focus, attach one set of focus and mouse handlers to an element. The Focus overloads all
 * lead to the four-argument one, which queues a delegate that focuses the element and applies a
 * SelectionBehaviour once. The static focusingElement and mouseDownElement are shared by all
 * elements, so OnGotFocus can skip focus that comes from that delegate or from a pending left
 * click. A click selects on mouse up instead.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using Devart.ReviewAssistant.Common;
using System.Windows.Input;

namespace Devart.ReviewAssistant
{
    public static class FocusHelper
    {
        /// <summary>
        /// Set only while the queued Focus delegate runs, so OnGotFocus can tell focus from code
        /// apart from keyboard focus and leave the selection to the requested behaviour.
        /// </summary>
        private static UIElement focusingElement;
        /// <summary>
        /// The element that was not focused when it got a left mouse down and is waiting for the
        /// matching mouse up. Only the first such element is kept until a mouse up on that element
        /// clears it.
        /// </summary>
        private static UIElement mouseDownElement;

        /// <summary>
        /// The registration name is resolved at runtime. Both properties share
        /// OnSelectionPropertiesChanged, so an element gets one set of handlers for the pair.
        /// </summary>
        public static readonly DependencyProperty SelectOnKeyboardFocusProperty =
            DependencyProperty.RegisterAttached(StringResolver.GetString(1489250665), typeof(bool), typeof(FocusHelper),
                new FrameworkPropertyMetadata(false, OnSelectionPropertiesChanged));

        public static readonly DependencyProperty SelectOnMouseFocusProperty =
            DependencyProperty.RegisterAttached(StringResolver.GetString(1489250453), typeof(bool), typeof(FocusHelper),
                new FrameworkPropertyMetadata(false, OnSelectionPropertiesChanged));

        public static bool GetSelectOnKeyboardFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectOnKeyboardFocusProperty);
        }

        public static void SetSelectOnKeyboardFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectOnKeyboardFocusProperty, value);
        }

        public static bool GetSelectOnMouseFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectOnMouseFocusProperty);
        }

        public static void SetSelectOnMouseFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectOnMouseFocusProperty, value);
        }

        public static void Focus(UIElement element)
        {
            Focus(element, SelectionBehaviour.None, false);
        }

        public static void Focus(UIElement element, bool applyAfterAll)
        {
            Focus(element, SelectionBehaviour.None, applyAfterAll);
        }

        public static void Focus(UIElement element, SelectionBehaviour selectionBehaviour)
        {
            Focus(element, selectionBehaviour, false);
        }
        
        /// <summary>
        /// Nothing runs synchronously. The delegate is queued, so the element may not be loaded or
        /// visible yet when this returns.
        /// </summary>
        public static void Focus(UIElement element, SelectionBehaviour selectionBehaviour, bool applyAfterAll)
        {
            Action focusAndSelect = delegate()
                {
                    focusingElement = element;
                    try
                    {
                        RoutedEventHandler gotFocus = null;
                        // This handler removes itself after its first call, so the requested
                        // selection is applied to one GotFocus only.
                        gotFocus = delegate
                        {
                            SetElementFocusSelection(element, selectionBehaviour);
                            element.GotFocus -= gotFocus;
                        };
                        element.GotFocus += gotFocus;
                        try
                        {
                            // Focuses the element both logically and for the keyboard, then asks
                            // it to move focus to its first focusable target.
                            element.Focus();
                            Keyboard.Focus(element);
                            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                        }
                        catch (Exception ex)
                        {
                            // Only a NullReferenceException found somewhere in the inner-exception
                            // chain can be ignored, and only when its stack trace contains the
                            // resolved marker text. Any other failure is reported.
                            var x = UnwrapNRE(ex);
                            if (x == null || !x.StackTrace.Contains(StringResolver.GetString(1489250614)))
                            {
                                var p = GlobalServiceProvider.GetService<IOperationFailedProvider>();
                                // With no IOperationFailedProvider registered, the original
                                // exception is rethrown from the dispatcher callback.
                                if (p == null)
                                    throw;
                                p.HandleException(ex, StringResolver.GetString(1489250625));
                            }
                        }
                    }
                    finally
                    {
                        // Cleared in finally so that a failed focus attempt does not stop later
                        // keyboard focus from selecting.
                        focusingElement = null;
                    }

                };
            // ApplicationIdle runs after work of higher dispatcher priority. Loaded runs once
            // layout and loading work has been done.
            SafeInvoker.BeginInvoke(focusAndSelect, applyAfterAll ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Walks InnerException recursively and returns the first NullReferenceException, or null
        /// when the chain has none.
        /// </summary>
        static Exception UnwrapNRE(Exception ex)
        {
            if (ex is NullReferenceException)
                return ex;
            if (ex.InnerException != null)
                return UnwrapNRE(ex.InnerException);
            return null;
        }

        private static void OnSelectionPropertiesChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs args)
        {
            // Returns early when the other property already holds the handlers, or when the value
            // did not change. For example, setting keyboard to true subscribes. Then setting mouse
            // to true returns. Setting keyboard to false while mouse is true also returns, so the
            // handlers stay until both are false. Non-UIElement targets are ignored.
            if (args.Property == SelectOnKeyboardFocusProperty && GetSelectOnMouseFocus(d) ||
                args.Property == SelectOnMouseFocusProperty && GetSelectOnKeyboardFocus(d) ||
                (bool)args.NewValue == (bool)args.OldValue)
                return;
            var element = d as UIElement;
            if (element != null)
                if ((bool)args.NewValue)
                    SubscribeOnGotFocus(element);
                else
                    UnsubscribeOnGotFocus(element);
        }

        private static void SubscribeOnGotFocus(UIElement element)
        {
            element.GotFocus += OnGotFocus;
            element.LostFocus += OnLostFocus;
            element.PreviewMouseDown += OnPreviewMouseDown;
            element.PreviewMouseUp += OnPreviewMouseUp;
        }

        private static void UnsubscribeOnGotFocus(UIElement element)
        {
            element.GotFocus -= OnGotFocus;
            element.LostFocus -= OnLostFocus;
            element.PreviewMouseDown -= OnPreviewMouseDown;
            element.PreviewMouseUp -= OnPreviewMouseUp;
        }

        /// <summary>
        /// None does nothing. The element may be null or any type. Only TextBox and PasswordBox are
        /// affected, and all other elements are left alone.
        /// </summary>
        private static void SetElementFocusSelection(UIElement element, SelectionBehaviour behaviour)
        {
            if (behaviour != SelectionBehaviour.None)
            {
                var txt = element as TextBox;
                // On a TextBox, SelectEnd puts the caret after the last character. Any other
                // value, such as Unselect, collapses the selection to its end. A PasswordBox only
                // takes SelectAll.
                if (txt != null)
                    if (behaviour == SelectionBehaviour.SelectAll)
                        txt.SelectAll();
                    else if (behaviour == SelectionBehaviour.SelectEnd)
                        txt.Select(txt.Text.Length, 0);
                    else
                        txt.Select(txt.SelectionStart + txt.SelectionLength, 0);
                else
                {
                    var pwdBox = element as PasswordBox;
                    if (pwdBox != null && behaviour == SelectionBehaviour.SelectAll)
                        pwdBox.SelectAll();
                }
            }
        }

        private static void OnGotFocus(object sender, RoutedEventArgs args)
        {
            var senderElement = sender as UIElement;
            // Selects all only for keyboard focus. Focus set by the Focus delegate or by a pending
            // click is skipped, because those paths choose the selection themselves.
            if (senderElement != null && senderElement != focusingElement && senderElement != mouseDownElement && GetSelectOnKeyboardFocus(senderElement))
                SetElementFocusSelection(senderElement, SelectionBehaviour.SelectAll);
        }

        private static void OnLostFocus(object sender, RoutedEventArgs args)
        {
            // Collapses any selection to its end when focus leaves, so an element does not keep a
            // full selection.
            SetElementFocusSelection(sender as UIElement, SelectionBehaviour.Unselect);
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            UIElement element = sender as UIElement;
            // A click on an element that already has focus is not recorded, so the caret can be
            // placed normally instead of the text being reselected.
            if (element != null && !element.IsFocused)
                if (args.ChangedButton == MouseButton.Left)
                {
                    if (mouseDownElement == null)
                        mouseDownElement = sender as UIElement;
                }
        }

        private static void OnPreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            // Example: a left click on an unfocused TextBox records it on mouse down. GotFocus
            // then skips it, and here it selects all when the mouse property is set. The element
            // is cleared whether or not it selects.
            if (args.ChangedButton == MouseButton.Left && mouseDownElement == sender)
            {
                var element = sender as UIElement;
                if (element != null && GetSelectOnMouseFocus(element))
                    SetElementFocusSelection(element, SelectionBehaviour.SelectAll);
                mouseDownElement = null;
            }
        }
    }
}

/*
 * A Button styled with the shared LinkButtonStyle that underlines its text while it is hovered and
 * enabled. Mouse enter, mouse leave and IsEnabled changes each recompute the decoration on the
 * first TextBlock found inside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;

namespace Devart.ReviewAssistant.View
{
    public class LinkButton : Button
    {
        public LinkButton()
        {
            // The as cast yields null when the key holds another type, which leaves the default
            // button style in place.
            Style = ResourceHelper.CommonStyles["LinkButtonStyle"] as Style;
            IsEnabledChanged += IsEnabledIsChanged;
            Loaded += LinkButtonLoaded;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+Enter skips the button's own key handling, so that combination does not click
            // it. The event is not marked handled and keeps routing.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
                return;

            base.OnKeyDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            RefreshTextDecoration();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            RefreshTextDecoration();
        }

        private void LinkButtonLoaded(object sender, RoutedEventArgs e)
        {
            var textBlock = this.GetDescendantByType<TextBlock>();
            if (textBlock != null)
            {
                // Padding is a struct copy: Left is raised by 5 and assigned, then lowered and
                // assigned again, so the final padding equals the original.
                var padding = textBlock.Padding;
                padding.Left += 5;
                textBlock.Padding = padding;
                padding.Left -= 5;
                textBlock.Padding = padding;
            }
        }

        private void IsEnabledIsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshTextDecoration();
        }

        private void RefreshTextDecoration()
        {
            var textBlock = this.GetDescendantByType<TextBlock>();
            if (textBlock != null)
                textBlock.TextDecorations = IsMouseOver && IsEnabled ? TextDecorations.Underline : null;
        }
    }
}

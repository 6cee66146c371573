/*
 * Written from its callers (ReviewControl's title and description, CommentControl's and
 * ReplyEditorControl's text): a text shown as a TextBlock (PopupTextControl) that turns into a
 * TextBox for editing while IsReadOnly is false. Text is the edited text (two-way).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public class EditableTextBlock : ContentControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditableTextBlock),
                new FrameworkPropertyMetadata(true, OnIsReadOnlyChanged));

        private readonly TextBox textBox;
        private readonly TextBlock textBlock;

        public EditableTextBlock()
        {
            textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            textBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            textBox = new TextBox { TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, Visibility = Visibility.Collapsed };
            textBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            var panel = new Grid();
            panel.Children.Add(textBlock);
            panel.Children.Add(textBox);
            Content = panel;
            Focusable = false;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public TextBox TextBox
        {
            get { return textBox; }
        }

        public FrameworkElement PopupTextControl
        {
            get { return textBlock; }
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (EditableTextBlock)d;
            bool isReadOnly = (bool)e.NewValue;
            control.textBlock.Visibility = isReadOnly ? Visibility.Visible : Visibility.Collapsed;
            control.textBox.Visibility = isReadOnly ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

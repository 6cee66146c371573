/*
 * Written from its callers (ReviewControl's title and description, CommentControl's and
 * ReplyEditorControl's text): a text shown as a TextBlock (PopupTextControl) that turns into a
 * TextBox for editing while IsEditable is true. Text is the edited text (two-way).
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

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock),
                new FrameworkPropertyMetadata(false, OnIsEditableChanged));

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

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public TextBox TextBox
        {
            get { return textBox; }
        }

        public FrameworkElement PopupTextControl
        {
            get { return textBlock; }
        }

        private static void OnIsEditableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (EditableTextBlock)d;
            bool isEditable = (bool)e.NewValue;
            control.textBlock.Visibility = isEditable ? Visibility.Collapsed : Visibility.Visible;
            control.textBox.Visibility = isEditable ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

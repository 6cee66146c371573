/*
 * Two combo box helpers. The first is a template selector that uses one template for items in the
 * open drop-down and another for the selection box, deciding by walking up the visual tree from
 * the container. The second is an editable combo box that shows DefaultText, in the disabled
 * editor foreground, while its text box is empty and unfocused, and removes it on focus or when
 * the drop-down opens. Both placeholder steps look up the template part named
 * PART_EditableTextBox, so they do nothing if the template has not been applied or has no such
 * part.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows;
    using Devart.ReviewAssistant.Models;

    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _dropDownTemplate;
        private DataTemplate _selectedTemplate;

        public DataTemplate DropDownTemplate
        {
            get
            {
                return _dropDownTemplate;
            }
            set
            {
                _dropDownTemplate = value;
            }
        }

        public DataTemplate SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                _selectedTemplate = value;
            }
        }

        /// <summary>
        /// Walks up the parents until it reaches a ComboBox or the tree root. Finding a
        /// ComboBoxItem first means the container sits inside the drop-down list, and stopping at
        /// the ComboBox keeps the walk from leaving the box. A null argument returns false.
        /// </summary>
        public static bool IsChildOfComboBoxItem(DependencyObject obj)
        {
            while (obj != null && !(obj is ComboBox))
            {
                if (obj is ComboBoxItem)
                    return true;
                obj = VisualTreeHelper.GetParent(obj);
            }
            return false;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null container, or one that reaches a ComboBox before any ComboBoxItem, gets
            // SelectedTemplate.
            if (IsChildOfComboBoxItem(container))
                return DropDownTemplate;

            return SelectedTemplate;
        }
    }

    public partial class ComboBoxWithPlaceholder : ComboBox
    {
        /// <summary>
        /// The default is null, which keeps the placeholder off until DefaultText is set.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(ComboBoxWithPlaceholder), new PropertyMetadata(null));

        public ComboBoxWithPlaceholder()
        {
            this.InitializeComponent();
            this.GotFocus += Combobox_GotFocus;
            this.DropDownOpened += ComboBoxWithPlaceholder_DropDownOpened;
            this.LostFocus += (_, __) => OnLostFocus();
            // The Loaded handler shows the placeholder straight away unless focus is already
            // inside, because a box that never had focus gets no LostFocus.
            this.Loaded += ComboBoxWithPlaceholder_Loaded;
        }
        
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public bool HasDefaultText
        {
            get
            {
                return !string.IsNullOrEmpty(DefaultText);
            }
        }

        private void ComboBoxWithPlaceholder_DropDownOpened(object sender, EventArgs e)
        {
            RemovePlaceholder();
        }

        private void ComboBoxWithPlaceholder_Loaded(object sender, RoutedEventArgs e)
        {
            var cb = sender as ComboBoxWithPlaceholder;
            if (!cb.IsKeyboardFocusWithin)
                cb.OnLostFocus();
        }

        private void Combobox_GotFocus(object sender, RoutedEventArgs e)
        {
            RemovePlaceholder();
        }

        private void RemovePlaceholder()
        {
            var textBox = VisualTreeHelperEx.GetChildOfType<TextBox>(this, _ => _.Name == "PART_EditableTextBox");
            // Any text equal to DefaultText is treated as the placeholder and cleared through
            // ComboBox.Text. The foreground then switches back to the enabled editor brush.
            if (HasDefaultText && textBox != null && textBox.Text == DefaultText)
            {
                Text = string.Empty;
                textBox.SetResourceReference(Control.ForegroundProperty, ColorScheme.EnabledEditorForegroundKey);
            }
        }

        private void OnLostFocus()
        {
            var textBox = VisualTreeHelperEx.GetChildOfType<TextBox>(this, _ => _.Name == "PART_EditableTextBox");
            // Only an empty box is filled, so typed text survives losing focus.
            if (HasDefaultText && textBox != null && string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = DefaultText;
                textBox.SetResourceReference(Control.ForegroundProperty, ColorScheme.DisabledEditorForegroundKey);
            }
        }
    }
}

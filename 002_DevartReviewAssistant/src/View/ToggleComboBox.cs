/*
 * Written from its callers (BehaviorHelpers/ConnectionSettingsWindow, ConnectionControl): a combo box
 * that chooses between two texts and reads as a bool. TrueText and FalseText are the two items,
 * TrueFirst puts the true item on top; IsChecked is true while the true item is selected. IsChecked
 * is a dependency property so ConnectionControl can bind it (two-way).
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class ToggleComboBox : ComboBox
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleComboBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        private string trueText = bool.TrueString;
        private string falseText = bool.FalseString;
        private bool trueFirst;

        public ToggleComboBox()
        {
            UpdateItems();
        }

        public string TrueText
        {
            get { return trueText; }
            set { trueText = value; UpdateItems(); }
        }

        public string FalseText
        {
            get { return falseText; }
            set { falseText = value; UpdateItems(); }
        }

        public bool TrueFirst
        {
            get { return trueFirst; }
            set { trueFirst = value; UpdateItems(); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedIndex >= 0)
                IsChecked = SelectedIndex == (trueFirst ? 0 : 1);
            base.OnSelectionChanged(e);
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (ToggleComboBox)d;
            comboBox.SelectedIndex = (bool)e.NewValue == comboBox.trueFirst ? 0 : 1;
        }

        private void UpdateItems()
        {
            bool isChecked = IsChecked;
            Items.Clear();
            Items.Add(trueFirst ? trueText : falseText);
            Items.Add(trueFirst ? falseText : trueText);
            SelectedIndex = isChecked == trueFirst ? 0 : 1;
        }
    }
}

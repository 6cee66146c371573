/*
 * Written from its callers (BehaviorHelpers/ConnectionSettingsWindow, ConnectionControl): a combo box
 * that chooses between two texts and reads as a bool. TrueText and FalseText are the two items,
 * TrueFirst puts the true item on top; IsChecked is true while the true item is selected.
 */
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class ToggleComboBox : ComboBox
    {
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
            get { return SelectedIndex == (trueFirst ? 0 : 1); }
            set { SelectedIndex = value == trueFirst ? 0 : 1; }
        }

        private void UpdateItems()
        {
            bool isChecked = IsChecked;
            Items.Clear();
            Items.Add(trueFirst ? trueText : falseText);
            Items.Add(trueFirst ? falseText : trueText);
            IsChecked = isChecked;
        }
    }
}

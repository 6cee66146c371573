/*
 * Shows a dialog with one button per supplied text and image pair and reports the clicked one
 * through SelectedIndex. Each button stores its position in Tag. Clicking a normal button records
 * that index and closes the window, while the button at cancelItem closes it without recording,
 * leaving the index at -1. When the window loads, the button at defaultItem receives keyboard
 * focus and the width is frozen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for ChooseDialog.xaml
    /// </summary>
    public partial class ChooseDialog : Window
    {
        /// <summary>
        /// -1 means no choice was made, for example when the window is closed with the cancel
        /// button or the title bar.
        /// </summary>
        private int selectedIndex;

        public ChooseDialog(string title, string description, List<Tuple<string, ImageSource>> items, int defaultItem, int cancelItem)
        {
            InitializeComponent();

            Select(-1);

            Title = title;
            descriptionText.Text = description;
            for (var i = 0; i < items.Count; i++)
            {
                var button = new Button { DataContext = new ChoiceItem {Text = items[i].Item1 + " ", Image = items[i].Item2} };
                itemsPanel.Children.Add(button);

                // Marking the cancel button IsCancel lets Esc press it as well; if cancelItem is
                // outside the item range, no button gets this role.
                if (i == cancelItem)
                    button.IsCancel = true;

                button.Tag = i;
                button.Click += (sender, args) =>
                    {
                        var btn = (Button) sender;
                        if (!btn.IsCancel)
                            Select((int) btn.Tag);
                        Close();
                    };
            }

            Loaded += (sender, args) =>
                {
                    // An out-of-range defaultItem, such as -1, leaves focus wherever WPF puts it.
                    if (defaultItem >= 0 && defaultItem < itemsPanel.Children.Count)
                        Keyboard.Focus(itemsPanel.Children[defaultItem]);
                    // Keep the dialog at the width of the current layout
                    MinWidth = ActualWidth;
                    // With MinWidth and MaxWidth both at the laid-out width, the window can no
                    // longer be resized horizontally, and it cannot grow or shrink on a later
                    // layout.
                    MaxWidth = ActualWidth;
                };
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        private void Select(int i)
        {
            selectedIndex = i;
        }

        private sealed class ChoiceItem
        {
            public string Text { get; set; }

            public ImageSource Image { get; set; }
        }
    }
}

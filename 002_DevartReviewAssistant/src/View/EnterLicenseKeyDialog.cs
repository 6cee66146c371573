/*
 * Written from its only caller, LicensesViewModel (Options, Licenses tab, "Enter license key"): asks
 * for a licence key and hands it to the server through Storage.SetPaidLicense, which decides whether
 * it is valid; the server's answer is shown when it refuses the key.
 */
using System.Windows;
using System.Windows.Controls;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
    public class EnterLicenseKeyDialog : Window
    {
        private readonly TextBox keyTextBox = new TextBox { MinWidth = 300 };

        public EnterLicenseKeyDialog()
        {
            Title = "Enter License Key";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            var okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            okButton.Click += OkButton_Click;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            buttons.Children.Add(okButton);
            buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 });

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new Label { Content = "License key:" });
            panel.Children.Add(keyTextBox);
            panel.Children.Add(buttons);
            Content = panel;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OperationResult result = Storage.Instance.SetPaidLicense(keyTextBox.Text.Trim());
            if (result.IsError)
            {
                MessageWindow.Show(result.GetBriefText(), MessageIconType.Error);
                return;
            }
            DialogResult = true;
        }
    }
}

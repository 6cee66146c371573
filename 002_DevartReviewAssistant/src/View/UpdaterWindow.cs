/*
 * Written from its only caller, Updater.CheckUpdate (a check the user asked for): tells that the
 * check failed (with the error text), that no newer version was found, or that a newer version is
 * out. In the last case the dialog result is true when the user chooses to download it, and the
 * caller then opens the download page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class UpdaterWindow : Window
    {
        public UpdaterWindow()
            : this("No newer version is available.", false)
        {
        }

        public UpdaterWindow(string errorMessage)
            : this("Could not check for updates: " + errorMessage, false)
        {
        }

        public UpdaterWindow(Version version, bool isFallbackCheck)
            : this(string.Format("Version {0} is available. Download it now?", version), true)
        {
        }

        private UpdaterWindow(string message, bool offerDownload)
        {
            Title = "Check for Updates";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            if (offerDownload)
            {
                var downloadButton = new Button { Content = "Download", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
                downloadButton.Click += (sender, e) => DialogResult = true;
                buttons.Children.Add(downloadButton);
            }
            buttons.Children.Add(new Button { Content = offerDownload ? "Cancel" : "OK", IsCancel = true, IsDefault = !offerDownload, MinWidth = 75 });

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}

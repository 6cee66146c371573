// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CustomTableView and PageDataViewer: FloatingContainer.ShowDialogContent, Hidden, FlowDirection;
// FloatingContainerParameters Title/AllowSizing/ShowApplyButton/Icon/ClosedDelegate).
// The container shows its content in an owned, non-modal window with OK/Cancel (and Apply) buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    /// <summary>Called when a dialog container closes: true for OK, false for Cancel, null when closed otherwise.</summary>
    public delegate void DialogClosedDelegate(bool? close);

    /// <summary>How <see cref="FloatingContainer.ShowDialogContent"/> shows its content.</summary>
    public class FloatingContainerParameters
    {
        public string Title { get; set; }

        public bool AllowSizing { get; set; }

        public bool ShowApplyButton { get; set; }

        public ImageSource Icon { get; set; }

        public DialogClosedDelegate ClosedDelegate { get; set; }
    }

    /// <summary>Dialog content that applies its edits when OK or Apply is pressed.</summary>
    internal interface IDialogContent
    {
        void OnApply();
    }

    /// <summary>Holds dialog content with OK/Cancel (and Apply) buttons in a window of its own.</summary>
    public class FloatingContainer : ContentControl
    {
        private Window window;
        private bool? result;

        /// <summary>Raised when the container's window has closed.</summary>
        public event RoutedEventHandler Hidden;

        /// <summary>Shows <paramref name="dialogContent"/> in a window owned by <paramref name="rootElement"/>'s window,
        /// with the theme of <paramref name="owner"/>, and returns at once.</summary>
        public static FloatingContainer ShowDialogContent(FrameworkElement dialogContent, FrameworkElement rootElement, Size size, FloatingContainerParameters parameters, DependencyObject owner)
        {
            parameters = parameters ?? new FloatingContainerParameters();
            var container = new FloatingContainer();
            container.Build(dialogContent, parameters);

            var window = new Window
            {
                Title = parameters.Title ?? string.Empty,
                Width = size.Width,
                Height = size.Height,
                ResizeMode = parameters.AllowSizing ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                ShowInTaskbar = false,
                Content = container
            };
            if (parameters.Icon != null)
                window.Icon = parameters.Icon;
            Window ownerWindow = rootElement == null ? null : Window.GetWindow(rootElement);
            if (ownerWindow != null)
            {
                window.Owner = ownerWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            string themeName = ThemeManager.GetThemeName(owner ?? rootElement ?? (DependencyObject)container);
            if (themeName != null)
                ThemeManager.SetThemeName(window, themeName);

            container.window = window;
            window.Closed += (sender, e) =>
            {
                container.window = null;
                var hidden = container.Hidden;
                if (hidden != null)
                    hidden(container, new RoutedEventArgs());
                if (parameters.ClosedDelegate != null)
                    parameters.ClosedDelegate(container.result);
            };
            window.Show();
            return container;
        }

        private void Build(FrameworkElement dialogContent, FloatingContainerParameters parameters)
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75 };
            ok.Click += (sender, e) =>
            {
                Apply(dialogContent);
                Close(true);
            };
            buttons.Children.Add(ok);
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0) };
            cancel.Click += (sender, e) => Close(false);
            buttons.Children.Add(cancel);
            if (parameters.ShowApplyButton)
            {
                var apply = new Button { Content = "Apply", MinWidth = 75, Margin = new Thickness(6, 0, 0, 0) };
                apply.Click += (sender, e) => Apply(dialogContent);
                buttons.Children.Add(apply);
            }

            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            if (dialogContent != null)
            {
                var parent = dialogContent.Parent as ContentControl;
                if (parent != null)
                    parent.Content = null;
                panel.Children.Add(dialogContent);
            }
            Content = panel;
        }

        private static void Apply(FrameworkElement dialogContent)
        {
            var content = dialogContent as IDialogContent;
            if (content != null)
                content.OnApply();
        }

        private void Close(bool value)
        {
            result = value;
            if (window != null)
                window.Close();
        }
    }
}

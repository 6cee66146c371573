// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 ReportsCore/ReportsControl: SetTheme, GetTheme, GetThemeName, Theme.VS2010/MetropolisDark/MetropolisLight;
// 002 ChooseFilesDialog: SetThemeName).
// The theme name is an inherited attached property; where it is set on a control, the control takes the
// theme's background and foreground.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    /// <summary>A named look.</summary>
    public sealed class Theme
    {
        public static readonly Theme VS2010 = new Theme("VS2010", Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x1E, 0x1E, 0x1E));
        public static readonly Theme MetropolisLight = new Theme("MetropolisLight", Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x33, 0x33, 0x33));
        public static readonly Theme MetropolisDark = new Theme("MetropolisDark", Color.FromRgb(0x2D, 0x2D, 0x30), Color.FromRgb(0xF0, 0xF0, 0xF0));

        // Named by ChooseFilesDialog through SetThemeName.
        private static readonly Theme Office2013Light = new Theme("Office2013Light", Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x44, 0x44, 0x44));

        private static readonly Theme[] Known = { VS2010, MetropolisLight, MetropolisDark, Office2013Light };

        private Theme(string name, Color background, Color foreground)
        {
            Name = name;
            Background = new SolidColorBrush(background);
            Background.Freeze();
            Foreground = new SolidColorBrush(foreground);
            Foreground.Freeze();
        }

        public string Name { get; private set; }

        internal Brush Background { get; private set; }

        internal Brush Foreground { get; private set; }

        internal static Theme Find(string name)
        {
            return Known.FirstOrDefault(t => t.Name == name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Keeps the theme name of an element and of everything inside it.</summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.RegisterAttached(
            "ThemeName", typeof(string), typeof(ThemeManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnThemeNameChanged));

        public static string GetThemeName(DependencyObject d)
        {
            return (string)d.GetValue(ThemeNameProperty);
        }

        public static void SetThemeName(DependencyObject d, string value)
        {
            if (value == null)
                d.ClearValue(ThemeNameProperty);
            else
                d.SetValue(ThemeNameProperty, value);
        }

        public static Theme GetTheme(DependencyObject d)
        {
            return Theme.Find(GetThemeName(d));
        }

        public static void SetTheme(DependencyObject d, Theme theme)
        {
            SetThemeName(d, theme == null ? null : theme.Name);
        }

        private static void OnThemeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only where the theme is set, not on every element that inherits it.
            var control = d as Control;
            if (control == null || d.ReadLocalValue(ThemeNameProperty) == DependencyProperty.UnsetValue)
                return;
            var theme = Theme.Find((string)e.NewValue);
            if (theme == null)
                return;
            control.Background = theme.Background;
            control.Foreground = theme.Foreground;
        }
    }
}

/*
 * Supplies color resources for the views. A value converter scales a color's hue, saturation and
 * luminosity by factors given in the binding parameter. A static scheme of resource keys completes
 * the set. String keys name entries that the Set methods write into a caller-supplied
 * ResourceDictionary with light or dark theme values. Object keys are read from the
 * IResourceManager's VsBrushesStorage through the global service provider on every access.
 * Switching theme means calling the matching main and editor setters again on the same dictionary,
 * which overwrites each entry.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// One-way only: ConvertBack throws NotSupportedException, so this converter cannot serve a
    /// TwoWay or OneWayToSource binding.
    /// </summary>
    public sealed class ColorConverter : IValueConverter
    {
        /// <summary>
        /// Turns the bound value into an HSL color through ColorHelper and multiplies its
        /// components by the comma-separated factors in the parameter, in the order hue,
        /// saturation, luminosity. It returns a new SolidColorBrush. For example, a parameter of
        /// "1,0.5,1.2" keeps the hue, halves the saturation and raises luminosity by a fifth, while
        /// "1,0.5" leaves luminosity as it was.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var hslParameter = parameter as string;
            // Starting from an empty array means a null or non-string parameter leaves every
            // component unscaled.
            var valuesArray = new float[0];
            if (hslParameter != null)
            {
                // Invariant culture makes "0.5" parse the same under any UI culture; a comma
                // cannot act as the decimal separator here because it already separates the
                // factors. A non-numeric entry makes float.Parse throw FormatException, and the
                // conversion fails.
                valuesArray = Array.ConvertAll(hslParameter.Split(','), val => float.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
            }

            var baseHsl = ColorHelper.GetHslColor(value);
            // Each factor applies only if present, so missing trailing factors leave their
            // components untouched, and entries after the third are ignored.
            if (valuesArray.Length > 0)
                baseHsl.Hue *= valuesArray[0];
            if (valuesArray.Length > 1)
                baseHsl.Saturation *= valuesArray[1];
            if (valuesArray.Length > 2)
                baseHsl.Luminosity *= valuesArray[2];

            // Every conversion builds a fresh brush; nothing is cached.
            return new SolidColorBrush(baseHsl.ToColor());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class ColorScheme
    {
        /// <summary>
        /// Static readonly fields are initialized in declaration order, so this prefix must stay
        /// above the keys built from it. Otherwise they would be concatenated while it is still
        /// null and lose the prefix.
        /// </summary>
        public static readonly string ReviewAssistantPrefix = "ReviewAssistant_";
        public static readonly string EnabledButtonColorKey = ReviewAssistantPrefix + "EnabledButtonColor";
        public static readonly string DisabledButtonBackgroundKey = ReviewAssistantPrefix + "DisabledButtonBackground";
        public static readonly string EnabledButtonForegroundKey = ReviewAssistantPrefix + "EnabledButtonForeground";
        public static readonly string DisabledButtonForegroundKey = ReviewAssistantPrefix + "DisabledButtonForeground";
        /// <summary>
        /// ComboBoxWithPlaceholder attaches these two keys with SetResourceReference, which
        /// resolves dynamically, so rewriting them in SetLightEditorColors or SetDarkEditorColors
        /// recolors existing placeholder and typed text.
        /// </summary>
        public static readonly string EnabledEditorForegroundKey = ReviewAssistantPrefix + "EnabledEditorForeground";
        public static readonly string DisabledEditorForegroundKey = ReviewAssistantPrefix + "DisabledEditorForeground";
        public static readonly string NormalTextKey = ReviewAssistantPrefix + "NormalText";
        public static readonly string GrayTextKey = ReviewAssistantPrefix + "GrayText";
        public static readonly string PaleTextKey = ReviewAssistantPrefix + "PaleText";
        public static readonly string SelectionActiveTextKey = ReviewAssistantPrefix + "SelectionActiveText";
        public static readonly string SelectionInactiveTextKey = ReviewAssistantPrefix + "SelectionInactiveText";
        public static readonly string SelectionActiveBackgroundKey = ReviewAssistantPrefix + "SelectionActiveBackground";
        public static readonly string SelectionInactiveBackgroundKey = ReviewAssistantPrefix + "SelectionInactiveBackground";
        public static readonly string InfoLabelForegroundKey = ReviewAssistantPrefix + "InfoLabelForeground";
        public static readonly string AlternativeBackgroundKey = ReviewAssistantPrefix + "AlternativeBackground";
        public static readonly string OptionsListBoxItemSelectedForegroundKey = ReviewAssistantPrefix + "OptionsListBoxItemSelectedForeground";
        public static readonly string FocusedBorderBrushKey = ReviewAssistantPrefix + "FocusedBorderBrush";
        public static readonly string MatchCaseKey = ReviewAssistantPrefix + "MatchCase";

        /// <summary>
        /// Each object key calls GlobalServiceProvider.GetService on every read and is never
        /// cached. Its value is whatever VsBrushesStorage returns at that moment, so it depends on
        /// the resource manager service being available when read.
        /// </summary>
        public static object MainBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.MainBackgroundKey;

        /// <summary>
        /// An alias: the editor background and the combo box background always resolve to the same
        /// key.
        /// </summary>
        public static object EditorBackgroundKey => ComboBoxBackgroundKey;

        public static object ComboBoxBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxBackgroundKey;

        public static object ComboBoxMouseDownBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxMouseDownBorderKey;

        public static object ComboBoxDisabledBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxDisabledBackgroundKey;

        public static object ComboBoxGlyphKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxGlyphKey;

        public static object ComboBoxDisabledBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxDisabledBorderKey;

        public static object ComboBoxMouseOverBackgroundGradientKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxMouseOverBackgroundGradientKey;

        public static object ComboBoxMouseOverBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxMouseOverBorderKey;

        public static object ComboBoxMouseDownBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxMouseDownBackgroundKey;

        public static object BoardBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.BoardBackgroundKey;

        public static object OptionsPanelBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsPanelBackgroundKey;

        public static object ComboBoxBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ComboBoxBorderKey;

        public static object OptionsBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsBackgroundKey;

        public static object SubItemsBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.SubItemsBorderKey;

        public static object OptionsTabItemBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemBackgroundKey;

        public static object OptionsTabItemForegroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemForegroundKey;

        public static object OptionsTabItemMouseOverBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemMouseOverBackgroundKey;

        public static object OptionsTabItemMouseOverForegroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemMouseOverForegroundKey;

        public static object OptionsTabItemSelectedBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemSelectedBackgroundKey;

        public static object OptionsTabItemSelectedForegroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsTabItemSelectedForegroundKey;

        public static object OptionsListBoxItemMouseOverBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsListBoxItemMouseOverBackgroundKey;

        public static object OptionsListBoxItemMouseOverBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsListBoxItemMouseOverBorderKey;

        public static object OptionsListBoxItemSelectedBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsListBoxItemSelectedBackgroundKey;

        public static object ToolbarBackgroundKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ToolbarBackgroundKey;

        public static object OptionsListBoxItemSelectedBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.OptionsListBoxItemSelectedBorderKey;

        public static object ToolWindowTextKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ToolWindowTextKey;

        public static object BarTextKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.BarTextKey;

        public static object SelectedListItemTextKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.SelectedListItemTextKey;

        /// <summary>
        /// Aliases the string NormalTextKey rather than a storage key, so list item text follows
        /// the normal text brush that SetLightMainColors or SetDarkMainColors writes.
        /// </summary>
        public static object ListItemTextKey => NormalTextKey;

        public static object ControlLinkTextKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.ControlLinkTextKey;

        public static object CommandBarMouseDownBackgroundGradientKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMouseDownBackgroundGradientKey;

        /// <summary>
        /// Reads BarTextKey, the same storage key as the BarTextKey property, so active command bar
        /// text and bar text share one resource.
        /// </summary>
        public static object CommandBarTextActiveKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.BarTextKey;

        public static object CommandBarBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarBorderKey;

        public static object CommandBarTextHoverKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarTextHoverKey;

        public static object CommandBarMenuBackgroundGradientKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMenuBackgroundGradientKey;

        public static object CommandBarMenuBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMenuBorderKey;

        public static object CommandBarMenuSeparatorKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMenuSeparatorKey;

        public static object CommandBarTextInactiveKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarTextInactiveKey;

        public static object CommandBarHoverOverSelectedIconBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarHoverOverSelectedIconBorderKey;

        public static object CommandBarHoverOverSelectedIconKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarHoverOverSelectedIconKey;

        public static object CommandBarToolBarSeparatorKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarToolBarSeparatorKey;

        public static object CommandBarMouseDownBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMouseDownBorderKey;

        public static object CommandBarMouseOverBackgroundGradientKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMouseOverBackgroundGradientKey;

        public static object CommandBarMouseOverBackgroundBeginKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarMouseOverBackgroundBeginKey;

        public static object CommandBarSelectedBorderKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarSelectedBorderKey;

        public static object CommandBarSelectedKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.CommandBarSelectedKey;

        /// <summary>
        /// Expression-bodied, so every access parses the string and creates a new brush; two reads
        /// give two distinct instances.
        /// </summary>
        private static SolidColorBrush LightThemeNormalTextBrush => GetSolidBrushFromString("#1D1D1D");

        private static SolidColorBrush DarkThemeNormalTextBrush => GetSolidBrushFromString("#CCCCCC");

        public static object MenuTextKey => Common.GlobalServiceProvider.GetService<IResourceManager>().VsBrushesStorage.MenuTextKey;

        /// <summary>
        /// Writes the light theme's values for the same fourteen keys that SetDarkMainColors
        /// writes. Editor foregrounds and the options list selected foreground are left to their
        /// own setters.
        /// </summary>
        public static void SetLightMainColors(ResourceDictionary resourceDictionary)
        {
            // The enabled button color depends on the resource suffix reported by the resource
            // manager, with one value above 10 and another otherwise. Unlike most other entries it
            // is stored as a Color, not a brush, so it only fits properties that expect a Color.
            if (Common.GlobalServiceProvider.GetService<IResourceManager>().GetResourcesSuffix() > 10)
            {
                resourceDictionary[EnabledButtonColorKey] = GetColorFromString("#c3c3c3");
            }
            else
                resourceDictionary[EnabledButtonColorKey] = GetColorFromString("#BDBDBF");

            resourceDictionary[DisabledButtonBackgroundKey] = GetSolidBrushFromString("#DDDDF3");
            // Button foreground and selection-active text reuse the dark theme's text brush in
            // both themes, so these two entries do not change between light and dark.
            resourceDictionary[EnabledButtonForegroundKey] = DarkThemeNormalTextBrush;
            resourceDictionary[DisabledButtonForegroundKey] = Brushes.Gray;
            resourceDictionary[InfoLabelForegroundKey] = GetSolidBrushFromString("#FF007ACC");
            resourceDictionary[AlternativeBackgroundKey] = GetSolidBrushFromString("#ffffff");
            resourceDictionary[NormalTextKey] = LightThemeNormalTextBrush;
            // Color.FromRgb yields fully opaque colors with alpha 255.
            resourceDictionary[GrayTextKey] = GetSolidBrushFromColor(Color.FromRgb(113, 113, 113));
            resourceDictionary[PaleTextKey] = GetSolidBrushFromColor(Color.FromRgb(164, 164, 164));
            resourceDictionary[FocusedBorderBrushKey] = GetSolidBrushFromString("#007ACC");
            resourceDictionary[SelectionActiveTextKey] = DarkThemeNormalTextBrush;
            resourceDictionary[SelectionInactiveTextKey] = LightThemeNormalTextBrush;
            // The selection-active background is identical in both themes; only the inactive
            // selection background differs.
            resourceDictionary[SelectionActiveBackgroundKey] = GetSolidBrushFromColor(Color.FromRgb(0x33, 0x99, 0xFF));
            resourceDictionary[SelectionInactiveBackgroundKey] = GetSolidBrushFromColor(Color.FromRgb(204, 206, 219));
        }

        /// <summary>
        /// Writes only the two editor foreground keys, which the main setters never touch, so a
        /// full theme switch needs both the main and the editor call.
        /// </summary>
        public static void SetLightEditorColors(ResourceDictionary resourceDictionary)
        {
            resourceDictionary[EnabledEditorForegroundKey] = LightThemeNormalTextBrush;
            resourceDictionary[DisabledEditorForegroundKey] = Brushes.Gray;
        }

        /// <summary>
        /// Writes the dark theme's values for the same fourteen keys as SetLightMainColors.
        /// </summary>
        public static void SetDarkMainColors(ResourceDictionary resourceDictionary)
        {
            resourceDictionary[EnabledButtonColorKey] = GetColorFromString("#4D4D4D");
            resourceDictionary[DisabledButtonBackgroundKey] = GetSolidBrushFromString("#252526");
            resourceDictionary[EnabledButtonForegroundKey] = DarkThemeNormalTextBrush;
            resourceDictionary[DisabledButtonForegroundKey] = GetSolidBrushFromString("#7D7D7D");
            resourceDictionary[InfoLabelForegroundKey] = GetSolidBrushFromString("#FF007ACC");
            resourceDictionary[AlternativeBackgroundKey] = GetSolidBrushFromString("#252526");
            resourceDictionary[NormalTextKey] = DarkThemeNormalTextBrush;
            resourceDictionary[GrayTextKey] = GetSolidBrushFromColor(Color.FromRgb(153, 153, 153));
            resourceDictionary[PaleTextKey] = GetSolidBrushFromColor(Color.FromRgb(91, 91, 91));
            resourceDictionary[FocusedBorderBrushKey] = GetSolidBrushFromString("#007ACC");
            resourceDictionary[SelectionActiveTextKey] = DarkThemeNormalTextBrush;
            resourceDictionary[SelectionInactiveTextKey] = DarkThemeNormalTextBrush;
            resourceDictionary[SelectionActiveBackgroundKey] = GetSolidBrushFromColor(Color.FromRgb(0x33, 0x99, 0xFF));
            resourceDictionary[SelectionInactiveBackgroundKey] = GetSolidBrushFromColor(Color.FromRgb(63, 63, 70));
        }

        public static void SetDarkEditorColors(ResourceDictionary resourceDictionary)
        {
            resourceDictionary[EnabledEditorForegroundKey] = DarkThemeNormalTextBrush;
            resourceDictionary[DisabledEditorForegroundKey] = Brushes.Gray;
        }

        /// <summary>
        /// Stores White for a dark theme and Black otherwise, as shared Brushes instances rather
        /// than new brushes.
        /// </summary>
        public static void SetOptionsListBoxItemSelectedForeground(ResourceDictionary resourceDictionary, bool isDark)
        {
            resourceDictionary[OptionsListBoxItemSelectedForegroundKey] = isDark ? Brushes.White : Brushes.Black;
        }

        /// <summary>
        /// Converts a color string to HSL and adjusts it by theme. Dark with invert mirrors
        /// luminosity and doubles saturation. Dark without invert brightens by 5% and reduces
        /// saturation to three quarters. Light with invert mirrors luminosity around 1.1 and
        /// doubles saturation. Light without invert returns the color unchanged.
        /// </summary>
        private static SolidColorBrush GetFadedFromStringSolidColorBrush(string colorString, bool isDark, bool invert)
        {
            var color = new HslColor(GetColorFromString(colorString));
            if (isDark)
            {
                if (invert)
                {
                    // For example, luminosity 0.2 becomes 0.8, and saturation 0.3 becomes 0.6.
                    color.Luminosity = 1 - color.Luminosity;
                    color.Saturation = color.Saturation * 2;
                }
                else
                {
                    // For example, luminosity 0.4 becomes 0.42, and saturation 0.4 becomes 0.3.
                    color.Luminosity = color.Luminosity * 1.05f;
                    color.Saturation = color.Saturation * 0.75f;
                }
            }
            else
            {
                if (invert)
                {
                    // Mirroring around 1.1 instead of 1 makes a luminosity of 0.2 come out as 0.9
                    // rather than 0.8.
                    color.Luminosity = 1.1f - color.Luminosity;
                    color.Saturation = color.Saturation * 2;
                }
            }

            return new SolidColorBrush(color.ToColor());
        }

        /// <summary>
        /// Parses the string and wraps it in a new brush; each call returns a separate instance.
        /// </summary>
        private static SolidColorBrush GetSolidBrushFromString(string colorString)
        {
            return GetSolidBrushFromColor(GetColorFromString(colorString));
        }

        private static SolidColorBrush GetSolidBrushFromColor(Color color)
        {
            return new SolidColorBrush(color);
        }

        private static Color GetColorFromString(string colorString)
        {
            // Fully qualified because the ColorConverter class declared in this namespace would
            // otherwise be found before the imported WPF type. An unparsable string makes
            // ConvertFromString throw, so every literal in this class must be a valid color
            // string.
            return (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorString);
        }
    }
}

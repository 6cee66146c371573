// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer: column.EditSettings = TextEditSettings { TextWrapping, DisplayTextConverter };
// the filter editor's CustomEditSettings = ComboBoxEditSettings { IsTextEditable, ApplyItemTemplateToSelectedItem,
// ItemsSource, ItemTemplate }).
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>How a grid cell or filter value is shown and edited.</summary>
    public abstract class BaseEditSettings
    {
    }

    /// <summary>Text cells: wrapping and the converter that makes the shown text from the value.</summary>
    public class TextEditSettings : BaseEditSettings
    {
        public TextEditSettings()
        {
            TextWrapping = TextWrapping.NoWrap;
        }

        public TextWrapping TextWrapping { get; set; }

        public IValueConverter DisplayTextConverter { get; set; }
    }

    /// <summary>A value picked from a list.</summary>
    public class ComboBoxEditSettings : BaseEditSettings
    {
        public ComboBoxEditSettings()
        {
            IsTextEditable = true;
        }

        public bool IsTextEditable { get; set; }

        /// <summary>Show the selected item with <see cref="ItemTemplate"/> too.</summary>
        public bool ApplyItemTemplateToSelectedItem { get; set; }

        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }
}

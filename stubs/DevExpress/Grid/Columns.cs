// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer: GridColumn FieldName/FieldType/EditSettings/SortMode/DisplayTemplate/EditTemplate/
// GroupValueTemplate/CellTemplate/PrintCellStyle/ColumnFilterMode/GroupInterval/ReadOnly/IsGrouped/GroupIndex/
// VisibleIndex/Visible/Width; 002 ChooseFilesDialog: TreeListColumn FieldName/BestFitArea/BestFitMode/MinWidth/View).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraGrid;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Which parts of a column its best width is measured from.</summary>
    [Flags]
    public enum BestFitArea
    {
        None = 0,
        Rows = 2
    }

    /// <summary>Which rows a column's best width is measured from.</summary>
    public enum BestFitMode
    {
        Default,
        Smart
    }

    /// <summary>What a column's filter drop-down compares: the values or the shown text.</summary>
    public enum ColumnFilterMode
    {
        Value,
        DisplayText
    }

    /// <summary>A column control that owns columns.</summary>
    internal interface IColumnOwner
    {
        DataViewBase OwnerView { get; }

        void OnColumnChanged(ColumnBase column, DependencyProperty property);
    }

    /// <summary>A column of a grid or tree list: the field it shows and how.</summary>
    public abstract class ColumnBase : DependencyObject
    {
        public static readonly DependencyProperty FieldNameProperty = Register("FieldName", typeof(string), null);
        public static readonly DependencyProperty FieldTypeProperty = Register("FieldType", typeof(Type), null);
        public static readonly DependencyProperty WidthProperty = Register("Width", typeof(double), double.NaN);
        public static readonly DependencyProperty MinWidthProperty = Register("MinWidth", typeof(double), 0d);
        public static readonly DependencyProperty VisibleProperty = Register("Visible", typeof(bool), true);
        public static readonly DependencyProperty VisibleIndexProperty = Register("VisibleIndex", typeof(int), -1);
        public static readonly DependencyProperty ReadOnlyProperty = Register("ReadOnly", typeof(bool), false);
        public static readonly DependencyProperty BestFitAreaProperty = Register("BestFitArea", typeof(BestFitArea), BestFitArea.None);
        public static readonly DependencyProperty BestFitModeProperty = Register("BestFitMode", typeof(BestFitMode), BestFitMode.Default);
        public static readonly DependencyProperty EditSettingsProperty = Register("EditSettings", typeof(BaseEditSettings), null);
        public static readonly DependencyProperty DisplayTemplateProperty = Register("DisplayTemplate", typeof(ControlTemplate), null);
        public static readonly DependencyProperty EditTemplateProperty = Register("EditTemplate", typeof(ControlTemplate), null);
        public static readonly DependencyProperty CellTemplateProperty = Register("CellTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty SortModeProperty = Register("SortMode", typeof(ColumnSortMode), ColumnSortMode.Default);
        public static readonly DependencyProperty ColumnFilterModeProperty = Register("ColumnFilterMode", typeof(ColumnFilterMode), ColumnFilterMode.Value);
        public static readonly DependencyProperty PrintCellStyleProperty = Register("PrintCellStyle", typeof(Style), null);

        internal IColumnOwner Owner { get; set; }

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        /// <summary>The type of the field's values.</summary>
        public Type FieldType
        {
            get { return (Type)GetValue(FieldTypeProperty); }
            set { SetValue(FieldTypeProperty, value); }
        }

        /// <summary>Width in pixels (NaN: sized to the content; a share of the width when the view fits columns to it).</summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>Position among the shown columns (columns are shown in this order).</summary>
        public int VisibleIndex
        {
            get { return (int)GetValue(VisibleIndexProperty); }
            set { SetValue(VisibleIndexProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public BestFitArea BestFitArea
        {
            get { return (BestFitArea)GetValue(BestFitAreaProperty); }
            set { SetValue(BestFitAreaProperty, value); }
        }

        public BestFitMode BestFitMode
        {
            get { return (BestFitMode)GetValue(BestFitModeProperty); }
            set { SetValue(BestFitModeProperty, value); }
        }

        /// <summary>How cells show their value (TextEditSettings: wrapping and display text converter).</summary>
        public BaseEditSettings EditSettings
        {
            get { return (BaseEditSettings)GetValue(EditSettingsProperty); }
            set { SetValue(EditSettingsProperty, value); }
        }

        /// <summary>Template of a shown cell; its DataContext is a <see cref="GridCellData"/>.</summary>
        public ControlTemplate DisplayTemplate
        {
            get { return (ControlTemplate)GetValue(DisplayTemplateProperty); }
            set { SetValue(DisplayTemplateProperty, value); }
        }

        /// <summary>Template of a cell being edited (the stand-in grid doesn't edit cells).</summary>
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }

        /// <summary>Template of a cell's content; its content is a <see cref="GridCellData"/>.</summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public ColumnSortMode SortMode
        {
            get { return (ColumnSortMode)GetValue(SortModeProperty); }
            set { SetValue(SortModeProperty, value); }
        }

        public ColumnFilterMode ColumnFilterMode
        {
            get { return (ColumnFilterMode)GetValue(ColumnFilterModeProperty); }
            set { SetValue(ColumnFilterModeProperty, value); }
        }

        /// <summary>Style of the printed cell (the stand-in prints cells as text).</summary>
        public Style PrintCellStyle
        {
            get { return (Style)GetValue(PrintCellStyleProperty); }
            set { SetValue(PrintCellStyleProperty, value); }
        }

        /// <summary>The view of the control that holds the column.</summary>
        public DataViewBase View
        {
            get { return Owner == null ? null : Owner.OwnerView; }
        }

        /// <summary>The text a cell shows for <paramref name="value"/>.</summary>
        internal string GetDisplayText(object value)
        {
            if (value == DBNull.Value)
                value = null;
            var textSettings = EditSettings as TextEditSettings;
            if (textSettings != null && textSettings.DisplayTextConverter != null)
                value = textSettings.DisplayTextConverter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal TextWrapping TextWrapping
        {
            get
            {
                var textSettings = EditSettings as TextEditSettings;
                return textSettings == null ? TextWrapping.NoWrap : textSettings.TextWrapping;
            }
        }

        internal static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(ColumnBase), new PropertyMetadata(defaultValue, OnPropertyChanged));
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (ColumnBase)d;
            if (column.Owner != null)
                column.Owner.OnColumnChanged(column, e.Property);
        }
    }

    /// <summary>A column of a <see cref="GridControl"/>.</summary>
    public class GridColumn : ColumnBase
    {
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register(
            "GroupIndex", typeof(int), typeof(GridColumn), new PropertyMetadata(-1, OnGridPropertyChanged));

        public static readonly DependencyProperty GroupIntervalProperty = DependencyProperty.Register(
            "GroupInterval", typeof(ColumnGroupInterval), typeof(GridColumn), new PropertyMetadata(ColumnGroupInterval.Default, OnGridPropertyChanged));

        public static readonly DependencyProperty GroupValueTemplateProperty = DependencyProperty.Register(
            "GroupValueTemplate", typeof(DataTemplate), typeof(GridColumn), new PropertyMetadata(null, OnGridPropertyChanged));

        /// <summary>Position among the grouping columns, -1 when the rows aren't grouped by this column.</summary>
        public int GroupIndex
        {
            get { return (int)GetValue(GroupIndexProperty); }
            set { SetValue(GroupIndexProperty, value); }
        }

        public bool IsGrouped
        {
            get { return GroupIndex >= 0; }
        }

        public ColumnGroupInterval GroupInterval
        {
            get { return (ColumnGroupInterval)GetValue(GroupIntervalProperty); }
            set { SetValue(GroupIntervalProperty, value); }
        }

        /// <summary>Template of the value in a group row; its content is a <see cref="GridCellData"/>.</summary>
        public DataTemplate GroupValueTemplate
        {
            get { return (DataTemplate)GetValue(GroupValueTemplateProperty); }
            set { SetValue(GroupValueTemplateProperty, value); }
        }

        internal DevExpress.Data.ColumnSortOrder SortOrder { get; set; }

        internal int SortIndex { get; set; }

        private static void OnGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridColumn)d;
            if (column.Owner != null)
                column.Owner.OnColumnChanged(column, e.Property);
        }
    }

    /// <summary>A column of a <see cref="TreeListControl"/>.</summary>
    public class TreeListColumn : ColumnBase
    {
    }

    /// <summary>The columns of a grid; also found by field name.</summary>
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        protected override void ClearItems()
        {
            foreach (var column in this)
                column.Owner = null;
            base.ClearItems();
        }

        /// <summary>The column that shows <paramref name="fieldName"/>, or null.</summary>
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    public class TreeListColumnCollection : ObservableCollection<TreeListColumn>
    {
    }

    /// <summary>What a cell template sees: the cell's value, its row and column, and the shown text.</summary>
    public class GridCellData
    {
        internal GridCellData(object value, object row, ColumnBase column, string displayText)
        {
            Value = value;
            Row = row;
            Column = column;
            DisplayText = displayText;
        }

        public object Value { get; private set; }

        public object Row { get; private set; }

        public ColumnBase Column { get; private set; }

        public string DisplayText { get; private set; }
    }
}

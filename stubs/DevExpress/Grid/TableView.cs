// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 ReportsControl/GridDataViewer/CustomTableView: TableView ShowTotalSummary/VerticalScrollbarVisibility/
// ShowIndicator/ShowGroupPanel/AutoWidth/CalcColumnBestFitWidth, printed through PrintableControlLink).
// The view shows the grid's rows in a WPF DataGrid: header clicks sort, the header's context menu groups,
// hides, filters and opens the column chooser and filter editor; group rows show the group summaries and a
// panel under the rows shows the total summaries.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.XtraPrinting.Native;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Shows a grid's rows as a table.</summary>
    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty ShowTotalSummaryProperty = DependencyProperty.Register(
            "ShowTotalSummary", typeof(bool), typeof(TableView), new PropertyMetadata(false, OnTableLayoutChanged));

        public static readonly DependencyProperty VerticalScrollbarVisibilityProperty = DependencyProperty.Register(
            "VerticalScrollbarVisibility", typeof(ScrollBarVisibility), typeof(TableView), new PropertyMetadata(ScrollBarVisibility.Auto, OnTableLayoutChanged));

        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(
            "ShowGroupPanel", typeof(bool), typeof(TableView), new PropertyMetadata(true, OnTableLayoutChanged));

        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register(
            "AutoWidth", typeof(bool), typeof(TableView), new PropertyMetadata(false, OnTableLayoutChanged));

        private readonly DockPanel root = new DockPanel();
        private readonly DataGrid dataGrid;
        private readonly WrapPanel groupPanel = new WrapPanel { Margin = new Thickness(2) };
        private readonly DockPanel summaryPanel = new DockPanel { Margin = new Thickness(4, 2, 4, 2) };
        private readonly TextBlock leftSummary = new TextBlock();
        private readonly TextBlock rightSummary = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        private ListCollectionView rowsView;
        private bool updatingColumns;

        public TableView()
        {
            dataGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = true,
                CanUserResizeColumns = true,
                CanUserSortColumns = true,
                SelectionMode = DataGridSelectionMode.Extended,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
            };
            dataGrid.Sorting += OnSorting;
            dataGrid.ColumnReordered += OnColumnReordered;
            dataGrid.PreviewMouseRightButtonUp += OnPreviewMouseRightButtonUp;
            dataGrid.GroupStyle.Add(CreateGroupStyle());

            DockPanel.SetDock(groupPanel, Dock.Top);
            DockPanel.SetDock(summaryPanel, Dock.Bottom);
            DockPanel.SetDock(rightSummary, Dock.Right);
            summaryPanel.Children.Add(rightSummary);
            summaryPanel.Children.Add(leftSummary);
            root.Children.Add(groupPanel);
            root.Children.Add(summaryPanel);
            root.Children.Add(dataGrid);
            OnLayoutChanged();
        }

        /// <summary>Show the total summaries under the rows.</summary>
        public bool ShowTotalSummary
        {
            get { return (bool)GetValue(ShowTotalSummaryProperty); }
            set { SetValue(ShowTotalSummaryProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollbarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollbarVisibilityProperty); }
            set { SetValue(VerticalScrollbarVisibilityProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }

        /// <summary>Fit the columns to the view's width (column widths are shares of it then).</summary>
        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        internal override FrameworkElement Root
        {
            get { return root; }
        }

        /// <summary>The width that shows the column's header and the text of every shown row.</summary>
        public double CalcColumnBestFitWidth(ColumnBase column)
        {
            if (column == null)
                return 0;
            double width = MeasureText(column.FieldName) + 24;
            var grid = Grid;
            if (grid != null)
                foreach (var row in grid.Rows.Take(2000))
                    width = Math.Max(width, MeasureText(column.GetDisplayText(GridControl.GetCellValue(row, column.FieldName))) + 12);
            return Math.Ceiling(Math.Max(width, column.MinWidth));
        }

        internal override void OnLayoutChanged()
        {
            if (dataGrid == null)
                return;
            dataGrid.VerticalScrollBarVisibility = VerticalScrollbarVisibility;
            dataGrid.HeadersVisibility = (ShowColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None)
                                       | (ShowIndicator ? DataGridHeadersVisibility.Row : DataGridHeadersVisibility.None);
            groupPanel.Visibility = ShowGroupPanel ? Visibility.Visible : Visibility.Collapsed;
            UpdateColumnWidths();
            UpdateSummaryPanel();
        }

        internal override void OnColumnsChanged()
        {
            var grid = Grid;
            var shown = GetShownColumns();
            UpdateVisibleColumns(shown.Cast<ColumnBase>().ToList());
            if (updatingColumns || grid == null)
                return;
            updatingColumns = true;
            try
            {
                dataGrid.Columns.Clear();
                foreach (var column in shown.Concat(grid.Columns.Where(c => !c.IsGrouped && !c.Visible)))
                {
                    dataGrid.Columns.Add(new GridDataColumn(column)
                    {
                        Header = column.FieldName,
                        Visibility = column.Visible ? Visibility.Visible : Visibility.Collapsed,
                        MinWidth = Math.Max(20, column.MinWidth),
                        SortDirection = column.SortOrder == ColumnSortOrder.Ascending ? ListSortDirection.Ascending : column.SortOrder == ColumnSortOrder.Descending ? ListSortDirection.Descending : (ListSortDirection?)null
                    });
                }
                UpdateColumnWidths();
            }
            finally
            {
                updatingColumns = false;
            }
        }

        internal override void OnDataChanged()
        {
            var grid = Grid;
            if (grid == null)
            {
                dataGrid.ItemsSource = null;
                return;
            }
            rowsView = new ListCollectionView((System.Collections.IList)grid.Rows);
            foreach (var column in grid.GroupedColumns)
                rowsView.GroupDescriptions.Add(new ColumnGroupDescription(column));
            dataGrid.ItemsSource = rowsView;
            UpdateGroupPanel();
            UpdateSummaryPanel();
        }

        /// <summary>The printed form of the grid: header, group rows, data rows and total summaries.</summary>
        internal PrintedDocument CreatePrintDocument(string title)
        {
            var document = new PrintedDocument { Title = title };
            var grid = Grid;
            if (grid == null)
                return document;
            const float indent = 20;
            var columns = GetShownColumns();
            int levels = grid.GroupedColumns.Count;
            var widths = columns.Select(c => (float)((double.IsNaN(c.Width) ? CalcColumnBestFitWidth(c) : c.Width) * 100 / 96)).ToList();
            float total = widths.Sum() + levels * indent;
            float scale = total > document.ContentWidth ? document.ContentWidth / total : 1;
            widths = widths.Select(w => w * scale).ToList();

            if (!string.IsNullOrEmpty(title))
                document.Blocks.Add(Block(new PrintItem { Text = title, Width = document.ContentWidth, Bold = true, FontSize = 14, PaddingBottom = 10 }));
            document.Blocks.Add(RowBlock(columns, widths, levels * indent * scale, c => c.FieldName, true));
            PrintGroups(document, grid, grid.Groups, columns, widths, indent * scale, levels * indent * scale);
            if (grid.Groups.Count == 0)
                foreach (var row in grid.Rows)
                    document.Blocks.Add(RowBlock(columns, widths, 0, c => c.GetDisplayText(GridControl.GetCellValue(row, c.FieldName)), false));
            string summaries = string.Join("   ", grid.TotalSummary.Select(item => (string.IsNullOrEmpty(item.FieldName) ? string.Empty : item.FieldName + ": ") + item.Format(grid.GetTotalSummaryValue(item))));
            if (summaries.Length > 0)
                document.Blocks.Add(Block(new PrintItem { Text = summaries, Width = document.ContentWidth, Bold = true, PaddingTop = 6 }));
            return document;
        }

        private void PrintGroups(PrintedDocument document, GridControl grid, IEnumerable<GridGroup> groups, IList<GridColumn> columns, IList<float> widths, float indent, float rowIndent)
        {
            foreach (var group in groups)
            {
                float x = group.Level * indent;
                document.Blocks.Add(Block(new PrintItem { X = x, Width = document.ContentWidth - x, Text = GetGroupText(group), Bold = true, PaddingTop = 2, PaddingBottom = 2 }));
                if (group.Groups.Count > 0)
                    PrintGroups(document, grid, group.Groups, columns, widths, indent, rowIndent);
                else
                    foreach (var row in group.Rows)
                        document.Blocks.Add(RowBlock(columns, widths, rowIndent, c => c.GetDisplayText(GridControl.GetCellValue(row, c.FieldName)), false));
            }
        }

        private static PrintBlock Block(PrintItem item)
        {
            var block = new PrintBlock();
            var line = new PrintLine();
            line.Items.Add(item);
            block.Lines.Add(line);
            return block;
        }

        private static PrintBlock RowBlock(IList<GridColumn> columns, IList<float> widths, float x, Func<GridColumn, string> text, bool bold)
        {
            var block = new PrintBlock();
            var line = new PrintLine();
            for (int i = 0; i < columns.Count; i++)
            {
                line.Items.Add(new PrintItem { X = x, Width = widths[i], Text = text(columns[i]), Bold = bold, Wrap = columns[i].TextWrapping != TextWrapping.NoWrap || bold, PaddingLeft = 2, PaddingRight = 2, PaddingTop = 1, PaddingBottom = 1 });
                x += widths[i];
            }
            block.Lines.Add(line);
            return block;
        }


        /// <summary>The shown columns in their order.</summary>
        private IList<GridColumn> GetShownColumns()
        {
            var grid = Grid;
            if (grid == null)
                return new List<GridColumn>();
            return grid.Columns.Select((c, i) => new { Column = c, Index = i })
                       .Where(x => x.Column.Visible && !x.Column.IsGrouped)
                       .OrderBy(x => x.Column.VisibleIndex < 0 ? int.MaxValue : x.Column.VisibleIndex).ThenBy(x => x.Index)
                       .Select(x => x.Column).ToList();
        }

        private void UpdateColumnWidths()
        {
            foreach (GridDataColumn dataColumn in dataGrid.Columns.OfType<GridDataColumn>())
            {
                double width = dataColumn.Column.Width;
                if (AutoWidth)
                    dataColumn.Width = new DataGridLength(double.IsNaN(width) || width <= 0 ? 1 : width, DataGridLengthUnitType.Star);
                else
                    dataColumn.Width = double.IsNaN(width) ? DataGridLength.Auto : new DataGridLength(width);
            }
        }

        private void UpdateGroupPanel()
        {
            groupPanel.Children.Clear();
            var grid = Grid;
            var grouped = grid == null ? new List<GridColumn>() : grid.GroupedColumns;
            if (grouped.Count == 0)
            {
                groupPanel.Children.Add(new TextBlock { Text = "Right-click a column header to group by that column", Foreground = SystemColors.GrayTextBrush, Margin = new Thickness(2) });
                return;
            }
            foreach (var column in grouped)
            {
                var button = new Button { Content = column.FieldName + "  \u00D7", Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0), ToolTip = "Ungroup" };
                string fieldName = column.FieldName;
                button.Click += (sender, e) => grid.UngroupBy(fieldName);
                groupPanel.Children.Add(button);
            }
        }

        private void UpdateSummaryPanel()
        {
            var grid = Grid;
            if (grid == null)
            {
                summaryPanel.Visibility = Visibility.Collapsed;
                return;
            }
            leftSummary.Text = ShowTotalSummary
                ? string.Join("   ", grid.TotalSummary.Where(i => i.Alignment == GridSummaryItemAlignment.Default).Select(i => i.FieldName + ": " + i.Format(grid.GetTotalSummaryValue(i))))
                : string.Empty;
            rightSummary.Text = ShowFixedTotalSummary
                ? string.Join("   ", grid.TotalSummary.Where(i => i.Alignment == GridSummaryItemAlignment.Right).Select(i => i.Format(grid.GetTotalSummaryValue(i))))
                : string.Empty;
            summaryPanel.Visibility = leftSummary.Text.Length > 0 || rightSummary.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private GroupStyle CreateGroupStyle()
        {
            var expander = new FrameworkElementFactory(typeof(Expander));
            expander.SetValue(Expander.IsExpandedProperty, true);
            expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding { Converter = new GroupHeaderConverter(this) });
            expander.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var style = new Style(typeof(GroupItem));
            style.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = expander }));
            return new GroupStyle { ContainerStyle = style };
        }

        /// <summary>"Field: value (summaries)" of a group row.</summary>
        internal string GetGroupText(GridGroup group)
        {
            var grid = Grid;
            string text = group.Column.FieldName + ": " + grid.GetGroupDisplayText(group.Column, group.Value);
            string summaries = string.Join(", ", grid.GroupSummary.Select(item =>
            {
                object value;
                group.SummaryValues.TryGetValue(item, out value);
                return item.Format(value);
            }));
            return summaries.Length == 0 ? text : text + " (" + summaries + ")";
        }

        /// <summary>The model group shown by a CollectionViewGroup: the same position in the same-ordered trees.</summary>
        private GridGroup FindGroup(CollectionViewGroup target)
        {
            if (rowsView == null || rowsView.Groups == null || Grid == null)
                return null;
            return FindGroup(rowsView.Groups.OfType<CollectionViewGroup>().ToList(), Grid.Groups, target);
        }

        private static GridGroup FindGroup(IList<CollectionViewGroup> viewGroups, IList<GridGroup> groups, CollectionViewGroup target)
        {
            for (int i = 0; i < viewGroups.Count && i < groups.Count; i++)
            {
                if (viewGroups[i] == target)
                    return groups[i];
                if (!viewGroups[i].IsBottomLevel)
                {
                    var found = FindGroup(viewGroups[i].Items.OfType<CollectionViewGroup>().ToList(), groups[i].Groups, target);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private double MeasureText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            var typeface = new Typeface(dataGrid.FontFamily, dataGrid.FontStyle, dataGrid.FontWeight, dataGrid.FontStretch);
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, dataGrid.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            var dataColumn = e.Column as GridDataColumn;
            var grid = Grid;
            if (dataColumn == null || grid == null)
                return;
            var column = dataColumn.Column;
            var order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                foreach (var other in grid.Columns.Where(c => c != column && c.SortOrder != ColumnSortOrder.None).ToList())
                    grid.SortBy(other, ColumnSortOrder.None);
            grid.SortBy(column, order);
        }

        private void OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            updatingColumns = true;
            try
            {
                int index = 0;
                foreach (var dataColumn in dataGrid.Columns.OfType<GridDataColumn>().OrderBy(c => c.DisplayIndex))
                    if (dataColumn.Column.Visible)
                        dataColumn.Column.VisibleIndex = index++;
            }
            finally
            {
                updatingColumns = false;
            }
            OnColumnsChanged();
        }

        private void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject current = e.OriginalSource as DependencyObject;
            while (current != null && !(current is DataGridColumnHeader))
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            var header = current as DataGridColumnHeader;
            var dataColumn = header == null ? null : header.Column as GridDataColumn;
            if (dataColumn == null || Grid == null)
                return;
            e.Handled = true;
            CreateHeaderMenu(header, dataColumn.Column).IsOpen = true;
        }

        private ContextMenu CreateHeaderMenu(DataGridColumnHeader header, GridColumn column)
        {
            var grid = Grid;
            var menu = new ContextMenu { PlacementTarget = header };
            Action<string, Action> add = (text, action) =>
            {
                var item = new MenuItem { Header = text };
                item.Click += (sender, e) => action();
                menu.Items.Add(item);
            };
            add("Sort Ascending", () => grid.SortBy(column, ColumnSortOrder.Ascending));
            add("Sort Descending", () => grid.SortBy(column, ColumnSortOrder.Descending));
            add("Clear Sorting", () => grid.SortBy(column, ColumnSortOrder.None));
            menu.Items.Add(new Separator());
            add("Group By This Column", () => grid.GroupBy(column.FieldName));
            foreach (var grouped in grid.GroupedColumns)
            {
                string fieldName = grouped.FieldName;
                add("Ungroup " + fieldName, () => grid.UngroupBy(fieldName));
            }
            menu.Items.Add(new Separator());
            add("Hide This Column", () => column.Visible = false);
            add("Column Chooser...", ShowColumnChooser);
            menu.Items.Add(new Separator());
            add("Filter...", () => ShowColumnFilterPopup(header, column));
            add("Filter Editor...", () => ShowFilterEditor(column));
            add("Clear Filter", () => grid.FilterCriteria = null);
            return menu;
        }

        private void ShowColumnChooser()
        {
            var grid = Grid;
            var list = new StackPanel { Margin = new Thickness(6) };
            foreach (var column in grid.Columns.Where(c => !c.IsGrouped))
            {
                var check = new CheckBox { Content = column.FieldName, Margin = new Thickness(2) };
                check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Visible") { Source = column, Mode = BindingMode.TwoWay });
                list.Children.Add(check);
            }
            var window = new Window
            {
                Title = "Column Chooser",
                Width = 240,
                Height = 320,
                ShowInTaskbar = false,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new ScrollViewer { Content = list }
            };
            window.Closed += (sender, e) => RaiseHiddenColumnChooser();
            window.Show();
        }

        private void ShowColumnFilterPopup(FrameworkElement target, GridColumn column)
        {
            var grid = Grid;
            var items = new List<CustomComboBoxItem> { new CustomComboBoxItem { DisplayValue = "(All)", EditValue = new CustomComboBoxItem() } };
            var values = grid.SourceRows.Select(row => GridControl.GetCellValue(row, column.FieldName)).Where(v => v != null);
            if (column.ColumnFilterMode == ColumnFilterMode.DisplayText)
                items.AddRange(values.Select(v => column.GetDisplayText(v)).Distinct().OrderBy(t => t, StringComparer.CurrentCulture)
                    .Select(t => new CustomComboBoxItem { DisplayValue = t, EditValue = new BinaryOperator(new OperandProperty(column.FieldName), new OperandValue(t), BinaryOperatorType.Equal) }));
            else
                items.AddRange(values.Distinct().OrderBy(v => v, Comparer<object>.Create((a, b) => CriteriaValues.Compare(a, b) ?? 0))
                    .Select(v => new CustomComboBoxItem { DisplayValue = column.GetDisplayText(v), EditValue = new BinaryOperator(new OperandProperty(column.FieldName), new OperandValue(v), BinaryOperatorType.Equal) }));
            var combo = new ComboBoxEdit { ItemsSource = items, MinWidth = 160, MaxHeight = 320 };
            RaiseShowFilterPopup(new FilterPopupEventArgs(column, combo));
            var popup = new Popup { PlacementTarget = target, Placement = PlacementMode.Bottom, StaysOpen = false, Child = new Border { BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(1), Background = SystemColors.WindowBrush, Child = combo } };
            combo.ItemChosen += (sender, e) =>
            {
                popup.IsOpen = false;
                var chosen = e.Item as CustomComboBoxItem;
                var criteria = chosen == null ? null : chosen.EditValue as CriteriaOperator;
                if (criteria != null)
                    grid.SetColumnFilter(column, criteria);
                else
                    grid.ClearColumnFilter(column);
            };
            popup.IsOpen = true;
        }

        private static void OnTableLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TableView)d).OnLayoutChanged();
        }

        /// <summary>Groups the shown rows the way the grid grouped them.</summary>
        private sealed class ColumnGroupDescription : GroupDescription
        {
            private readonly GridColumn column;

            internal ColumnGroupDescription(GridColumn column)
            {
                this.column = column;
            }

            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                return GridControl.GetGroupKey(column, item);
            }
        }

        private sealed class GroupHeaderConverter : IValueConverter
        {
            private readonly TableView view;

            internal GroupHeaderConverter(TableView view)
            {
                this.view = view;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var group = view.FindGroup(value as CollectionViewGroup);
                if (group == null)
                    return value is CollectionViewGroup ? ((CollectionViewGroup)value).Name : null;
                var text = view.GetGroupText(group);
                if (group.Column.GroupValueTemplate == null)
                    return new TextBlock { Text = text, FontWeight = FontWeights.Bold };
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Children.Add(new TextBlock { Text = group.Column.FieldName + ": ", FontWeight = FontWeights.Bold });
                var displayText = view.Grid.GetGroupDisplayText(group.Column, group.Value);
                panel.Children.Add(new ContentPresenter { Content = new GridCellData(group.Value, null, group.Column, displayText), ContentTemplate = group.Column.GroupValueTemplate });
                string prefix = group.Column.FieldName + ": " + displayText;
                if (text.Length > prefix.Length)
                    panel.Children.Add(new TextBlock { Text = text.Substring(prefix.Length) });
                return panel;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>A DataGrid column that shows a grid column's cells.</summary>
        private sealed class GridDataColumn : DataGridColumn
        {
            internal GridDataColumn(GridColumn column)
            {
                Column = column;
            }

            internal GridColumn Column { get; private set; }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                return new GridCellPresenter(Column);
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                return new GridCellPresenter(Column);
            }
        }

        /// <summary>Shows one cell: through the column's CellTemplate or DisplayTemplate, else as text.
        /// Follows the row it is given through DataContext.</summary>
        private sealed class GridCellPresenter : ContentControl
        {
            private readonly GridColumn column;

            internal GridCellPresenter(GridColumn column)
            {
                this.column = column;
                IsTabStop = false;
                DataContextChanged += (sender, e) => Build();
                Build();
            }

            private void Build()
            {
                object row = DataContext;
                object value = GridControl.GetCellValue(row, column.FieldName);
                string text = column.GetDisplayText(value);
                var data = new GridCellData(value, row, column, text);
                if (column.CellTemplate != null)
                {
                    ContentTemplate = column.CellTemplate;
                    Content = data;
                }
                else if (column.DisplayTemplate != null)
                {
                    ContentTemplate = null;
                    Content = new Control { Template = column.DisplayTemplate, DataContext = data, IsTabStop = false };
                }
                else
                {
                    ContentTemplate = null;
                    Content = new TextBlock { Text = text, TextWrapping = column.TextWrapping, Margin = new Thickness(2, 1, 2, 1) };
                }
            }
        }
    }
}

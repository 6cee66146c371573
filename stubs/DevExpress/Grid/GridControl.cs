// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer/ReportsControl: GridControl View/Columns/ItemsSource/PopulateColumns/TotalSummary/GroupSummary/
// ClearColumnFilter/FilterCriteria/FilterString/SortBy/GroupBy/UngroupBy/UpdateGroupSummary/GetGroupSummaryValue/
// GetParentRowHandle/GetTotalSummaryValue and the events CustomColumnSort/CustomSummary/CustomGroupDisplayText/
// FilterChanged/EndGrouping).
// The grid filters, sorts and groups its rows and calculates the summaries itself; its view shows the result.
// Row handles: data rows 0..n-1 in shown order, group rows -1, -2, ... in shown order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.XtraGrid;

namespace DevExpress.Xpf.Grid
{
    /// <summary>A grid of rows and columns with sorting, grouping, filtering and summaries.</summary>
    public class GridControl : DataControlBase, IColumnOwner, IFilterSource
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(GridViewBase), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((GridViewBase)e.OldValue)));

        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnFilterCriteriaChanged()));

        private readonly GridColumnCollection columns = new GridColumnCollection();
        private readonly GridSummaryItemCollection totalSummary = new GridSummaryItemCollection();
        private readonly GridSummaryItemCollection groupSummary = new GridSummaryItemCollection();
        private readonly Dictionary<GridSummaryItem, object> totalValues = new Dictionary<GridSummaryItem, object>();
        private IBindingList sourceList;
        private List<object> sourceRows = new List<object>();
        private List<object> rows = new List<object>();
        private List<GridGroup> groups = new List<GridGroup>();
        private readonly Dictionary<int, GridGroup> groupsByHandle = new Dictionary<int, GridGroup>();
        private int updateLock;

        public GridControl()
        {
            columns.CollectionChanged += OnColumnsCollectionChanged;
            totalSummary.CollectionChanged += (sender, e) => UpdateSummaries();
            groupSummary.CollectionChanged += (sender, e) => UpdateSummaries();
            View = new TableView();
        }

        public event CustomColumnSortEventHandler CustomColumnSort;

        public event CustomSummaryEventHandler CustomSummary;

        public event CustomGroupDisplayTextEventHandler CustomGroupDisplayText;

        /// <summary>Raised when the filter changes.</summary>
        public event RoutedEventHandler FilterChanged;

        /// <summary>Raised when the rows have been grouped anew.</summary>
        public event RoutedEventHandler EndGrouping;

        public GridViewBase View
        {
            get { return (GridViewBase)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public GridColumnCollection Columns
        {
            get { return columns; }
        }

        public GridSummaryItemCollection TotalSummary
        {
            get { return totalSummary; }
        }

        public GridSummaryItemCollection GroupSummary
        {
            get { return groupSummary; }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        /// <summary>The filter as criteria text (empty when there is none).</summary>
        public string FilterString
        {
            get { return FilterCriteria == null ? string.Empty : FilterCriteria.ToString(); }
            set { FilterCriteria = CriteriaOperator.Parse(value); }
        }

        internal override DataViewBase ViewCore
        {
            get { return View; }
        }

        DataViewBase IColumnOwner.OwnerView
        {
            get { return View; }
        }

        /// <summary>All rows of the items source.</summary>
        internal IList<object> SourceRows
        {
            get { return sourceRows; }
        }

        /// <summary>The rows that pass the filter, in shown order.</summary>
        internal IList<object> Rows
        {
            get { return rows; }
        }

        /// <summary>The top-level groups (empty when the rows aren't grouped).</summary>
        internal IList<GridGroup> Groups
        {
            get { return groups; }
        }

        internal IList<GridColumn> GroupedColumns
        {
            get { return columns.Where(c => c.IsGrouped).OrderBy(c => c.GroupIndex).ToList(); }
        }

        /// <summary>Makes one column per field of the items source.</summary>
        public void PopulateColumns()
        {
            updateLock++;
            try
            {
                columns.Clear();
                int index = 0;
                foreach (PropertyDescriptor property in GetItemProperties())
                    columns.Add(new GridColumn { FieldName = property.Name, FieldType = property.PropertyType, VisibleIndex = index++ });
            }
            finally
            {
                updateLock--;
            }
            Refresh(false);
        }

        /// <summary>Removes the filter conditions that test only <paramref name="column"/>.</summary>
        public void ClearColumnFilter(GridColumn column)
        {
            if (FilterCriteria == null || column == null)
                return;
            var parts = FilterCriteria.SplitAnd().Where(part =>
            {
                var names = part.GetProperties();
                return names.Count == 0 || names.Any(name => name != column.FieldName);
            }).ToList();
            FilterCriteria = CriteriaOperator.CombineAnd(parts);
        }

        /// <summary>Adds <paramref name="column"/> to the sort (ColumnSortOrder.None takes it out).</summary>
        public void SortBy(GridColumn column, ColumnSortOrder order)
        {
            if (column == null)
                return;
            if (order == ColumnSortOrder.None)
                column.SortIndex = -1;
            else if (column.SortOrder == ColumnSortOrder.None)
                column.SortIndex = columns.Count(c => c.SortOrder != ColumnSortOrder.None);
            column.SortOrder = order;
            Refresh(false);
        }

        public void GroupBy(string fieldName)
        {
            var column = columns[fieldName];
            if (column != null && !column.IsGrouped)
                column.GroupIndex = columns.Count(c => c.IsGrouped);
        }

        public void UngroupBy(string fieldName)
        {
            var column = columns[fieldName];
            if (column == null || !column.IsGrouped)
                return;
            updateLock++;
            try
            {
                int index = column.GroupIndex;
                column.GroupIndex = -1;
                foreach (var other in columns.Where(c => c.GroupIndex > index))
                    other.GroupIndex--;
            }
            finally
            {
                updateLock--;
            }
            Refresh(true);
        }

        /// <summary>Calculates the group (and total) summaries again.</summary>
        public void UpdateGroupSummary()
        {
            UpdateSummaries();
        }

        /// <summary>The value of <paramref name="item"/> for the group row <paramref name="rowHandle"/>; null for other rows.</summary>
        public object GetGroupSummaryValue(int rowHandle, GridSummaryItem item)
        {
            GridGroup group;
            object value;
            if (item != null && groupsByHandle.TryGetValue(rowHandle, out group) && group.SummaryValues.TryGetValue(item, out value))
                return value;
            return null;
        }

        /// <summary>The group row that holds the row <paramref name="rowHandle"/>; an invalid handle for top-level rows.</summary>
        public int GetParentRowHandle(int rowHandle)
        {
            GridGroup group;
            if (groupsByHandle.TryGetValue(rowHandle, out group))
                return group.Parent == null ? InvalidRowHandle : group.Parent.RowHandle;
            if (rowHandle >= 0 && rowHandle < rows.Count)
            {
                var owner = groupsByHandle.Values.FirstOrDefault(g => g.Groups.Count == 0 && g.FirstRow <= rowHandle && rowHandle < g.FirstRow + g.Rows.Count);
                if (owner != null)
                    return owner.RowHandle;
            }
            return InvalidRowHandle;
        }

        public object GetTotalSummaryValue(GridSummaryItem item)
        {
            object value;
            return item != null && totalValues.TryGetValue(item, out value) ? value : null;
        }

        /// <summary>The value of <paramref name="fieldName"/> in <paramref name="row"/>.</summary>
        internal static object GetCellValue(object row, string fieldName)
        {
            if (row == null || fieldName == null)
                return null;
            var rowView = row as DataRowView;
            if (rowView != null)
            {
                var table = rowView.Row.Table;
                if (!table.Columns.Contains(fieldName))
                    return null;
                return CriteriaValues.FromColumn(table.Columns[fieldName], rowView[fieldName]);
            }
            var property = TypeDescriptor.GetProperties(row)[fieldName];
            return property == null ? null : property.GetValue(row);
        }

        internal string GetGroupDisplayText(GridColumn column, object value)
        {
            var args = new CustomGroupDisplayTextEventArgs(column, value, column.GetDisplayText(value));
            var handler = CustomGroupDisplayText;
            if (handler != null)
                handler(this, args);
            return args.DisplayText;
        }

        internal void SetColumnFilter(GridColumn column, CriteriaOperator criteria)
        {
            var parts = FilterCriteria == null ? new List<CriteriaOperator>() : FilterCriteria.SplitAnd().Where(part =>
            {
                var names = part.GetProperties();
                return names.Count == 0 || names.Any(name => name != column.FieldName);
            }).ToList();
            parts.Add(criteria);
            FilterCriteria = CriteriaOperator.CombineAnd(parts);
        }

        IEnumerable<FilterColumn> IFilterSource.GetFilterColumns()
        {
            return columns.Select(c => new FilterColumn { FieldName = c.FieldName, ColumnType = c.FieldType ?? typeof(object) });
        }

        void IFilterSource.ApplyFilter(CriteriaOperator criteria)
        {
            FilterCriteria = criteria;
        }

        void IColumnOwner.OnColumnChanged(ColumnBase column, DependencyProperty property)
        {
            if (updateLock > 0)
                return;
            if (property == GridColumn.GroupIndexProperty || property == GridColumn.GroupIntervalProperty)
                Refresh(true);
            else if (property == ColumnBase.SortModeProperty || property == ColumnBase.FieldNameProperty || property == ColumnBase.EditSettingsProperty)
                Refresh(false);
            else if (View != null)
                View.OnColumnsChanged();
        }

        internal override void OnItemsSourceChanged()
        {
            if (sourceList != null)
                sourceList.ListChanged -= OnSourceListChanged;
            sourceList = GetList() as IBindingList;
            if (sourceList != null)
                sourceList.ListChanged += OnSourceListChanged;
            Refresh(false);
        }

        private void OnSourceListChanged(object sender, ListChangedEventArgs e)
        {
            Refresh(false);
        }

        private IEnumerable GetList()
        {
            object source = ItemsSource;
            var table = source as DataTable;
            if (table != null)
                return table.DefaultView;
            var listSource = source as IListSource;
            if (listSource != null)
                return listSource.GetList();
            return source as IEnumerable;
        }

        private IEnumerable<PropertyDescriptor> GetItemProperties()
        {
            var list = GetList();
            var typed = list as ITypedList;
            if (typed != null)
                return typed.GetItemProperties(null).Cast<PropertyDescriptor>();
            if (list == null)
                return Enumerable.Empty<PropertyDescriptor>();
            object first = list.Cast<object>().FirstOrDefault();
            return first == null ? Enumerable.Empty<PropertyDescriptor>() : TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>();
        }

        private void OnViewChanged(GridViewBase oldView)
        {
            if (oldView != null)
                oldView.DataControl = null;
            if (View != null)
                View.DataControl = this;
            UpdateViewHost();
            if (View != null)
            {
                View.OnColumnsChanged();
                View.OnDataChanged();
            }
        }

        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (GridColumn column in e.OldItems)
                    column.Owner = null;
            if (e.NewItems != null)
                foreach (GridColumn column in e.NewItems)
                    column.Owner = this;
            foreach (var column in columns)
                column.Owner = this;
            if (updateLock == 0)
                Refresh(false);
        }

        private void OnFilterCriteriaChanged()
        {
            Refresh(false);
            var handler = FilterChanged;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }

        /// <summary>Filters, sorts and groups the rows again and recalculates the summaries.</summary>
        private void Refresh(bool groupingChanged)
        {
            if (updateLock > 0)
                return;
            var list = GetList();
            sourceRows = list == null ? new List<object>() : list.Cast<object>().ToList();
            var filter = FilterCriteria;
            var filtered = new List<object>();
            foreach (var row in sourceRows)
            {
                bool fit;
                try
                {
                    fit = filter == null || filter.Fit(name => GetCellValue(row, name));
                }
                catch (FormatException)
                {
                    fit = false;
                }
                if (fit)
                    filtered.Add(row);
            }

            var grouped = GroupedColumns;
            var sorted = columns.Where(c => !c.IsGrouped && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToList();
            var order = new Dictionary<object, int>();
            for (int i = 0; i < filtered.Count; i++)
                order[filtered[i]] = i;
            filtered.Sort((a, b) =>
            {
                foreach (var column in grouped.Concat(sorted))
                {
                    int result = CompareValues(column, GetCellValue(a, column.FieldName), GetCellValue(b, column.FieldName));
                    if (result != 0)
                        return column.SortOrder == ColumnSortOrder.Descending ? -result : result;
                }
                return order[a].CompareTo(order[b]);
            });
            rows = filtered;

            groupsByHandle.Clear();
            int handle = -1;
            groups = BuildGroups(null, grouped, 0, 0, rows.Count, ref handle);
            CalculateSummaries();

            if (View != null)
            {
                View.OnColumnsChanged();
                View.OnDataChanged();
            }
            if (groupingChanged)
            {
                var handler = EndGrouping;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }

        private List<GridGroup> BuildGroups(GridGroup parent, IList<GridColumn> grouped, int level, int start, int end, ref int handle)
        {
            var result = new List<GridGroup>();
            if (level >= grouped.Count)
                return result;
            var column = grouped[level];
            int i = start;
            while (i < end)
            {
                object key = GetGroupKey(column, rows[i]);
                int j = i + 1;
                while (j < end && Equals(GetGroupKey(column, rows[j]), key))
                    j++;
                var group = new GridGroup(parent, column, GetCellValue(rows[i], column.FieldName), handle--, i, rows.GetRange(i, j - i));
                groupsByHandle[group.RowHandle] = group;
                group.Groups.AddRange(BuildGroups(group, grouped, level + 1, i, j, ref handle));
                result.Add(group);
                i = j;
            }
            return result;
        }

        internal static object GetGroupKey(GridColumn column, object row)
        {
            object value = GetCellValue(row, column.FieldName);
            return column.GroupInterval == ColumnGroupInterval.DisplayText ? column.GetDisplayText(value) : value;
        }

        private int CompareValues(GridColumn column, object value1, object value2)
        {
            if (column.SortMode == ColumnSortMode.Custom)
            {
                var handler = CustomColumnSort;
                if (handler != null)
                {
                    var args = new CustomColumnSortEventArgs(column, value1, value2);
                    handler(this, args);
                    if (args.Handled)
                        return args.Result;
                }
            }
            if (column.SortMode == ColumnSortMode.DisplayText || column.GroupInterval == ColumnGroupInterval.DisplayText && column.IsGrouped)
                return string.Compare(column.GetDisplayText(value1), column.GetDisplayText(value2), StringComparison.CurrentCulture);
            if (value1 == null || value2 == null)
                return value1 == null ? (value2 == null ? 0 : -1) : 1;
            int? result = CriteriaValues.Compare(value1, value2);
            return result ?? string.Compare(Convert.ToString(value1, CultureInfo.CurrentCulture), Convert.ToString(value2, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        private void UpdateSummaries()
        {
            if (updateLock > 0)
                return;
            CalculateSummaries();
            if (View != null)
                View.OnDataChanged();
        }

        private void CalculateSummaries()
        {
            totalValues.Clear();
            foreach (var item in totalSummary)
                totalValues[item] = Calculate(item, rows, false, InvalidRowHandle);
            // Parents first, so a group's handler can read its parent's value.
            foreach (var group in EnumerateGroups(groups))
            {
                group.SummaryValues.Clear();
                foreach (var item in groupSummary)
                    group.SummaryValues[item] = Calculate(item, group.Rows, true, group.RowHandle);
            }
        }

        internal static IEnumerable<GridGroup> EnumerateGroups(IEnumerable<GridGroup> list)
        {
            foreach (var group in list)
            {
                yield return group;
                foreach (var child in EnumerateGroups(group.Groups))
                    yield return child;
            }
        }

        private object Calculate(GridSummaryItem item, IList<object> summaryRows, bool isGroup, int groupRowHandle)
        {
            switch (item.SummaryType)
            {
                case SummaryItemType.Count:
                    return summaryRows.Count;
                case SummaryItemType.Sum:
                case SummaryItemType.Average:
                    var values = summaryRows.Select(r => GetCellValue(r, item.FieldName)).Where(CriteriaValues.IsNumeric).Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
                    if (item.SummaryType == SummaryItemType.Sum)
                        return values.Sum();
                    return values.Count == 0 ? (object)null : values.Average();
                default:
                    var handler = CustomSummary;
                    if (handler == null)
                        return null;
                    var args = new CustomSummaryEventArgs(isGroup, groupRowHandle) { SummaryProcess = CustomSummaryProcess.Start };
                    handler(this, args);
                    args.SummaryProcess = CustomSummaryProcess.Calculate;
                    for (int i = 0; i < summaryRows.Count; i++)
                        handler(this, args);
                    args.SummaryProcess = CustomSummaryProcess.Finalize;
                    handler(this, args);
                    return args.TotalValue;
            }
        }
    }

    /// <summary>A group of rows with the same value in a grouping column.</summary>
    internal sealed class GridGroup
    {
        internal GridGroup(GridGroup parent, GridColumn column, object value, int rowHandle, int firstRow, List<object> rows)
        {
            Parent = parent;
            Column = column;
            Value = value;
            RowHandle = rowHandle;
            FirstRow = firstRow;
            Rows = rows;
            Groups = new List<GridGroup>();
            SummaryValues = new Dictionary<GridSummaryItem, object>();
        }

        internal GridGroup Parent { get; private set; }

        internal GridColumn Column { get; private set; }

        internal object Value { get; private set; }

        internal int RowHandle { get; private set; }

        internal int FirstRow { get; private set; }

        internal List<object> Rows { get; private set; }

        internal List<GridGroup> Groups { get; private set; }

        internal Dictionary<GridSummaryItem, object> SummaryValues { get; private set; }

        internal int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }
    }
}

/*
 * Displays report data in a grid and saves, per report type, the user's filter, column order,
 * hidden columns and grouping. Show hooks the custom sort, summary and group-text handlers, then
 * LoadGridControl rebuilds the data table and columns from the report's column types and options
 * and applies the stored settings. Saving handlers stay detached while the grid is rebuilt, and
 * RecalcGridColumnsWidth attaches them again once the queued width pass runs. _groupingList holds
 * the report's default grouping, so stored grouping only records where the user differs from it. A
 * custom group summary counts rows per group and relates each count to the parent group's count.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.XtraGrid;
using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using DataTableCommand = Devart.ReviewAssistant.Reports.Properties.DataTableCommandResource;

namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Grid-based DataViewer. The grid control is passed in from outside, and Show and Hide attach
    /// and detach this viewer's handlers on it.
    /// </summary>
    public class GridDataViewer : DataViewer
    {
        /// <summary>
        /// Always the first entry in each status filter popup list. Its EditValue is an empty
        /// CustomComboBoxItem, unlike the status entries, whose EditValue is a criteria operator.
        /// </summary>
        private readonly CustomComboBoxItem _allElementsComboBoxItem = new CustomComboBoxItem { DisplayValue = DataTableCommand.AllElements, EditValue = new CustomComboBoxItem() };

        /// <summary>
        /// Running row count for the group summary being computed. It is reset at Start,
        /// incremented on each Calculate and read at Finalize, and one field serves every group.
        /// </summary>
        private int _customSummaryResult;

        private TableView _defaultTableView;
        
        /// <summary>
        /// Name of the last Duration column seen in LoadGridControl, or empty when there is none.
        /// Only this column is handled by GridControlCustomColumnSort.
        /// </summary>
        private string _durationColumnName = string.Empty;

        private GridControl _gridControl;

        private ICommand _navigateToLinkCommand;

        /// <summary>
        /// True only while Print builds and shows its preview. It switches RevisionStatus group
        /// rows to the converter's text.
        /// </summary>
        private bool _notifyGridSettingsChanges;

        /// <summary>
        /// Field names of columns that the report data flags as GroupColumn, which is the report's
        /// default grouping. SaveGridSettings and HasDefaultSettings compare the live grouping
        /// against this list.
        /// </summary>
        private readonly List<string> _groupingList = new List<string>();

        private readonly RevisionStatusToTextConverter _revisionStatusConverter = new RevisionStatusToTextConverter();

        private void GridControlCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (!string.IsNullOrEmpty(_durationColumnName) && e.Column.FieldName == _durationColumnName)
            {
                // Both values are left-padded to 8 characters, so a shorter value sorts before a
                // longer one. For example, "    9:05" comes before "   10:05" because a space
                // sorts below '1'. Values of 8 or more characters are compared as they are.
                e.Result = string.CompareOrdinal(e.Value1.ToString().PadLeft(8), e.Value2.ToString().PadLeft(8));
                e.Handled = true;
            }
        }

        private void GridControlCustomGroupDisplayText(object sender, CustomGroupDisplayTextEventArgs e)
        {
            // The grid's own group text is used except during Print, where the status is converted
            // with the FormatGroupRow parameter.
            if (e.Column.FieldType == typeof(RevisionStatus) && _notifyGridSettingsChanges)
            {
                e.DisplayText = _revisionStatusConverter.Convert(e.Value, typeof(string), DataTableCommand.FormatGroupRow, CultureInfo.InvariantCulture).ToString();
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch for the given report data and then reapplies the stored
        /// user settings.
        /// </summary>
        private void LoadGridControl(ReportData reportData)
        {
            // Saving handlers are detached first, so clearing filters, columns and grouping below
            // does not overwrite the stored settings.
            NotifyGridSettingsChanges(false);
            // Whether the grid is already shown decides the dispatcher priority of the deferred
            // width pass.
            var notifyRowExpanding = _gridControl.IsVisible;
            var dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            ReportDataLoader.LoadReportData(dataTable, reportData);
            _gridControl.TotalSummary.Clear();
            foreach (GridColumn column in _gridControl.Columns)
            {
                // Filters and edit settings are cleared while the old columns still exist, before
                // the collection itself is emptied.
                _gridControl.ClearColumnFilter(column);
                if (column.EditSettings != null)
                    column.EditSettings = null;
            }
            _groupingList.Clear();
            _gridControl.Columns.Clear();
            _gridControl.FilterCriteria = null;
            _gridControl.ItemsSource = dataTable;
            // The loop below pairs grid columns with report columns by index. It therefore relies
            // on PopulateColumns creating one column per report column, in the same order.
            _gridControl.PopulateColumns();
            var hasTotalSummary = false;

            // Reset so that a report without Duration columns does not keep the previous report's
            // custom sort.
            _durationColumnName = string.Empty;
            for (var ind = 0; ind < reportData.Columns.Length; ind++)
            {
                var columnOption = reportData.Columns[ind].Options;
                var column = _gridControl.Columns[ind];
                var curColumn = reportData.Columns[ind];
                // Each column gets its own wrapping text settings. The branches below may change
                // the wrapping or add a display converter.
                var textEditSettings = new TextEditSettings
                {
                    TextWrapping = TextWrapping.Wrap
                };

                // The type branches form one else-if chain, so at most one applies. The Time and
                // ShowRelativeTime options are only looked at for columns that are not Duration,
                // RevisionStatus, ReviewLink or Double.
                if (curColumn.ColumnType == ReportColumnType.Duration)
                {
                    textEditSettings.TextWrapping = TextWrapping.NoWrap;
                    column.SortMode = ColumnSortMode.Custom;
                    _durationColumnName = curColumn.Name;
                }
                else if (curColumn.ColumnType == ReportColumnType.RevisionStatus)
                {
                    // Removing the handler before adding it keeps a single subscription when a
                    // report has several status columns or is loaded repeatedly.
                    _gridControl.View.ShowFilterPopup -= View_FilterPopup;
                    _gridControl.View.ShowFilterPopup += View_FilterPopup;
                    _gridControl.View.FilterEditorCreated -= View_FilterEditorCreated;
                    _gridControl.View.FilterEditorCreated += View_FilterEditorCreated;
                    column.DisplayTemplate = (ControlTemplate)_gridControl.FindResource("statusColumnDisplayTemplateKey");
                    column.GroupValueTemplate = (DataTemplate)_gridControl.FindResource("groupValueTemplateKey");
                    // Editing uses the display template. Columns are read-only anyway (see below).
                    column.EditTemplate = column.DisplayTemplate;
                    column.PrintCellStyle = (Style)_gridControl.FindResource("printStatusColumnCellStyleKey");
                }
                else if (curColumn.ColumnType == ReportColumnType.ReviewLink)
                {
                    // Filtering, sorting and grouping all use the displayed text instead of the
                    // underlying cell value.
                    column.ColumnFilterMode = ColumnFilterMode.DisplayText;
                    column.CellTemplate = (DataTemplate)_gridControl.FindResource("wordWrapGridColumnTemplateKey");
                    column.SortMode = ColumnSortMode.DisplayText;
                    column.GroupInterval = ColumnGroupInterval.DisplayText;
                }
                else if (curColumn.ColumnType == ReportColumnType.Double)
                {
                    textEditSettings.DisplayTextConverter = new GridRoundingConverter(GridHelper.DoubleGridColumnRoundingPrecision);
                }
                else if ((columnOption & ReportColumnOptions.Time) != 0)
                {
                    textEditSettings.DisplayTextConverter = new GridRoundingConverter(GridHelper.TimeGridColumnRoundingPrecision);
                }
                else if ((columnOption & ReportColumnOptions.ShowRelativeTime) != 0)
                {
                    textEditSettings.DisplayTextConverter = new DurationToStringConverter(true);
                }

                // GroupColumn takes precedence over the sort flags, and SortDescending takes
                // precedence over SortAscending. A grouped column is not sorted here.
                if ((columnOption & ReportColumnOptions.GroupColumn) != 0)
                {
                    if (!_groupingList.Contains(column.FieldName))
                        _groupingList.Add(column.FieldName);
                }
                else if ((columnOption & ReportColumnOptions.SortDescending) != 0)
                {
                    _gridControl.SortBy(column, ColumnSortOrder.Descending);
                }
                else if ((columnOption & ReportColumnOptions.SortAscending) != 0)
                {
                    _gridControl.SortBy(column, ColumnSortOrder.Ascending);
                }

                column.EditSettings = textEditSettings;

                // Average and Sum can both be set on one column. hasTotalSummary records whether
                // any column asked for either.
                if ((columnOption & ReportColumnOptions.ShowAverage) != 0)
                {
                    _gridControl.TotalSummary.Add(SummaryItemType.Average, column.FieldName);
                    hasTotalSummary = true;
                }

                if ((columnOption & ReportColumnOptions.ShowSum) != 0)
                {
                    _gridControl.TotalSummary.Add(SummaryItemType.Sum, column.FieldName);
                    hasTotalSummary = true;
                }

                column.ReadOnly = true;
            }

            // The row-count item is added on every load. Its Tag string is the key that
            // GridControlCustomSummary and RecalcTotalSummary use to find the related items.
            var hiddenColumnsGroupSummaryItem = new GridSummaryItem
            {
                Alignment = GridSummaryItemAlignment.Right,
                SummaryType = SummaryItemType.Count,
                DisplayFormat = DataTableCommand.CommentsHidden,
                Tag = "HiddenColumnsGroupTotalSummaryItem"
            };
            _gridControl.TotalSummary.Add(hiddenColumnsGroupSummaryItem);
            _gridControl.View.ShowFixedTotalSummary = true;
            // Settings are applied while saving is still detached, so restoring them does not
            // trigger a save.
            LoadGridSettings();
            // When the grid is not yet visible, Loaded priority puts width fitting after layout.
            // The queued call is also what attaches the saving handlers again.
            _gridControl.Dispatcher.BeginInvoke(notifyRowExpanding ? DispatcherPriority.Normal : DispatcherPriority.Loaded, new Action(RecalcGridColumnsWidth));

            // The fixed total summary row is always on, but the regular total summary only shows
            // when some column asked for Average or Sum.
            _defaultTableView.ShowTotalSummary = hasTotalSummary;
        }

        /// <summary>
        /// Called before the filter editor shows a value editor. A condition whose first operand is
        /// a RevisionStatus column gets a non-editable combo box of all enum values. Other columns,
        /// or names not found among the filter columns, keep the default editor.
        /// </summary>
        private void ShowCustomEditor(object sender, ShowValueEditorEventArgs e)
        {
            var filterControl = sender as FilterControl;
            if (filterControl == null)
                return;

            var columns = new List<FilterColumn>(filterControl.FilterColumns);
            var fieldName = e.CurrentNode.FirstOperand.PropertyName;
            var filterColumn = columns.Find(col => fieldName == col.FieldName);
            if (filterColumn == null || filterColumn.ColumnType != typeof(RevisionStatus))
                return;

            e.CustomEditSettings = new ComboBoxEditSettings
            {
                IsTextEditable = false,
                ApplyItemTemplateToSelectedItem = true,
                ItemsSource = Enum.GetValues(typeof(RevisionStatus)),
                ItemTemplate = (DataTemplate)_gridControl.FindResource("editFilterDataTemplateKey")
            };
        }

        /// <summary>
        /// Replaces the items of a RevisionStatus column's filter popup.
        /// </summary>
        private void View_FilterPopup(object sender, FilterPopupEventArgs e)
        {
            if (e.Column.FieldType != typeof(RevisionStatus))
                return;

            var statuses = new List<RevisionStatus>(Enum.GetValues(typeof(RevisionStatus)) as IEnumerable<RevisionStatus>);
            // Each status becomes an item whose EditValue is a parsed criterion. For field F and
            // status S, the text is [F] == 'S', where S is the enum name given by string.Format.
            var statusesSource = statuses.ConvertAll(status => new CustomComboBoxItem
                                                                   {
                                                                       DisplayValue = EnumHelper.GetEnumDescription(status), 
                                                                       EditValue = CriteriaOperator.Parse(string.Format(CultureInfo.InvariantCulture, "[{0}] == '{1}'", e.Column.FieldName, status))
                                                                   });
            statusesSource.Insert(0, _allElementsComboBoxItem);
            e.ComboBoxEdit.ItemsSource = statusesSource;
        }

        /// <summary>
        /// Only group summaries are handled here. Rows are counted between Start and Calculate, and
        /// Finalize wraps the count in a GroupSummaryValue.
        /// </summary>
        private void GridControlCustomSummary(object sender, CustomSummaryEventArgs e)
        {
            if (!e.IsGroupSummary)
                return;
            if (e.SummaryProcess == CustomSummaryProcess.Start)
                _customSummaryResult = 0;
            if (e.SummaryProcess == CustomSummaryProcess.Calculate)
                _customSummaryResult++;
            if (e.SummaryProcess == CustomSummaryProcess.Finalize)
            {
                // Without the tagged group summary item that RecalcTotalSummary adds, e.TotalValue
                // is left unset.
                var gridGroupSummaryItem = _gridControl.GroupSummary.FirstOrDefault(item => item.Tag != null && item.Tag.ToString() == "HiddenColumnsGroupTotalSummaryItem");
                if (gridGroupSummaryItem == null)
                    return;
                var summaryValue = new GroupSummaryValue { Total = _customSummaryResult };
                // The denominator is the parent group's count. For example, a group of 5 rows
                // inside a parent group of 20 gets Total 5 and TotalGroupCount 20, which gives a
                // ratio of 0.25.
                var parentSummaryValue = _gridControl.GetGroupSummaryValue(_gridControl.GetParentRowHandle(e.GroupRowHandle), gridGroupSummaryItem) as GroupSummaryValue;
                if (parentSummaryValue != null)
                    summaryValue.TotalGroupCount = parentSummaryValue.Total;
                else
                {
                    // When the parent yields no GroupSummaryValue, the grid-wide Count from the
                    // tagged total item is used instead. For example, a top-level group of 5 rows
                    // out of 40 gets a ratio of 0.125.
                    var gridTotalSummaryItem = _gridControl.TotalSummary.FirstOrDefault(item => item.Tag != null && item.Tag.ToString() == "HiddenColumnsGroupTotalSummaryItem");
                    if (gridTotalSummaryItem != null)
                    {
                        var value = _gridControl.GetTotalSummaryValue(gridTotalSummaryItem) as int?;
                        if (value != null)
                            summaryValue.TotalGroupCount = (int)value;
                    }
                }
                e.TotalValue = summaryValue;
            }
        }
        
        /// <summary>
        /// Attaches or detaches the handlers that save settings. They react to visible-column
        /// changes, the column chooser hiding a column, filter changes and the end of grouping.
        /// Enabling twice would subscribe twice, so callers pair each enable with an earlier
        /// disable.
        /// </summary>
        private void NotifyGridSettingsChanges(bool enable)
        {
            var hiddenColumnsDependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(GridViewBase.VisibleColumnsProperty, typeof(GridViewBase));
            if (enable)
            {
                hiddenColumnsDependencyPropertyDescriptor.AddValueChanged(_gridControl.View, HiddenColumnsDependencyPropertyValueChanged);
                _gridControl.View.HiddenColumnChooser += View_HiddenColumnChooser;
                _gridControl.FilterChanged += FilterChanged;
                _gridControl.EndGrouping += EndGrouping;
            }
            else
            {
                hiddenColumnsDependencyPropertyDescriptor.RemoveValueChanged(_gridControl.View, HiddenColumnsDependencyPropertyValueChanged);
                _gridControl.View.HiddenColumnChooser -= View_HiddenColumnChooser;
                _gridControl.FilterChanged -= FilterChanged;
                _gridControl.EndGrouping -= EndGrouping;
            }
        }

        private void EndGrouping(object sender, RoutedEventArgs e)
        {
            SaveGridSettings();
            // Group counts and ratios are refreshed after a grouping change, since parent counts
            // depend on the new group tree.
            _gridControl.UpdateGroupSummary();
        }
        
        /// <summary>
        /// Rebuilds the group summary list so the tagged custom count item comes first, with the
        /// remaining items kept after it in their previous order. The item is bound to the first
        /// column's field, so nothing happens when there are no columns.
        /// </summary>
        private void RecalcTotalSummary()
        {
            if (_gridControl.Columns.Count == 0)
                return;
            var groupSummaryCollection = _gridControl.GroupSummary;
            var gridSummaryItems = new List<GridSummaryItem>();
            foreach (var gridSummaryItem in groupSummaryCollection)
            {
                // Any earlier tagged item is dropped here, so repeated calls never leave more than
                // one.
                if (gridSummaryItem.Tag == null || gridSummaryItem.Tag.ToString() != "HiddenColumnsGroupTotalSummaryItem")
                    gridSummaryItems.Add(gridSummaryItem);
            }
            _gridControl.GroupSummary.Clear();
            var gridSummaryItemNew = new GridSummaryItem
            {
                DisplayFormat = DataTableCommand.CommentsHiddenGroup,
                SummaryType = SummaryItemType.Custom,
                Tag = "HiddenColumnsGroupTotalSummaryItem",
                FieldName = _gridControl.Columns[0].FieldName
            };
            _gridControl.GroupSummary.Add(gridSummaryItemNew);
            foreach (var gridSummaryItem in gridSummaryItems)
                _gridControl.GroupSummary.Add(gridSummaryItem);
            _gridControl.UpdateGroupSummary();
        }

        private void FilterChanged(object sender, RoutedEventArgs e)
        {
            SaveGridSettings();
        }

        private void HiddenColumnsDependencyPropertyValueChanged(object sender, EventArgs e)
        {
            SaveGridSettings();
        }

        private void View_HiddenColumnChooser(object sender, RoutedEventArgs e)
        {
            SaveGridSettings();
        }

        /// <summary>
        /// Writes the grid's current state into the stored settings for this report type, then
        /// raises the HasDefaultSettings change. Nothing is saved while the grid has no columns.
        /// </summary>
        private void SaveGridSettings()
        {
            if (_gridControl.Columns.Count == 0)
                return;

            // Starts from the existing stored settings, so any fields not set below keep their
            // values.
            var reportSettings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType) ?? new ReportSettings();
            reportSettings.FilterString = _gridControl.FilterString;
            var sortedColumns = new List<GridColumn>(_gridControl.Columns);
            // Grouped columns come first, ordered by group index, then the rest by visible index.
            // For example, A grouped at index 1, B grouped at index 0, and C and D visible at 0
            // and 1 give the order B, A, C, D.
            sortedColumns.Sort((columnA, columnB) =>
                                   {
                                       if (columnA.IsGrouped)
                                           return columnB.IsGrouped ? columnA.GroupIndex.CompareTo(columnB.GroupIndex) : -1;
                                       return columnB.IsGrouped ? 1 : columnA.VisibleIndex.CompareTo(columnB.VisibleIndex);
                                   });
            reportSettings.SortedColumns = sortedColumns.ConvertAll(column => column.FieldName);
            reportSettings.HiddenColumns = new List<string>();
            // A hidden column that is grouped is not listed as hidden, since grouping takes it out
            // of the visible columns.
            foreach (var column in _gridControl.Columns)
                if (!column.Visible && !column.IsGrouped)
                    reportSettings.HiddenColumns.Add(column.FieldName);
            // We don't use HiddenColumns, to prevent conflict, when some hidden column will be added with grouping.
            reportSettings.GroupColumns.Clear();
            // Only deviations from the default grouping are stored, with the column's current
            // state as the value. For example, ungrouping a default group column A stores A=false,
            // and grouping B stores B=true.
            foreach (var column in _gridControl.Columns)
                if (column.Visible && column.IsGrouped != _groupingList.Contains(column.FieldName))
                    reportSettings.GroupColumns.Add(column.FieldName, column.IsGrouped);
            ReviewAssistantOptions.Instance.ReportOptions.SetReportSettings(ReportParameters.ReportType, reportSettings);
            OnPropertyChanged("HasDefaultSettings");
        }

        /// <summary>
        /// Applies the stored settings for this report type, or an empty ReportSettings when none
        /// exist. It sets the filter, visibility, column order and grouping, then rebuilds the
        /// group summary.
        /// </summary>
        private void LoadGridSettings()
        {
            var reportSettings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType) ?? new ReportSettings();
            _gridControl.FilterString = reportSettings.FilterString;
            foreach (var column in _gridControl.Columns)
                column.Visible = reportSettings.HiddenColumns == null || !reportSettings.HiddenColumns.Contains(column.FieldName);
            var visibleIndex = 0;
            if (reportSettings.SortedColumns != null && reportSettings.SortedColumns.Count > 0)
            {
                // The index advances even for names that are missing or hidden, so stored
                // positions keep their gaps rather than being compacted.
                foreach (var columnName in reportSettings.SortedColumns)
                {
                    var column = _gridControl.Columns[columnName];
                    if (column != null && column.Visible)
                        column.VisibleIndex = visibleIndex;
                    visibleIndex++;
                }
            }
            else
            {
                foreach (var column in _gridControl.Columns)
                {
                    column.VisibleIndex = visibleIndex;
                    visibleIndex++;
                }
            }
            // Columns whose grouping has not yet been decided. Anything left after the two passes
            // below is ungrouped.
            var unUsedGroupingList = new List<GridColumn>(_gridControl.Columns).ConvertAll(column => column.FieldName);
            if (reportSettings.SortedColumns != null)
            {
                // Stored names are visited in SortedColumns order, so earlier grouped names get
                // lower group indexes. An explicit GroupColumns entry wins, and otherwise the
                // default list decides.
                foreach (var columnName in reportSettings.SortedColumns)
                {
                    bool needApplyGrouping;
                    if (!reportSettings.GroupColumns.TryGetValue(columnName, out needApplyGrouping))
                        needApplyGrouping = _groupingList.Contains(columnName);
                    if (_gridControl.Columns[columnName] != null)
                    {
                        if(needApplyGrouping)
                            _gridControl.GroupBy(columnName);
                        else
                            _gridControl.UngroupBy(columnName);
                        unUsedGroupingList.Remove(columnName);
                    }
                }
            }
            // Default group columns not covered by SortedColumns are grouped after those that are.
            foreach (var columnName in _groupingList)
            {
                if (unUsedGroupingList.Contains(columnName))
                {
                    _gridControl.GroupBy(columnName);
                    unUsedGroupingList.Remove(columnName);
                }
            }
            foreach (var columnName in unUsedGroupingList)
                _gridControl.UngroupBy(columnName);
            // Grouping has changed, so the custom count item is rebuilt on the new column set.
            RecalcTotalSummary();
        }
        
        private void View_FilterEditorCreated(object sender, FilterEditorEventArgs e)
        {
            // Every new filter editor is hooked, so ShowCustomEditor applies to each one.
            e.FilterControl.BeforeShowValueEditor += ShowCustomEditor;
        }

        private void RecalcGridColumnsWidth()
        {
            // Each column is fitted to its content, capped at 200. For example, a best fit of 350
            // becomes 200, while 120 stays 120.
            foreach (var column in _gridControl.Columns)
                column.Width = Math.Min(_defaultTableView.CalcColumnBestFitWidth(column), 200);
            // Saving is attached only after widths are set, so the layout changes made during
            // loading are not saved.
            NotifyGridSettingsChanges(true);
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification = "Control with name _allElementsComboBoxItem is a class member.")]
        public GridDataViewer(GridControl gridControl, ReportParameters reportParameters, ReportData reportData)
            : base(reportParameters, reportData)
        {
            _gridControl = gridControl;
            // This TableView is used for the best-fit width pass, the total summary flag and
            // printing.
            _defaultTableView = _gridControl.View as TableView;
        }

        public ICommand NavigateToLinkCommand
        {
            get
            {
                // The command is created on first access and then reused. Only a ReviewDetails
                // parameter leads to navigation, through a review URI built from its ReviewId and
                // ProjectId; any other parameter is ignored.
                return _navigateToLinkCommand ??
                       (_navigateToLinkCommand = new DelegateCommand(linkElement =>
                       {
                           var reviewDetails = linkElement as ReviewDetails;
                           if (reviewDetails != null)
                               ReviewUriHandler.NavigateToUri(new Uri(ReviewUriHandler.GetReviewUri(reviewDetails.ReviewId, reviewDetails.ProjectId.ToString())));
                       }));
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
        public override bool HasDefaultSettings
        {
            get
            {
                if (ReportParameters == null)
                    return true;
                var reportSettings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType);
                if (reportSettings == null)
                    return true;
                if (!string.IsNullOrEmpty(reportSettings.FilterString))
                    return false;
                if (reportSettings.HiddenColumns != null && reportSettings.HiddenColumns.Count > 0)
                    return false;
                if (reportSettings.SortedColumns != null)
                {
                    // Saved names missing from the grid are dropped, and the rest are compared
                    // with the grid's column collection order. For example, saved [B, A, X]
                    // against columns [A, B] gives [B, A] versus [A, B], so the result is false.
                    var sortedColumns = new List<string>(reportSettings.SortedColumns);
                    var currentSortedColumns = _gridControl.Columns.Where(column => sortedColumns.Contains(column.FieldName)).Select(column => column.FieldName).ToList();
                    sortedColumns.RemoveAll(item => !currentSortedColumns.Contains(item));
                    if (sortedColumns.Count != currentSortedColumns.Count)
                        return false;
                    for (var ind = 0; ind < sortedColumns.Count; ind++)
                        if (sortedColumns[ind] != currentSortedColumns[ind])
                            return false;
                }
                // An entry only counts when its value differs from the default list.
                // SaveGridSettings writes only such entries, so in practice any entry makes this
                // false.
                if (reportSettings.GroupColumns != null)
                    foreach (var item in reportSettings.GroupColumns)
                        if (_groupingList.Contains(item.Key) != item.Value)
                            return false;
                return true;
            }
        }

        /// <summary>
        /// Grid handlers are attached before loading, so the load already uses the custom sort,
        /// summary and group text.
        /// </summary>
        public override void Show()
        {
            _gridControl.Visibility = Visibility.Visible;
            _gridControl.CustomColumnSort += GridControlCustomColumnSort;
            _gridControl.CustomSummary += GridControlCustomSummary;
            _gridControl.CustomGroupDisplayText += GridControlCustomGroupDisplayText;
            LoadGridControl(ReportData);
        }

        public override void Hide()
        {
            // Clearing ItemsSource releases the data table. Detaching the handlers stops events
            // from a hidden grid saving settings.
            _gridControl.ItemsSource = null;
            _gridControl.Visibility = Visibility.Hidden;
            _gridControl.CustomColumnSort -= GridControlCustomColumnSort;
            _gridControl.CustomSummary -= GridControlCustomSummary;
            _gridControl.CustomGroupDisplayText -= GridControlCustomGroupDisplayText;
            NotifyGridSettingsChanges(false);
        }

        public override void Print(DocumentPreviewWindow previewWindow, string documentName)
        {
            var link = new PrintableControlLink(_defaultTableView);
            try
            {
                // The flag is true while the document is created and previewed, so printed status
                // group rows use the converter text. It is reset after the dialog closes.
                _notifyGridSettingsChanges = true;
                previewWindow.Model = new GridReportPreviewModel(link);
                link.DocumentName = documentName;
                link.CreateDocument(true);
                previewWindow.ShowDialog();
                _notifyGridSettingsChanges = false;
            }
            finally
            {
                link.Dispose();
            }
        }

        /// <summary>
        /// Deletes the stored settings and reapplies the defaults. Saving stays detached during the
        /// reapply so the defaults are not written back right away.
        /// </summary>
        public override void Reset()
        {
            NotifyGridSettingsChanges(false);
            ReviewAssistantOptions.Instance.ReportOptions.RemoveReportSettings(ReportParameters.ReportType);
            LoadGridSettings();
            OnPropertyChanged("HasDefaultSettings");
            NotifyGridSettingsChanges(true);
        }

        public override void EditFilter()
        {
            _gridControl.View.ShowFilterEditor(null);
        }

        /// <summary>
        /// Value of the custom group summary. It sorts by Total, and any object that is not a
        /// GroupSummaryValue compares as lower.
        /// </summary>
        private sealed class GroupSummaryValue : IComparable
        {
            public int Total { get; set; }

            public int TotalGroupCount { get; set; }

            public override string ToString()
            {
                // With no known parent count, only the row count is shown, and no ratio against
                // zero is computed.
                if (TotalGroupCount == 0)
                    return string.Format(CultureInfo.InvariantCulture, DataTableCommand.CommentsHiddenGroup, Total);
                return string.Format(CultureInfo.InvariantCulture, DataTableCommand.CommentsHiddenGroupRatio, Total, (double)Total / TotalGroupCount);
            }

            public int CompareTo(object obj)
            {
                var other = obj as GroupSummaryValue;
                if (other != null)
                    return Total.CompareTo(other.Total);
                return 1;
            }
        }
    }
}

// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer/CustomTableView: CustomColumnSort, CustomGroupDisplayText, CustomSummary, ShowFilterPopup,
// FilterEditorCreated; 002 ChooseFilesDialog: CustomBestFit, NodeExpanded/NodeCollapsed).
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Data of <see cref="GridControl.CustomColumnSort"/>: set Result and Handled to order two values.</summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        internal CustomColumnSortEventArgs(GridColumn column, object value1, object value2)
        {
            Column = column;
            Value1 = value1;
            Value2 = value2;
        }

        public GridColumn Column { get; private set; }

        public object Value1 { get; private set; }

        public object Value2 { get; private set; }

        public int Result { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    /// <summary>Data of <see cref="GridControl.CustomGroupDisplayText"/>: set DisplayText for a group row.</summary>
    public class CustomGroupDisplayTextEventArgs : EventArgs
    {
        internal CustomGroupDisplayTextEventArgs(GridColumn column, object value, string displayText)
        {
            Column = column;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; private set; }

        public object Value { get; private set; }

        public string DisplayText { get; set; }
    }

    public delegate void CustomGroupDisplayTextEventHandler(object sender, CustomGroupDisplayTextEventArgs e);

    /// <summary>Data of <see cref="GridControl.CustomSummary"/>: raised at Start, once per row (Calculate) and at
    /// Finalize, where TotalValue is taken as the summary's value.</summary>
    public class CustomSummaryEventArgs : EventArgs
    {
        internal CustomSummaryEventArgs(bool isGroupSummary, int groupRowHandle)
        {
            IsGroupSummary = isGroupSummary;
            GroupRowHandle = groupRowHandle;
        }

        public bool IsGroupSummary { get; private set; }

        public CustomSummaryProcess SummaryProcess { get; internal set; }

        public int GroupRowHandle { get; private set; }

        public object TotalValue { get; set; }
    }

    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

    /// <summary>Data of <see cref="DataViewBase.ShowFilterPopup"/>: the column and the drop-down whose items can be replaced.</summary>
    public class FilterPopupEventArgs : EventArgs
    {
        internal FilterPopupEventArgs(ColumnBase column, ComboBoxEdit comboBoxEdit)
        {
            Column = column;
            ComboBoxEdit = comboBoxEdit;
        }

        public ColumnBase Column { get; private set; }

        public ComboBoxEdit ComboBoxEdit { get; private set; }
    }

    public delegate void FilterPopupEventHandler(object sender, FilterPopupEventArgs e);

    /// <summary>Data of <see cref="DataViewBase.FilterEditorCreated"/>: set Handled when the handler shows the editor itself.</summary>
    public class FilterEditorEventArgs : EventArgs
    {
        internal FilterEditorEventArgs(FilterControl filterControl)
        {
            FilterControl = filterControl;
        }

        public FilterControl FilterControl { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void FilterEditorEventHandler(object sender, FilterEditorEventArgs e);

    /// <summary>Data of <see cref="TreeListView.CustomBestFit"/>: set BestFitRows to the row handles to measure.</summary>
    public class CustomBestFitEventArgs : EventArgs
    {
        internal CustomBestFitEventArgs(ColumnBase column)
        {
            Column = column;
        }

        public ColumnBase Column { get; private set; }

        public IEnumerable<int> BestFitRows { get; set; }
    }

    public delegate void CustomBestFitEventHandler(object sender, CustomBestFitEventArgs e);
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>Data of the tree list's node events.</summary>
    public class TreeListNodeEventArgs : RoutedEventArgs
    {
        internal TreeListNodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    public delegate void TreeListNodeEventHandler(object sender, TreeListNodeEventArgs e);
}

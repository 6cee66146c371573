// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 ReportsControl/GridDataViewer/CustomTableView: DataControlBase.AllowInfiniteGridSize, DataViewBase events
// ShowFilterPopup/FilterEditorCreated/HiddenColumnChooser, ShowFixedTotalSummary, ShowFilterEditor, DataControl,
// the filter editor container read by reflection (fields "containerManager", "FilterEditorFloatingContainer"),
// GridViewBase.VisibleColumnsProperty; 002 ChooseFilesDialog: ShowIndicator, ShowColumnHeaders, AllowEditing).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Filtering;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Base of the data controls (grid, tree list): holds the data and shows it through its view.</summary>
    public abstract class DataControlBase : Control
    {
        internal const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged()));

        private Border rootBorder;

        protected DataControlBase()
        {
            Template = new ControlTemplate(GetType()) { VisualTree = new FrameworkElementFactory(typeof(Border), "PART_Root") };
        }

        /// <summary>Lets a data control be measured with an unbounded size (the stand-in sizes to its content then).</summary>
        public static bool AllowInfiniteGridSize { get; set; }

        /// <summary>The data: a DataTable/DataView, an IListSource or any IEnumerable.</summary>
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        internal abstract DataViewBase ViewCore { get; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (rootBorder != null)
                rootBorder.Child = null;
            rootBorder = GetTemplateChild("PART_Root") as Border;
            UpdateViewHost();
        }

        internal abstract void OnItemsSourceChanged();

        /// <summary>Puts the current view into the control.</summary>
        internal void UpdateViewHost()
        {
            if (rootBorder == null)
                return;
            var view = ViewCore;
            if (view != null && view.Parent is Border && view.Parent != rootBorder)
                ((Border)view.Parent).Child = null;
            rootBorder.Child = view;
        }
    }

    /// <summary>Base of the views: how a data control shows its rows.</summary>
    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty ShowFixedTotalSummaryProperty = DependencyProperty.Register(
            "ShowFixedTotalSummary", typeof(bool), typeof(DataViewBase), new PropertyMetadata(false, OnLayoutPropertyChanged));

        public static readonly DependencyProperty ShowIndicatorProperty = DependencyProperty.Register(
            "ShowIndicator", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true, OnLayoutPropertyChanged));

        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register(
            "ShowColumnHeaders", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true, OnLayoutPropertyChanged));

        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));

        // Read by the callers through reflection: the open filter editor's container.
        internal FloatingContainer containerManager;
        internal FloatingContainer FilterEditorFloatingContainer;

        private Border rootBorder;

        protected DataViewBase()
        {
            Template = new ControlTemplate(GetType()) { VisualTree = new FrameworkElementFactory(typeof(Border), "PART_Root") };
        }

        /// <summary>Raised when a column's filter drop-down opens; its items can be replaced.</summary>
        public event FilterPopupEventHandler ShowFilterPopup;

        /// <summary>Raised when the filter editor has been created; set Handled to show it yourself.</summary>
        public event FilterEditorEventHandler FilterEditorCreated;

        /// <summary>Raised when the column chooser has been closed.</summary>
        public event RoutedEventHandler HiddenColumnChooser;

        /// <summary>The control this view shows.</summary>
        public DataControlBase DataControl { get; internal set; }

        /// <summary>Show the panel with the total summaries whose alignment is set.</summary>
        public bool ShowFixedTotalSummary
        {
            get { return (bool)GetValue(ShowFixedTotalSummaryProperty); }
            set { SetValue(ShowFixedTotalSummaryProperty, value); }
        }

        public bool ShowIndicator
        {
            get { return (bool)GetValue(ShowIndicatorProperty); }
            set { SetValue(ShowIndicatorProperty, value); }
        }

        public bool ShowColumnHeaders
        {
            get { return (bool)GetValue(ShowColumnHeadersProperty); }
            set { SetValue(ShowColumnHeadersProperty, value); }
        }

        /// <summary>Let cells be edited (the stand-in views show values only).</summary>
        public bool AllowEditing
        {
            get { return (bool)GetValue(AllowEditingProperty); }
            set { SetValue(AllowEditingProperty, value); }
        }

        /// <summary>Opens the filter editor for the data control's rows.</summary>
        public void ShowFilterEditor(ColumnBase defaultColumn)
        {
            var source = DataControl as IFilterSource;
            var grid = DataControl as GridControl;
            var filterControl = new FilterControl { SourceControl = DataControl, FilterCriteria = grid == null ? null : grid.FilterCriteria };
            var args = new FilterEditorEventArgs(filterControl);
            var handler = FilterEditorCreated;
            if (handler != null)
                handler(this, args);
            FloatingContainer container;
            if (args.Handled)
                container = FindContainer(filterControl);
            else
            {
                var parameters = new FloatingContainerParameters { Title = "Filter Editor", AllowSizing = true, ShowApplyButton = source != null };
                container = FloatingContainer.ShowDialogContent(filterControl, DataControl, new Size(500, 350), parameters, DataControl);
            }
            containerManager = container;
            if (container != null)
                container.Hidden += OnFilterEditorHidden;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (rootBorder != null)
                rootBorder.Child = null;
            rootBorder = GetTemplateChild("PART_Root") as Border;
            if (rootBorder != null)
                rootBorder.Child = Root;
        }

        /// <summary>The element tree of the view.</summary>
        internal abstract FrameworkElement Root { get; }

        internal virtual void OnLayoutChanged()
        {
        }

        internal void RaiseShowFilterPopup(FilterPopupEventArgs args)
        {
            var handler = ShowFilterPopup;
            if (handler != null)
                handler(this, args);
        }

        internal void RaiseHiddenColumnChooser()
        {
            var handler = HiddenColumnChooser;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }

        private static FloatingContainer FindContainer(FrameworkElement element)
        {
            DependencyObject current = element;
            while (current != null && !(current is FloatingContainer))
                current = LogicalTreeHelper.GetParent(current);
            return (FloatingContainer)current;
        }

        private void OnFilterEditorHidden(object sender, RoutedEventArgs e)
        {
            ((FloatingContainer)sender).Hidden -= OnFilterEditorHidden;
            if (containerManager == sender)
                containerManager = null;
        }

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataViewBase)d).OnLayoutChanged();
        }
    }

    /// <summary>Base of the grid views.</summary>
    public abstract class GridViewBase : DataViewBase
    {
        private static readonly DependencyPropertyKey VisibleColumnsPropertyKey = DependencyProperty.RegisterReadOnly(
            "VisibleColumns", typeof(IList<ColumnBase>), typeof(GridViewBase), new PropertyMetadata(new List<ColumnBase>()));

        /// <summary>The shown columns in their order (changes when a column is shown, hidden, moved or grouped).</summary>
        public static readonly DependencyProperty VisibleColumnsProperty = VisibleColumnsPropertyKey.DependencyProperty;

        public IList<ColumnBase> VisibleColumns
        {
            get { return (IList<ColumnBase>)GetValue(VisibleColumnsProperty); }
        }

        internal GridControl Grid
        {
            get { return DataControl as GridControl; }
        }

        internal void UpdateVisibleColumns(IList<ColumnBase> columns)
        {
            if (!columns.SequenceEqual(VisibleColumns))
                SetValue(VisibleColumnsPropertyKey, columns);
        }

        /// <summary>The grid's columns, rows or summaries changed.</summary>
        internal abstract void OnDataChanged();

        internal abstract void OnColumnsChanged();
    }
}

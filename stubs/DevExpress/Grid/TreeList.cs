// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (002 ChooseFilesDialog.xaml: TreeListControl ItemsSource/Columns/View, TreeListColumn FieldName, TreeListView
// TreeDerivationMode/ChildNodesPath/ShowCheckboxes/ShowColumnHeaders/ShowIndicator/AllowEditing;
// ChooseFilesDialog.xaml.cs: TreeListNodeIterator(Nodes[, visibleOnly]) MoveNext/Current, TreeListNode Content/
// IsChecked/IsExpanded/ParentNode/RowHandle, TreeListView Nodes/NodeExpanded/NodeCollapsed/CustomBestFit/
// TotalNodesCount/GetNodeByRowHandle/GetRowElementByRowHandle/GetNodeVisibleIndex/ScrollContentPresenter/
// CalcColumnBestFitWidth, RowControl, ThemeManager.SetThemeName).
// Nodes are made from the items and their child collections (ChildNodesPath); the view lists the shown nodes
// (virtualized) with an expander, a check box and the columns' text. Row handles number all nodes in tree order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    /// <summary>How the tree is made from the items.</summary>
    public enum TreeDerivationMode
    {
        /// <summary>Each item is a root node (no key/parent fields are read by the stand-in).</summary>
        Selfreference,

        /// <summary>An item's children are the collection in its <see cref="TreeListView.ChildNodesPath"/> property.</summary>
        ChildNodesSelector
    }

    /// <summary>A node of a tree list: an item with its child nodes.</summary>
    public class TreeListNode : INotifyPropertyChanged
    {
        private bool? isChecked = false;
        private bool isExpanded;

        internal TreeListNode(TreeListView view, object content, TreeListNode parent)
        {
            View = view;
            Content = content;
            ParentNode = parent;
            Nodes = new TreeListNodeCollection();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The item the node shows.</summary>
        public object Content { get; private set; }

        public TreeListNode ParentNode { get; private set; }

        public TreeListNodeCollection Nodes { get; private set; }

        /// <summary>Position of the node among all nodes in tree order.</summary>
        public int RowHandle { get; internal set; }

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
                if (View != null)
                    View.OnNodeExpandedChanged(this);
            }
        }

        internal TreeListView View { get; private set; }

        internal int Level
        {
            get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
        }

        internal bool IsShown
        {
            get { return ParentNode == null || ParentNode.IsExpanded && ParentNode.IsShown; }
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public class TreeListNodeCollection : Collection<TreeListNode>
    {
    }

    /// <summary>Walks nodes and their descendants in tree order; with visibleOnly, skips the children of collapsed nodes.</summary>
    public class TreeListNodeIterator : IEnumerator<TreeListNode>
    {
        private readonly IList<TreeListNode> startNodes;
        private readonly bool visibleOnly;
        private readonly Stack<TreeListNode> pending = new Stack<TreeListNode>();
        private TreeListNode current;

        public TreeListNodeIterator(TreeListNodeCollection startNodes)
            : this(startNodes, false)
        {
        }

        public TreeListNodeIterator(TreeListNodeCollection startNodes, bool visibleOnly)
        {
            this.startNodes = startNodes == null ? new List<TreeListNode>() : startNodes.ToList();
            this.visibleOnly = visibleOnly;
            Reset();
        }

        public TreeListNode Current
        {
            get { return current; }
        }

        object IEnumerator.Current
        {
            get { return current; }
        }

        public bool MoveNext()
        {
            if (pending.Count == 0)
            {
                current = null;
                return false;
            }
            current = pending.Pop();
            if (!visibleOnly || current.IsExpanded)
                for (int i = current.Nodes.Count - 1; i >= 0; i--)
                    pending.Push(current.Nodes[i]);
            return true;
        }

        public void Reset()
        {
            pending.Clear();
            current = null;
            for (int i = startNodes.Count - 1; i >= 0; i--)
                pending.Push(startNodes[i]);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A tree of items shown with columns.</summary>
    public class TreeListControl : DataControlBase, IColumnOwner
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(TreeListView), typeof(TreeListControl), new PropertyMetadata(null, (d, e) => ((TreeListControl)d).OnViewChanged((TreeListView)e.OldValue)));

        private readonly TreeListColumnCollection columns = new TreeListColumnCollection();

        public TreeListControl()
        {
            columns.CollectionChanged += OnColumnsCollectionChanged;
            View = new TreeListView();
        }

        public TreeListColumnCollection Columns
        {
            get { return columns; }
        }

        public TreeListView View
        {
            get { return (TreeListView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        internal override DataViewBase ViewCore
        {
            get { return View; }
        }

        DataViewBase IColumnOwner.OwnerView
        {
            get { return View; }
        }

        void IColumnOwner.OnColumnChanged(ColumnBase column, DependencyProperty property)
        {
            if (View != null)
                View.OnColumnsChanged();
        }

        internal override void OnItemsSourceChanged()
        {
            if (View != null)
                View.RebuildNodes();
        }

        private void OnViewChanged(TreeListView oldView)
        {
            if (oldView != null)
                oldView.DataControl = null;
            if (View != null)
            {
                View.DataControl = this;
                View.RebuildNodes();
            }
            UpdateViewHost();
        }

        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TreeListColumn column in e.OldItems)
                    column.Owner = null;
            foreach (var column in columns)
                column.Owner = this;
            if (View != null)
                View.OnColumnsChanged();
        }
    }

    /// <summary>Shows a tree list's nodes.</summary>
    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty TreeDerivationModeProperty = DependencyProperty.Register(
            "TreeDerivationMode", typeof(TreeDerivationMode), typeof(TreeListView), new PropertyMetadata(TreeDerivationMode.Selfreference, (d, e) => ((TreeListView)d).RebuildNodes()));

        public static readonly DependencyProperty ChildNodesPathProperty = DependencyProperty.Register(
            "ChildNodesPath", typeof(string), typeof(TreeListView), new PropertyMetadata(null, (d, e) => ((TreeListView)d).RebuildNodes()));

        public static readonly DependencyProperty ShowCheckboxesProperty = DependencyProperty.Register(
            "ShowCheckboxes", typeof(bool), typeof(TreeListView), new PropertyMetadata(false, (d, e) => ((TreeListView)d).OnColumnsChanged()));

        private const double LevelIndent = 16;
        private const double ExpanderWidth = 16;
        private const double CheckBoxWidth = 20;
        private const double IndicatorWidth = 12;
        private const double CellPadding = 8;

        private readonly TreeListNodeCollection nodes = new TreeListNodeCollection();
        private readonly List<TreeListNode> allNodes = new List<TreeListNode>();
        private readonly ObservableCollection<TreeListNode> shownNodes = new ObservableCollection<TreeListNode>();
        private readonly Dictionary<TreeListNode, int> shownIndexes = new Dictionary<TreeListNode, int>();
        private readonly Dictionary<TreeListNode, RowControl> rowElements = new Dictionary<TreeListNode, RowControl>();
        private readonly DockPanel root = new DockPanel();
        private readonly StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly NodeRowsControl rows;

        public TreeListView()
        {
            rows = new NodeRowsControl(this) { ItemsSource = shownNodes };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(rows);
        }

        public event TreeListNodeEventHandler NodeExpanded;

        public event TreeListNodeEventHandler NodeCollapsed;

        /// <summary>Raised when a column's best width is measured: set BestFitRows to the rows to measure.</summary>
        public event CustomBestFitEventHandler CustomBestFit;

        public TreeDerivationMode TreeDerivationMode
        {
            get { return (TreeDerivationMode)GetValue(TreeDerivationModeProperty); }
            set { SetValue(TreeDerivationModeProperty, value); }
        }

        /// <summary>The item property that holds an item's children.</summary>
        public string ChildNodesPath
        {
            get { return (string)GetValue(ChildNodesPathProperty); }
            set { SetValue(ChildNodesPathProperty, value); }
        }

        public bool ShowCheckboxes
        {
            get { return (bool)GetValue(ShowCheckboxesProperty); }
            set { SetValue(ShowCheckboxesProperty, value); }
        }

        /// <summary>The root nodes.</summary>
        public TreeListNodeCollection Nodes
        {
            get { return nodes; }
        }

        public int TotalNodesCount
        {
            get { return allNodes.Count; }
        }

        /// <summary>The presenter of the scrolled rows (its templated parent is the rows' ScrollViewer).</summary>
        public FrameworkElement ScrollContentPresenter
        {
            get
            {
                var viewer = rows.ScrollViewer;
                if (viewer == null)
                    return null;
                viewer.ApplyTemplate();
                return viewer.Template.FindName("PART_ScrollContentPresenter", viewer) as FrameworkElement;
            }
        }

        internal override FrameworkElement Root
        {
            get { return root; }
        }

        internal IList<TreeListColumn> Columns
        {
            get
            {
                var control = DataControl as TreeListControl;
                return control == null ? new List<TreeListColumn>() : control.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ToList();
            }
        }

        public TreeListNode GetNodeByRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < allNodes.Count ? allNodes[rowHandle] : null;
        }

        /// <summary>The element that shows the row, or null when the row isn't on screen.</summary>
        public FrameworkElement GetRowElementByRowHandle(int rowHandle)
        {
            var node = GetNodeByRowHandle(rowHandle);
            RowControl row;
            return node != null && rowElements.TryGetValue(node, out row) ? row : null;
        }

        /// <summary>Position of the node among the shown (not collapsed away) nodes; -1 when it is hidden.</summary>
        public int GetNodeVisibleIndex(TreeListNode node)
        {
            int index;
            return node != null && shownIndexes.TryGetValue(node, out index) ? index : -1;
        }

        /// <summary>The width that shows the column's text in the measured rows (all rows unless CustomBestFit names some).</summary>
        public double CalcColumnBestFitWidth(ColumnBase column)
        {
            if (column == null)
                return 0;
            var args = new CustomBestFitEventArgs(column);
            var handler = CustomBestFit;
            if (handler != null)
                handler(this, args);
            var measured = args.BestFitRows != null ? args.BestFitRows.Select(GetNodeByRowHandle).Where(n => n != null) : allNodes;
            var columns = Columns;
            bool first = columns.Count > 0 && columns[0] == column;
            double width = 0;
            foreach (var node in measured)
            {
                double text = MeasureText(GetCellText(node, column)) + CellPadding;
                if (first)
                    text += node.Level * LevelIndent + ExpanderWidth + (ShowCheckboxes ? CheckBoxWidth : 0);
                width = Math.Max(width, text);
            }
            return Math.Ceiling(width);
        }

        internal void RebuildNodes()
        {
            nodes.Clear();
            var control = DataControl as TreeListControl;
            var items = control == null ? null : control.ItemsSource as IEnumerable;
            if (items != null)
                foreach (var item in items)
                    nodes.Add(CreateNode(item, null));
            Renumber();
            UpdateShownNodes();
        }

        internal void OnNodeExpandedChanged(TreeListNode node)
        {
            UpdateShownNodes();
            var handler = node.IsExpanded ? NodeExpanded : NodeCollapsed;
            if (handler != null)
                handler(this, new TreeListNodeEventArgs(node));
        }

        internal void OnColumnsChanged()
        {
            header.Children.Clear();
            header.Visibility = ShowColumnHeaders ? Visibility.Visible : Visibility.Collapsed;
            if (ShowIndicator)
                header.Children.Add(new Border { Width = IndicatorWidth });
            foreach (var column in Columns)
            {
                var text = new TextBlock { Text = column.FieldName, FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
                text.SetBinding(MinWidthProperty, new Binding("MinWidth") { Source = column });
                header.Children.Add(text);
            }
            foreach (var row in rowElements.Values)
                row.Build();
        }

        internal override void OnLayoutChanged()
        {
            if (header != null)
                OnColumnsChanged();
        }

        internal void OnRowPrepared(RowControl row, TreeListNode node)
        {
            rowElements[node] = row;
        }

        internal void OnRowCleared(RowControl row, TreeListNode node)
        {
            RowControl current;
            if (node != null && rowElements.TryGetValue(node, out current) && current == row)
                rowElements.Remove(node);
        }

        internal static string GetCellText(TreeListNode node, ColumnBase column)
        {
            object content = node.Content;
            object value = content == null || string.IsNullOrEmpty(column.FieldName) ? null : GetProperty(content, column.FieldName);
            return column.GetDisplayText(value);
        }

        internal double Indent(TreeListNode node)
        {
            return node.Level * LevelIndent;
        }

        private TreeListNode CreateNode(object item, TreeListNode parent)
        {
            var node = new TreeListNode(this, item, parent);
            if (TreeDerivationMode == TreeDerivationMode.ChildNodesSelector && !string.IsNullOrEmpty(ChildNodesPath) && item != null)
            {
                var children = GetProperty(item, ChildNodesPath) as IEnumerable;
                if (children != null && !(children is string))
                    foreach (var child in children)
                        node.Nodes.Add(CreateNode(child, node));
            }
            return node;
        }

        private static object GetProperty(object item, string name)
        {
            var property = TypeDescriptor.GetProperties(item)[name];
            return property == null ? null : property.GetValue(item);
        }

        private void Renumber()
        {
            allNodes.Clear();
            var iterator = new TreeListNodeIterator(nodes);
            while (iterator.MoveNext())
            {
                iterator.Current.RowHandle = allNodes.Count;
                allNodes.Add(iterator.Current);
            }
        }

        private void UpdateShownNodes()
        {
            var shown = new List<TreeListNode>();
            var iterator = new TreeListNodeIterator(nodes, true);
            while (iterator.MoveNext())
                shown.Add(iterator.Current);
            shownIndexes.Clear();
            for (int i = 0; i < shown.Count; i++)
                shownIndexes[shown[i]] = i;
            shownNodes.Clear();
            foreach (var node in shown)
                shownNodes.Add(node);
        }

        private double MeasureText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        /// <summary>The virtualized list of shown rows.</summary>
        private sealed class NodeRowsControl : ItemsControl
        {
            private readonly TreeListView view;

            internal NodeRowsControl(TreeListView view)
            {
                this.view = view;
                VirtualizingPanel.SetIsVirtualizing(this, true);
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
                var viewer = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ScrollViewer");
                viewer.SetValue(ScrollViewer.CanContentScrollProperty, true);
                viewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
                viewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
                viewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
                Template = new ControlTemplate(typeof(ItemsControl)) { VisualTree = viewer };
            }

            internal ScrollViewer ScrollViewer
            {
                get
                {
                    ApplyTemplate();
                    return Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
                }
            }

            protected override DependencyObject GetContainerForItemOverride()
            {
                return new RowControl(view);
            }

            protected override bool IsItemItsOwnContainerOverride(object item)
            {
                return item is RowControl;
            }

            protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
            {
                base.PrepareContainerForItemOverride(element, item);
                ((RowControl)element).Show((TreeListNode)item);
            }

            protected override void ClearContainerForItemOverride(DependencyObject element, object item)
            {
                ((RowControl)element).Show(null);
                base.ClearContainerForItemOverride(element, item);
            }
        }
    }

    /// <summary>The element that shows one row of a tree list.</summary>
    public class RowControl : ContentControl
    {
        private readonly TreeListView view;
        private TreeListNode node;

        internal RowControl(TreeListView view)
        {
            this.view = view;
            IsTabStop = false;
        }

        internal void Show(TreeListNode value)
        {
            if (node != null)
            {
                node.PropertyChanged -= OnNodePropertyChanged;
                view.OnRowCleared(this, node);
            }
            node = value;
            if (node != null)
            {
                node.PropertyChanged += OnNodePropertyChanged;
                view.OnRowPrepared(this, node);
            }
            Build();
        }

        internal void Build()
        {
            if (node == null)
            {
                Content = null;
                return;
            }
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            if (view.ShowIndicator)
                panel.Children.Add(new Border { Width = 12 });
            var columns = view.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                var cell = new StackPanel { Orientation = Orientation.Horizontal };
                cell.SetBinding(MinWidthProperty, new Binding("MinWidth") { Source = column });
                if (!double.IsNaN(column.Width))
                    cell.Width = column.Width;
                if (i == 0)
                {
                    cell.Children.Add(new Border { Width = view.Indent(node) });
                    var expander = new ToggleButton { Width = 16, Height = 16, Padding = new Thickness(0), BorderThickness = new Thickness(0), Background = Brushes.Transparent, Focusable = false, Content = node.IsExpanded ? "\u25BE" : "\u25B8" };
                    expander.Visibility = node.Nodes.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                    expander.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Source = node, Mode = BindingMode.TwoWay });
                    cell.Children.Add(expander);
                    if (view.ShowCheckboxes)
                    {
                        var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) };
                        check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Source = node, Mode = BindingMode.TwoWay });
                        cell.Children.Add(check);
                    }
                }
                cell.Children.Add(new TextBlock { Text = TreeListView.GetCellText(node, column), Margin = new Thickness(2, 1, 6, 1), VerticalAlignment = VerticalAlignment.Center });
                panel.Children.Add(cell);
            }
            Content = panel;
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
                Build();
        }
    }
}

// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer/PageDataViewer/CustomTableView: FilterControl { FilterColumns, BeforeShowValueEditor,
// ShowBorder, SourceControl, FilterCriteria }, FilterColumn { FieldName, ColumnType },
// ShowValueEditorEventArgs { CurrentNode.FirstOperand.PropertyName, CustomEditSettings }).
// The editor shows the filter as a list of "column, operator, value" conditions joined by And; a filter
// that can't be shown that way is edited as criteria text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors.Filtering
{
    /// <summary>A column the filter editor offers.</summary>
    public class FilterColumn
    {
        public string FieldName { get; set; }

        public Type ColumnType { get; set; }
    }

    /// <summary>A condition of the filter editor.</summary>
    public class ClauseNode
    {
        internal ClauseNode(OperandProperty firstOperand)
        {
            FirstOperand = firstOperand;
        }

        /// <summary>The column the condition tests.</summary>
        public OperandProperty FirstOperand { get; private set; }
    }

    /// <summary>Data of <see cref="FilterControl.BeforeShowValueEditor"/>: set CustomEditSettings to choose the value editor.</summary>
    public class ShowValueEditorEventArgs : EventArgs
    {
        internal ShowValueEditorEventArgs(ClauseNode currentNode)
        {
            CurrentNode = currentNode;
        }

        public ClauseNode CurrentNode { get; private set; }

        public BaseEditSettings CustomEditSettings { get; set; }
    }

    public delegate void ShowValueEditorEventHandler(object sender, ShowValueEditorEventArgs e);

    /// <summary>A data control whose rows a filter editor can filter.</summary>
    internal interface IFilterSource
    {
        IEnumerable<FilterColumn> GetFilterColumns();

        void ApplyFilter(CriteriaOperator criteria);
    }

    /// <summary>Edits a filter over the columns of its source (a DataTable or a grid).</summary>
    public class FilterControl : Control, IDialogContent
    {
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(FilterControl), new PropertyMetadata(null, (d, e) => ((FilterControl)d).OnFilterCriteriaChanged()));

        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(
            "ShowBorder", typeof(bool), typeof(FilterControl), new PropertyMetadata(true, (d, e) => ((FilterControl)d).UpdateBorder()));

        public static readonly DependencyProperty SourceControlProperty = DependencyProperty.Register(
            "SourceControl", typeof(object), typeof(FilterControl), new PropertyMetadata(null, (d, e) => ((FilterControl)d).Rebuild()));

        private static readonly string[] Operations = { "=", "<>", "<", "<=", ">", ">=", "Like", "Is Null", "Is Not Null" };

        private readonly StackPanel clausePanel = new StackPanel();
        private readonly TextBox criteriaTextBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };
        private readonly Button addButton = new Button { Content = "Add condition", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(6, 1, 6, 1) };
        private readonly DockPanel root = new DockPanel();
        private readonly List<Clause> clauses = new List<Clause>();
        private Border rootBorder;
        private bool textMode;
        private bool updating;

        public FilterControl()
        {
            Template = new ControlTemplate(typeof(FilterControl)) { VisualTree = new FrameworkElementFactory(typeof(Border), "PART_Root") };
            addButton.Click += (sender, e) => AddClause();
            criteriaTextBox.TextChanged += (sender, e) => OnCriteriaTextChanged();
            DockPanel.SetDock(addButton, Dock.Bottom);
            DockPanel.SetDock(clausePanel, Dock.Top);
            root.Children.Add(addButton);
            root.Children.Add(criteriaTextBox);
            root.Children.Add(clausePanel);
            root.LastChildFill = false;
            Rebuild();
        }

        /// <summary>Raised before the value editor of a condition is shown.</summary>
        public event ShowValueEditorEventHandler BeforeShowValueEditor;

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        /// <summary>What is filtered: a DataTable (or DataView) or a grid control.</summary>
        public object SourceControl
        {
            get { return GetValue(SourceControlProperty); }
            set { SetValue(SourceControlProperty, value); }
        }

        /// <summary>The columns of the source.</summary>
        public IEnumerable<FilterColumn> FilterColumns
        {
            get
            {
                var source = SourceControl as IFilterSource;
                if (source != null)
                    return source.GetFilterColumns().ToList();
                var view = SourceControl as DataView;
                var table = view != null ? view.Table : SourceControl as DataTable;
                if (table != null)
                    return table.Columns.Cast<DataColumn>().Select(c => new FilterColumn { FieldName = c.ColumnName, ColumnType = c.DataType }).ToList();
                return new List<FilterColumn>();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (rootBorder != null)
                rootBorder.Child = null;
            rootBorder = GetTemplateChild("PART_Root") as Border;
            if (rootBorder != null)
            {
                rootBorder.Child = root;
                UpdateBorder();
            }
        }

        void IDialogContent.OnApply()
        {
            var source = SourceControl as IFilterSource;
            if (source != null)
                source.ApplyFilter(FilterCriteria);
        }

        private void UpdateBorder()
        {
            if (rootBorder == null)
                return;
            rootBorder.BorderBrush = SystemColors.ControlDarkBrush;
            rootBorder.BorderThickness = new Thickness(ShowBorder ? 1 : 0);
            rootBorder.Padding = new Thickness(4);
        }

        private void OnFilterCriteriaChanged()
        {
            if (!updating)
                Rebuild();
        }

        private void Rebuild()
        {
            clauses.Clear();
            clausePanel.Children.Clear();
            textMode = !TryReadClauses(FilterCriteria, clauses);
            criteriaTextBox.Visibility = textMode ? Visibility.Visible : Visibility.Collapsed;
            clausePanel.Visibility = textMode ? Visibility.Collapsed : Visibility.Visible;
            addButton.Visibility = clausePanel.Visibility;
            if (textMode)
            {
                updating = true;
                criteriaTextBox.Text = FilterCriteria == null ? string.Empty : FilterCriteria.ToString();
                updating = false;
                return;
            }
            foreach (var clause in clauses)
                clausePanel.Children.Add(CreateRow(clause));
        }

        /// <summary>Splits the criteria into "column operator value" conditions; false when it has other parts.</summary>
        private static bool TryReadClauses(CriteriaOperator criteria, List<Clause> result)
        {
            if (criteria == null)
                return true;
            foreach (var part in criteria.SplitAnd())
            {
                var binary = part as BinaryOperator;
                if (binary != null && binary.Left is OperandProperty && binary.Right is OperandValue && (int)binary.Kind <= (int)BinaryOperatorType.Like)
                {
                    result.Add(new Clause(((OperandProperty)binary.Left).PropertyName, BinaryOperator.GetSymbol(binary.Kind), ((OperandValue)binary.Right).Value));
                    continue;
                }
                var unary = part as UnaryOperator;
                bool negated = unary != null && unary.Kind == UnaryOperatorType.Not;
                if (negated)
                    unary = unary.Operand as UnaryOperator;
                if (unary != null && unary.Kind == UnaryOperatorType.IsNull && unary.Operand is OperandProperty)
                {
                    result.Add(new Clause(((OperandProperty)unary.Operand).PropertyName, negated ? "Is Not Null" : "Is Null", null));
                    continue;
                }
                result.Clear();
                return false;
            }
            return true;
        }

        private void AddClause()
        {
            var column = FilterColumns.FirstOrDefault();
            if (column == null)
                return;
            var clause = new Clause(column.FieldName, "=", null);
            clauses.Add(clause);
            clausePanel.Children.Add(CreateRow(clause));
            StoreCriteria();
        }

        private FrameworkElement CreateRow(Clause clause)
        {
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var remove = new Button { Content = "\u00D7", Width = 22, Margin = new Thickness(4, 0, 0, 0), ToolTip = "Remove condition" };
            DockPanel.SetDock(remove, Dock.Right);
            row.Children.Add(remove);

            var fields = new ComboBox { Width = 140, Margin = new Thickness(0, 0, 4, 0), ItemsSource = FilterColumns.Select(c => c.FieldName).ToList(), SelectedItem = clause.Field };
            DockPanel.SetDock(fields, Dock.Left);
            row.Children.Add(fields);

            var operations = new ComboBox { Width = 90, Margin = new Thickness(0, 0, 4, 0), ItemsSource = Operations, SelectedItem = clause.Operation };
            DockPanel.SetDock(operations, Dock.Left);
            row.Children.Add(operations);

            var valueHost = new ContentControl();
            row.Children.Add(valueHost);
            ShowValueEditor(clause, valueHost);

            remove.Click += (sender, e) =>
            {
                clauses.Remove(clause);
                clausePanel.Children.Remove(row);
                StoreCriteria();
            };
            fields.SelectionChanged += (sender, e) =>
            {
                clause.Field = (string)fields.SelectedItem;
                clause.Value = null;
                ShowValueEditor(clause, valueHost);
                StoreCriteria();
            };
            operations.SelectionChanged += (sender, e) =>
            {
                clause.Operation = (string)operations.SelectedItem;
                ShowValueEditor(clause, valueHost);
                StoreCriteria();
            };
            return row;
        }

        private void ShowValueEditor(Clause clause, ContentControl host)
        {
            if (clause.Operation == "Is Null" || clause.Operation == "Is Not Null")
            {
                host.Content = null;
                return;
            }
            var args = new ShowValueEditorEventArgs(new ClauseNode(new OperandProperty(clause.Field)));
            var handler = BeforeShowValueEditor;
            if (handler != null)
                handler(this, args);

            var comboSettings = args.CustomEditSettings as ComboBoxEditSettings;
            if (comboSettings != null)
            {
                var combo = new ComboBox { ItemsSource = comboSettings.ItemsSource, ItemTemplate = comboSettings.ItemTemplate, IsEditable = comboSettings.IsTextEditable };
                if (clause.Value != null && comboSettings.ItemsSource != null)
                    combo.SelectedItem = comboSettings.ItemsSource.Cast<object>().FirstOrDefault(item => CriteriaValues.AreEqual(item, clause.Value));
                combo.SelectionChanged += (sender, e) =>
                {
                    clause.Value = combo.SelectedItem;
                    StoreCriteria();
                };
                host.Content = combo;
                return;
            }
            var text = new TextBox { Text = CriteriaValues.ToText(clause.Value) };
            text.TextChanged += (sender, e) =>
            {
                clause.Value = ConvertText(text.Text, GetColumnType(clause.Field));
                StoreCriteria();
            };
            host.Content = text;
        }

        private Type GetColumnType(string field)
        {
            var column = FilterColumns.FirstOrDefault(c => c.FieldName == field);
            return column == null ? null : column.ColumnType;
        }

        private static object ConvertText(string text, Type type)
        {
            if (string.IsNullOrEmpty(text) || type == null || type == typeof(string))
                return text;
            type = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, text, true);
                var converter = TypeDescriptor.GetConverter(type);
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
            }
            catch (Exception exception)
            {
                if (exception is ArgumentException || exception is FormatException || exception is NotSupportedException || exception.InnerException is FormatException)
                    return text;
                throw;
            }
            return text;
        }

        private void StoreCriteria()
        {
            var parts = new List<CriteriaOperator>();
            foreach (var clause in clauses.Where(c => c.Field != null))
            {
                var property = new OperandProperty(clause.Field);
                if (clause.Operation == "Is Null")
                    parts.Add(new UnaryOperator(UnaryOperatorType.IsNull, property));
                else if (clause.Operation == "Is Not Null")
                    parts.Add(new UnaryOperator(UnaryOperatorType.Not, new UnaryOperator(UnaryOperatorType.IsNull, property)));
                else
                    parts.Add(new BinaryOperator(property, new OperandValue(clause.Value), (BinaryOperatorType)Array.IndexOf(Operations, clause.Operation)));
            }
            updating = true;
            try
            {
                FilterCriteria = CriteriaOperator.CombineAnd(parts);
            }
            finally
            {
                updating = false;
            }
        }

        private void OnCriteriaTextChanged()
        {
            if (updating)
                return;
            try
            {
                var criteria = CriteriaOperator.Parse(criteriaTextBox.Text);
                criteriaTextBox.ClearValue(Control.BorderBrushProperty);
                updating = true;
                try
                {
                    FilterCriteria = criteria;
                }
                finally
                {
                    updating = false;
                }
            }
            catch (FormatException)
            {
                criteriaTextBox.BorderBrush = Brushes.Red;
            }
        }

        private sealed class Clause
        {
            internal Clause(string field, string operation, object value)
            {
                Field = field;
                Operation = operation;
                Value = value;
            }

            internal string Field;
            internal string Operation;
            internal object Value;
        }
    }
}

// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CodeReviewDetailsReport's designer code and handlers: XRControl/XRLabel/XRRichText and their layout,
// font, colour, padding, alignment, style, data binding and BeforePrint members; the bands, group fields and
// sorting summaries; XRControlStyle; XRBinding; Parameters; PointFloat).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraPrinting;

namespace DevExpress.Utils
{
    /// <summary>A point in report units (hundredths of an inch).</summary>
    public struct PointFloat
    {
        public PointFloat(float x, float y)
            : this()
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }
}

namespace DevExpress.XtraReports.Parameters
{
    /// <summary>A report parameter: a named value the report's handlers read.</summary>
    public class Parameter : Component
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public bool Visible { get; set; }

        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
        /// <summary>The parameter named <paramref name="name"/>, or null.</summary>
        public Parameter this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }

        public void AddRange(Parameter[] parameters)
        {
            foreach (var parameter in parameters)
                Add(parameter);
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>Which of a style's values a control takes (true: the style's, when the style sets it).</summary>
    public class StylePriority
    {
        public StylePriority()
        {
            UseFont = UseForeColor = UseBackColor = UsePadding = UseTextAlignment = true;
        }

        public bool UseFont { get; set; }

        public bool UseForeColor { get; set; }

        public bool UseBackColor { get; set; }

        public bool UsePadding { get; set; }

        public bool UseTextAlignment { get; set; }
    }

    /// <summary>A named set of looks controls refer to by StyleName.</summary>
    public class XRControlStyle : Component
    {
        public string Name { get; set; }

        public Color BackColor { get; set; }

        public Color BorderColor { get; set; }

        public BorderSide Borders { get; set; }

        public float BorderWidth { get; set; }

        public Font Font { get; set; }

        public Color ForeColor { get; set; }

        public PaddingInfo? Padding { get; set; }
    }

    public class XRControlStyleSheet : Collection<XRControlStyle>
    {
        public XRControlStyle this[string name]
        {
            get { return string.IsNullOrEmpty(name) ? null : this.FirstOrDefault(s => s.Name == name); }
        }

        public void AddRange(XRControlStyle[] styles)
        {
            foreach (var style in styles)
                Add(style);
        }
    }

    /// <summary>Binds a control property ("Text" or "Rtf") to a column named by a data member path
    /// such as "Reviews.Comments.Text", optionally through a format string.</summary>
    public class XRBinding
    {
        public XRBinding(string propertyName, object dataSource, string dataMember)
            : this(propertyName, dataSource, dataMember, null)
        {
        }

        public XRBinding(string propertyName, object dataSource, string dataMember, string formatString)
        {
            PropertyName = propertyName;
            DataSource = dataSource;
            DataMember = dataMember;
            FormatString = formatString;
        }

        internal string PropertyName { get; private set; }

        internal object DataSource { get; private set; }

        internal string DataMember { get; private set; }

        internal string FormatString { get; private set; }
    }

    public class XRBindingCollection : Collection<XRBinding>
    {
        public void AddRange(XRBinding[] bindings)
        {
            foreach (var binding in bindings)
                Add(binding);
        }
    }

    public class XRControlCollection : Collection<XRControl>
    {
        private readonly XRControl owner;

        internal XRControlCollection(XRControl owner)
        {
            this.owner = owner;
        }

        public void AddRange(XRControl[] controls)
        {
            foreach (var control in controls)
                Add(control);
        }

        protected override void InsertItem(int index, XRControl item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>Base of the report's controls and bands.</summary>
    public class XRControl : Component
    {
        private static readonly Font DefaultFont = new Font("Times New Roman", 9.75f);

        private Font font;
        private Color foreColor = Color.Empty;
        private TextAlignment? textAlignment;

        public XRControl()
        {
            Controls = new XRControlCollection(this);
            DataBindings = new XRBindingCollection();
            StylePriority = new StylePriority();
            CanGrow = true;
            WordWrap = true;
        }

        /// <summary>Raised before the control is printed for the current row; set Cancel to leave it out.</summary>
        public event PrintEventHandler BeforePrint;

        public string Name { get; set; }

        public virtual string Text { get; set; }

        /// <summary>The control's font, or its container's when it has none of its own.</summary>
        public Font Font
        {
            get { return font ?? (Parent != null ? Parent.Font : DefaultFont); }
            set { font = value; }
        }

        /// <summary>The control's text colour, or its container's when it has none of its own.</summary>
        public Color ForeColor
        {
            get { return !foreColor.IsEmpty ? foreColor : Parent != null ? Parent.ForeColor : Color.Black; }
            set { foreColor = value; }
        }

        public PaddingInfo Padding { get; set; }

        public TextAlignment TextAlignment
        {
            get { return textAlignment ?? (Parent != null ? Parent.TextAlignment : TextAlignment.TopLeft); }
            set { textAlignment = value; }
        }

        public PointFloat LocationFloat { get; set; }

        public SizeF SizeF { get; set; }

        public float HeightF
        {
            get { return SizeF.Height; }
            set { SizeF = new SizeF(SizeF.Width, value); }
        }

        public string StyleName { get; set; }

        public StylePriority StylePriority { get; private set; }

        public bool KeepTogether { get; set; }

        public bool CanGrow { get; set; }

        public bool CanShrink { get; set; }

        public bool WordWrap { get; set; }

        public XRControlCollection Controls { get; private set; }

        public XRBindingCollection DataBindings { get; private set; }

        internal XRControl Parent { get; set; }

        internal Font OwnFont
        {
            get { return font; }
        }

        internal Color OwnForeColor
        {
            get { return foreColor; }
        }

        /// <summary>Raises BeforePrint; false when a handler cancelled printing.</summary>
        internal bool RaiseBeforePrint()
        {
            var handler = BeforePrint;
            if (handler == null)
                return true;
            var args = new PrintEventArgs();
            handler(this, args);
            return !args.Cancel;
        }

        /// <summary>The report base whose current row the control's data comes from.</summary>
        internal XtraReportBase FindReportBase(string dataPath)
        {
            XtraReportBase nearest = null;
            for (var current = this as XRControl; current != null; current = current.Parent)
            {
                var reportBase = current as XtraReportBase;
                if (reportBase == null)
                    continue;
                if (nearest == null)
                    nearest = reportBase;
                if (string.Equals(reportBase.FullDataMember, dataPath, StringComparison.OrdinalIgnoreCase))
                    return reportBase;
            }
            return nearest;
        }
    }

    public class XRLabel : XRControl
    {
        public bool Multiline { get; set; }

        /// <summary>Shown when the bound value is empty.</summary>
        public string NullValueText { get; set; }
    }

    /// <summary>Rich text (RTF) in a report.</summary>
    public class XRRichText : XRControl, ISupportInitialize
    {
        public string Rtf { get; set; }

        /// <summary>The RTF as base-64 text (how the designer keeps it in resources).</summary>
        public string SerializableRtfString
        {
            get { return Rtf == null ? null : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Rtf)); }
            set { Rtf = string.IsNullOrEmpty(value) ? null : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value)); }
        }

        public override string Text
        {
            get { return RtfText.ToPlainText(Rtf); }
            set { Rtf = value; }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public enum XRColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>A field that rows are grouped or sorted by.</summary>
    public class GroupField
    {
        public GroupField(string fieldName, XRColumnSortOrder sortOrder)
        {
            FieldName = fieldName;
            SortOrder = sortOrder;
        }

        internal string FieldName { get; private set; }

        internal XRColumnSortOrder SortOrder { get; private set; }
    }

    public class GroupFieldCollection : Collection<GroupField>
    {
        public void AddRange(GroupField[] fields)
        {
            foreach (var field in fields)
                Add(field);
        }
    }

    public enum SortingSummaryFunction
    {
        Sum,
        Min
    }

    /// <summary>Orders groups by a summary of their rows instead of by the group value.</summary>
    public class XRGroupSortingSummary
    {
        public XRGroupSortingSummary()
        {
            SortOrder = XRColumnSortOrder.Ascending;
        }

        public bool Enabled { get; set; }

        public string FieldName { get; set; }

        public SortingSummaryFunction Function { get; set; }

        public bool IgnoreNullValues { get; set; }

        public XRColumnSortOrder SortOrder { get; set; }
    }

    public enum PageBreak
    {
        None,
        BeforeBandExceptFirstEntry,
        AfterBandExceptLastEntry
    }

    public class ReportPrintOptions
    {
        public ReportPrintOptions()
        {
            PrintOnEmptyDataSource = true;
        }

        /// <summary>Print a detail report that has no rows for the current row.</summary>
        public bool PrintOnEmptyDataSource { get; set; }
    }

    /// <summary>A horizontal strip of the report printed at its place in the data.</summary>
    public class Band : XRControl
    {
        public PageBreak PageBreak { get; set; }
    }

    public class BandCollection : Collection<Band>
    {
        private readonly XtraReportBase owner;

        internal BandCollection(XtraReportBase owner)
        {
            this.owner = owner;
        }

        public void AddRange(Band[] bands)
        {
            foreach (var band in bands)
                Add(band);
        }

        protected override void InsertItem(int index, Band item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class TopMarginBand : Band
    {
    }

    public class BottomMarginBand : Band
    {
    }

    /// <summary>Printed once at the start of the report.</summary>
    public class ReportHeaderBand : Band
    {
    }

    /// <summary>Printed for each row.</summary>
    public class DetailBand : Band
    {
        public DetailBand()
        {
            SortFields = new GroupFieldCollection();
        }

        /// <summary>The order of the rows.</summary>
        public GroupFieldCollection SortFields { get; private set; }
    }

    /// <summary>Printed before each group of rows with the same group field values (the highest Level is the outermost group;
    /// without group fields, once before all rows).</summary>
    public class GroupHeaderBand : Band
    {
        public GroupHeaderBand()
        {
            GroupFields = new GroupFieldCollection();
        }

        public GroupFieldCollection GroupFields { get; private set; }

        public int Level { get; set; }

        public XRGroupSortingSummary SortingSummary { get; set; }
    }

    /// <summary>Printed after each group of the innermost group header.</summary>
    public class GroupFooterBand : Band
    {
    }

    /// <summary>Base of reports and detail reports: bands printed over the rows of a data member.</summary>
    public class XtraReportBase : Band
    {
        public XtraReportBase()
        {
            Bands = new BandCollection(this);
        }

        public BandCollection Bands { get; private set; }

        /// <summary>The table (for a report) or the relation path (for a detail report, e.g. "Reviews.Comments") of the rows.</summary>
        public string DataMember { get; set; }

        public object DataSource { get; set; }

        /// <summary>Criteria the rows must meet.</summary>
        public string FilterString { get; set; }

        /// <summary>The number of rows this report prints.</summary>
        public int RowCount
        {
            get { return (PrintedRows ?? ReportEngine.GetRows(this, null)).Count; }
        }

        internal System.Data.DataRow CurrentRow { get; set; }

        internal IList<System.Data.DataRow> PrintedRows { get; set; }

        internal string FullDataMember
        {
            get { return DataMember; }
        }

        /// <summary>The value of <paramref name="columnName"/> in the row being printed.</summary>
        public T GetCurrentColumnValue<T>(string columnName)
        {
            var row = CurrentRow;
            if (row == null || columnName == null || !row.Table.Columns.Contains(columnName))
                return default(T);
            object value = row[columnName];
            if (value == null || value == DBNull.Value)
                return default(T);
            if (value is T)
                return (T)value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, value);
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A report inside a report, printed for each row of its parent over the parent row's child rows.</summary>
    public class DetailReportBand : XtraReportBase
    {
        public DetailReportBand()
        {
            ReportPrintOptions = new ReportPrintOptions();
        }

        public int Level { get; set; }

        public ReportPrintOptions ReportPrintOptions { get; private set; }
    }
}

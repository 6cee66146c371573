// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CodeReviewDetailsReport : XtraReport — Bands, DataMember, DataSource, DataSourceSchema, FilterString, Margins,
// PageHeight/Width, PaperKind, Parameters, StyleSheet, TextAlignment, Version, RowCount, ExportOptions, PrintingSystem,
// Dispose(bool), ISupportInitialize; PageDataViewer/ReportsCore: CreateDocument(), CreateDocument(bool),
// ExportToHtml(Stream, HtmlExportOptions)).
// CreateDocument runs the report over its DataSet: rows of DataMember (filtered by FilterString), grouped by the
// group header bands, with detail report bands over the child rows; bindings fill the labels and BeforePrint
// handlers run as each control is printed. The result is written as HTML or shown in the preview.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.Parameters;
using TextAlignment = DevExpress.XtraPrinting.TextAlignment;

namespace DevExpress.XtraReports.UI
{
    /// <summary>A banded report over a data source.</summary>
    public class XtraReport : XtraReportBase, ISupportInitialize
    {
        private PrintingSystemBase printingSystem;

        public XtraReport()
        {
            Parameters = new ParameterCollection();
            StyleSheet = new XRControlStyleSheet();
            Margins = new Margins(100, 100, 100, 100);
            PageWidth = 850;
            PageHeight = 1100;
            PaperKind = PaperKind.Letter;
        }

        /// <summary>The XML schema of the data source, as the designer keeps it.</summary>
        public string DataSourceSchema { get; set; }

        /// <summary>Page margins in hundredths of an inch.</summary>
        public Margins Margins { get; set; }

        public int PageHeight { get; set; }

        public int PageWidth { get; set; }

        public PaperKind PaperKind { get; set; }

        public ParameterCollection Parameters { get; private set; }

        public XRControlStyleSheet StyleSheet { get; private set; }

        /// <summary>The designer version the report was saved with.</summary>
        public string Version { get; set; }

        public PrintingSystemBase PrintingSystem
        {
            get { return printingSystem ?? (printingSystem = new PrintingSystemBase()); }
        }

        public ExportOptions ExportOptions
        {
            get { return PrintingSystem.ExportOptions; }
        }

        /// <summary>Runs the report over its data and keeps the result for export and preview.</summary>
        public void CreateDocument()
        {
            PrintingSystem.Document = new ReportEngine(this).Run();
        }

        /// <summary>Same as <see cref="CreateDocument()"/> (the stand-in always creates the whole document at once).</summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
            CreateDocument();
        }

        /// <summary>Writes the created document (created now if it wasn't) as one HTML file; the stream stays open.</summary>
        public void ExportToHtml(Stream stream, HtmlExportOptions options)
        {
            if (PrintingSystem.Document == null)
                CreateDocument();
            HtmlDocumentWriter.Write(PrintingSystem.Document, stream);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>Runs a report over its rows and lays the printed bands out.</summary>
    internal sealed class ReportEngine
    {
        private readonly XtraReport report;
        private readonly HashSet<Band> printedBands = new HashSet<Band>();
        private bool breakAfterLastBand;
        private PrintedDocument document;

        internal ReportEngine(XtraReport report)
        {
            this.report = report;
        }

        internal PrintedDocument Run()
        {
            document = new PrintedDocument
            {
                Title = report.Name,
                PageWidth = report.PageWidth,
                PageHeight = report.PageHeight,
                MarginLeft = report.Margins.Left,
                MarginRight = report.Margins.Right,
                MarginTop = report.Margins.Top,
                MarginBottom = report.Margins.Bottom
            };
            var rows = GetRows(report, null);
            report.PrintedRows = rows;
            report.CurrentRow = rows.FirstOrDefault();
            try
            {
                PrintBand(report.Bands.OfType<ReportHeaderBand>().FirstOrDefault());
                PrintRows(report, rows);
            }
            finally
            {
                report.PrintedRows = null;
                report.CurrentRow = null;
            }
            return document;
        }

        /// <summary>The rows of a report (its DataMember table) or detail report (child rows of the parent row), filtered.</summary>
        internal static IList<DataRow> GetRows(XtraReportBase reportBase, DataRow parentRow)
        {
            IEnumerable<DataRow> rows = Enumerable.Empty<DataRow>();
            var detail = reportBase as DetailReportBand;
            if (detail == null)
            {
                var table = GetTable(reportBase.DataSource, reportBase.DataMember);
                if (table != null)
                    rows = table.Rows.Cast<DataRow>();
            }
            else if (parentRow != null && !string.IsNullOrEmpty(detail.DataMember))
            {
                string name = detail.DataMember.Split('.').Last();
                var relation = parentRow.Table.ChildRelations.Cast<DataRelation>().FirstOrDefault(r => string.Equals(r.RelationName, name, StringComparison.OrdinalIgnoreCase))
                            ?? parentRow.Table.ChildRelations.Cast<DataRelation>().FirstOrDefault(r => string.Equals(r.ChildTable.TableName, name, StringComparison.OrdinalIgnoreCase));
                if (relation != null)
                    rows = parentRow.GetChildRows(relation);
            }
            rows = rows.Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached);
            var filter = CriteriaOperator.Parse(reportBase.FilterString);
            if (filter != null)
                rows = rows.Where(r => filter.Fit(name => GetValue(r, name)));
            return rows.ToList();
        }

        private static DataTable GetTable(object dataSource, string dataMember)
        {
            var table = dataSource as DataTable;
            if (table != null)
                return table;
            var view = dataSource as DataView;
            if (view != null)
                return view.Table;
            var dataSet = dataSource as DataSet;
            if (dataSet == null)
                return null;
            if (string.IsNullOrEmpty(dataMember))
                return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            string name = dataMember.Split('.')[0];
            return dataSet.Tables.Contains(name) ? dataSet.Tables[name] : null;
        }

        private static object GetValue(DataRow row, string column)
        {
            if (row == null || column == null || !row.Table.Columns.Contains(column))
                return null;
            return CriteriaValues.FromColumn(row.Table.Columns[column], row[column]);
        }

        private void PrintRows(XtraReportBase reportBase, IList<DataRow> rows)
        {
            var headers = reportBase.Bands.OfType<GroupHeaderBand>().OrderByDescending(b => b.Level).ToList();
            PrintGroups(reportBase, headers, 0, rows);
        }

        private void PrintGroups(XtraReportBase reportBase, IList<GroupHeaderBand> headers, int index, IList<DataRow> rows)
        {
            if (index == headers.Count)
            {
                PrintDetails(reportBase, rows);
                return;
            }
            var header = headers[index];
            foreach (var group in SplitGroups(header, rows))
            {
                reportBase.CurrentRow = group.First();
                PrintBand(header);
                PrintGroups(reportBase, headers, index + 1, group);
                if (index == headers.Count - 1)
                {
                    reportBase.CurrentRow = group.Last();
                    foreach (var footer in reportBase.Bands.OfType<GroupFooterBand>())
                        PrintBand(footer);
                }
            }
        }

        private void PrintDetails(XtraReportBase reportBase, IList<DataRow> rows)
        {
            var detail = reportBase.Bands.OfType<DetailBand>().FirstOrDefault();
            var sorted = detail == null ? rows : Sort(rows, detail.SortFields);
            var detailReports = reportBase.Bands.OfType<DetailReportBand>().OrderBy(b => b.Level).ToList();
            foreach (var row in sorted)
            {
                reportBase.CurrentRow = row;
                PrintBand(detail);
                foreach (var detailReport in detailReports)
                {
                    var childRows = GetRows(detailReport, row);
                    if (childRows.Count == 0 && !detailReport.ReportPrintOptions.PrintOnEmptyDataSource)
                        continue;
                    detailReport.PrintedRows = childRows;
                    detailReport.CurrentRow = childRows.FirstOrDefault();
                    try
                    {
                        PrintRows(detailReport, childRows);
                    }
                    finally
                    {
                        detailReport.PrintedRows = null;
                        detailReport.CurrentRow = null;
                    }
                }
            }
        }

        private static IList<DataRow> Sort(IList<DataRow> rows, IList<GroupField> fields)
        {
            if (fields.Count == 0)
                return rows;
            var list = rows.Select((row, index) => new { Row = row, Index = index }).ToList();
            list.Sort((a, b) =>
            {
                foreach (var field in fields)
                {
                    int result = Compare(GetValue(a.Row, field.FieldName), GetValue(b.Row, field.FieldName));
                    if (result != 0)
                        return field.SortOrder == XRColumnSortOrder.Descending ? -result : result;
                }
                return a.Index.CompareTo(b.Index);
            });
            return list.Select(x => x.Row).ToList();
        }

        /// <summary>Splits rows into groups of equal group field values, ordered by the values or by the sorting summary.</summary>
        private static IList<IList<DataRow>> SplitGroups(GroupHeaderBand header, IList<DataRow> rows)
        {
            var fields = header.GroupFields;
            if (fields.Count == 0)
                return rows.Count == 0 ? new List<IList<DataRow>>() : new List<IList<DataRow>> { rows };
            var groups = new List<IList<DataRow>>();
            var keys = new List<object[]>();
            foreach (var row in rows)
            {
                var key = fields.Select(f => GetValue(row, f.FieldName)).ToArray();
                int found = keys.FindIndex(k => k.SequenceEqual(key));
                if (found < 0)
                {
                    keys.Add(key);
                    groups.Add(new List<DataRow>());
                    found = groups.Count - 1;
                }
                groups[found].Add(row);
            }
            var order = Enumerable.Range(0, groups.Count).ToList();
            var summary = header.SortingSummary;
            if (summary != null && summary.Enabled)
            {
                var values = groups.Select(g => Summarize(summary, g)).ToList();
                order.Sort((a, b) =>
                {
                    int result = Compare(values[a], values[b]);
                    if (summary.SortOrder == XRColumnSortOrder.Descending)
                        result = -result;
                    return result != 0 ? result : a.CompareTo(b);
                });
            }
            else
            {
                order.Sort((a, b) =>
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        int result = Compare(keys[a][i], keys[b][i]);
                        if (result != 0)
                            return fields[i].SortOrder == XRColumnSortOrder.Descending ? -result : result;
                    }
                    return a.CompareTo(b);
                });
            }
            return order.Select(i => groups[i]).ToList();
        }

        private static object Summarize(XRGroupSortingSummary summary, IList<DataRow> rows)
        {
            var values = rows.Select(r => GetValue(r, summary.FieldName));
            if (summary.IgnoreNullValues)
                values = values.Where(v => v != null);
            var list = values.ToList();
            if (summary.Function == SortingSummaryFunction.Min)
            {
                object min = null;
                foreach (var value in list)
                    if (min == null || value != null && Compare(value, min) < 0)
                        min = value;
                return min;
            }
            return list.Where(CriteriaValues.IsNumeric).Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            return CriteriaValues.Compare(a, b) ?? string.CompareOrdinal(a.ToString(), b.ToString());
        }

        /// <summary>Fills, raises BeforePrint for and lays out a band and its controls for the current rows.</summary>
        private void PrintBand(Band band)
        {
            if (band == null || !band.RaiseBeforePrint())
                return;
            var block = new PrintBlock();
            if (band.PageBreak == PageBreak.BeforeBandExceptFirstEntry)
                block.PageBreakBefore = printedBands.Contains(band);
            block.PageBreakBefore |= breakAfterLastBand;
            breakAfterLastBand = band.PageBreak == PageBreak.AfterBandExceptLastEntry;
            printedBands.Add(band);
            if (band.Controls.Count == 0)
                block.MinHeight = band.HeightF;

            var placed = new List<KeyValuePair<XRControl, PrintItem>>();
            foreach (var control in band.Controls)
            {
                object boundValue;
                bool bound = ApplyBindings(control, out boundValue);
                if (!control.RaiseBeforePrint())
                    continue;
                placed.Add(new KeyValuePair<XRControl, PrintItem>(control, CreateItem(control, bound && boundValue == null)));
            }

            float previousTop = 0;
            float previousHeight = 0;
            PrintLine line = null;
            float lineTop = float.MinValue;
            foreach (var entry in placed.OrderBy(p => p.Key.LocationFloat.Y).ThenBy(p => p.Key.LocationFloat.X))
            {
                float top = entry.Key.LocationFloat.Y;
                if (line == null || Math.Abs(top - lineTop) >= 1)
                {
                    line = new PrintLine { TopGap = line == null ? Math.Max(0, top) : Math.Max(0, top - previousTop - previousHeight) };
                    block.Lines.Add(line);
                    previousTop = lineTop = top;
                    previousHeight = 0;
                }
                line.Items.Add(entry.Value);
                previousHeight = Math.Max(previousHeight, entry.Key.SizeF.Height);
            }
            document.Blocks.Add(block);
        }

        /// <summary>Sets the bound properties from the current row; <paramref name="value"/> is the last bound value.</summary>
        private static bool ApplyBindings(XRControl control, out object value)
        {
            value = null;
            bool bound = false;
            foreach (var binding in control.DataBindings)
            {
                string member = binding.DataMember ?? string.Empty;
                int dot = member.LastIndexOf('.');
                string path = dot < 0 ? string.Empty : member.Substring(0, dot);
                string column = dot < 0 ? member : member.Substring(dot + 1);
                var reportBase = control.FindReportBase(path);
                value = reportBase == null ? null : GetValue(reportBase.CurrentRow, column);
                string text = value == null ? null
                    : string.IsNullOrEmpty(binding.FormatString) ? Convert.ToString(value, CultureInfo.CurrentCulture)
                    : string.Format(CultureInfo.CurrentCulture, binding.FormatString, value);
                var richText = control as XRRichText;
                if (binding.PropertyName == "Rtf" && richText != null)
                    richText.Rtf = text;
                else
                    control.Text = text;
                bound = true;
            }
            return bound;
        }

        private PrintItem CreateItem(XRControl control, bool boundToNull)
        {
            var style = report.StyleSheet[control.StyleName];
            var priority = control.StylePriority;
            Font font = priority.UseFont && style != null && style.Font != null ? style.Font : control.Font;
            Color foreColor = priority.UseForeColor && style != null && !style.ForeColor.IsEmpty ? style.ForeColor : control.ForeColor;
            Color backColor = priority.UseBackColor && style != null && !style.BackColor.IsEmpty ? style.BackColor : Color.Transparent;
            PaddingInfo padding = priority.UsePadding && style != null && style.Padding.HasValue ? style.Padding.Value : control.Padding;

            string text;
            PrintAlignment alignment = ToAlignment(control.TextAlignment);
            var richText = control as XRRichText;
            if (richText != null)
            {
                text = RtfText.ToPlainText(richText.Rtf);
                if (RtfText.IsJustified(richText.Rtf))
                    alignment = PrintAlignment.Justify;
            }
            else
            {
                text = control.Text;
                var label = control as XRLabel;
                if (label != null && string.IsNullOrEmpty(text) && boundToNull && label.NullValueText != null)
                    text = label.NullValueText;
            }
            bool shrunk = control.CanShrink && string.IsNullOrEmpty(text);
            return new PrintItem
            {
                X = control.LocationFloat.X,
                Width = control.SizeF.Width,
                MinHeight = shrunk ? 0 : control.SizeF.Height,
                Text = text,
                FontName = font.Name,
                FontSize = font.SizeInPoints,
                Bold = font.Bold,
                Italic = font.Italic,
                ForeColor = foreColor,
                BackColor = backColor,
                Alignment = alignment,
                Wrap = control.WordWrap,
                PaddingLeft = padding.ToUnits(padding.Left),
                PaddingRight = padding.ToUnits(padding.Right),
                PaddingTop = shrunk ? 0 : padding.ToUnits(padding.Top),
                PaddingBottom = shrunk ? 0 : padding.ToUnits(padding.Bottom)
            };
        }

        private static PrintAlignment ToAlignment(TextAlignment alignment)
        {
            return alignment == TextAlignment.MiddleRight ? PrintAlignment.Right : PrintAlignment.Left;
        }
    }
}

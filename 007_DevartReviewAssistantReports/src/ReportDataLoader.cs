using System;
using System.Data;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Turns a server report (ReportData) into the DataTable the report grid shows: one column per report column,
    /// typed for sorting and summaries, one row per report row. GridDataViewer.LoadGridControl calls it; these
    /// methods were GridDataViewer's own and stand here, in a class with no WPF or DevExpress members, so that they
    /// load without PresentationFramework (tests/ReportViewTests runs them under Mono).
    /// </summary>
    public static class ReportDataLoader
    {
        private static Type GetColumnType(ReportColumn column)
        {
            switch (column.ColumnType)
            {
                case ReportColumnType.Double:
                    return typeof(double);
                case ReportColumnType.Int:
                    return typeof(int);
                case ReportColumnType.DateTime:
                    return typeof(DateTime);
                case ReportColumnType.RevisionStatus:
                    return typeof(RevisionStatus);
                case ReportColumnType.ReviewLink:
                    return typeof(ReportReviewValue);
                default:
                    return typeof(string);
            }
        }

        private static object GetReportValue(ReportValue value)
        {
            var intValue = value as ReportIntValue;
            if (intValue != null)
                return intValue.Value;
            var doubleValue = value as ReportDoubleValue;
            if (doubleValue != null)
                return doubleValue.Value;
            var dateTimeValue = value as ReportDateTimeValue;
            if (dateTimeValue != null)
                return dateTimeValue.Value;
            var revisionStatusValue = value as ReportRevisionStatusValue;
            if (revisionStatusValue != null)
                return revisionStatusValue.Value;
            return value;
        }

        public static void LoadReportData(DataTable dataTable, ReportData reportData)
        {
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");

            foreach (var column in reportData.Columns)
                dataTable.Columns.Add(column.Name, GetColumnType(column));
            foreach (var row in reportData.Rows)
            {
                var dataRow = dataTable.NewRow();
                for (var ind = 0; ind < row.Values.Length; ind++)
                    dataRow[ind] = GetReportValue(row.Values[ind]);
                dataTable.Rows.Add(dataRow);
            }
        }
    }
}

// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer: TotalSummary/GroupSummary Clear/Add(item)/Add(SummaryItemType, field)/enumeration;
// GridSummaryItem Alignment/SummaryType/DisplayFormat/Tag/FieldName).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using DevExpress.Data;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Where a summary is shown in the fixed summary panel.</summary>
    public enum GridSummaryItemAlignment
    {
        Default,
        Right
    }

    /// <summary>A total or group summary: what is calculated over which field and how it is shown.</summary>
    public class GridSummaryItem
    {
        public string FieldName { get; set; }

        public SummaryItemType SummaryType { get; set; }

        /// <summary>Format of the shown text; {0} is the value.</summary>
        public string DisplayFormat { get; set; }

        public object Tag { get; set; }

        public GridSummaryItemAlignment Alignment { get; set; }

        internal string Format(object value)
        {
            string format = string.IsNullOrEmpty(DisplayFormat) ? SummaryType + "={0}" : DisplayFormat;
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, value);
            }
            catch (FormatException)
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
        /// <summary>Adds a summary of <paramref name="summaryType"/> over <paramref name="fieldName"/>.</summary>
        public GridSummaryItem Add(SummaryItemType summaryType, string fieldName)
        {
            var item = new GridSummaryItem { SummaryType = summaryType, FieldName = fieldName };
            Add(item);
            return item;
        }
    }
}

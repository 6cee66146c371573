// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer: summaries, sorting, custom summary steps, column sort/group modes).

namespace DevExpress.Data
{
    /// <summary>How a grid summary is calculated.</summary>
    public enum SummaryItemType
    {
        Sum,
        Count,
        Average,
        Custom
    }

    /// <summary>Sort order of a grid column.</summary>
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>Step of a custom summary calculation.</summary>
    public enum CustomSummaryProcess
    {
        Start,
        Calculate,
        Finalize
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>What a column sorts by.</summary>
    public enum ColumnSortMode
    {
        Default,
        DisplayText,
        Custom
    }

    /// <summary>What a column groups by.</summary>
    public enum ColumnGroupInterval
    {
        Default,
        DisplayText
    }
}

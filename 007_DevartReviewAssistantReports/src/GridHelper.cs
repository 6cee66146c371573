namespace Devart.ReviewAssistant.Reports
{
    /// <summary>
    /// Settings of the report grid's columns (written from GridDataViewer, its only caller).
    /// </summary>
    internal static class GridHelper
    {
        /// <summary>
        /// Decimal places shown in Double columns.
        /// </summary>
        public const int DoubleGridColumnRoundingPrecision = 2;

        /// <summary>
        /// Decimal places shown in columns with the Time option.
        /// </summary>
        public const int TimeGridColumnRoundingPrecision = 1;
    }
}

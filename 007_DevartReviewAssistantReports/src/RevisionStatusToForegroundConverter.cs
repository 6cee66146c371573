/*
 * Picks a text brush for a revision status in bindings. NeedsReview gets the theme-dependent
 * ReportsCore.ForegroundBrush, any other status gets white, and a value with no status gives an
 * empty string.
 */
using System.Windows.Media;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant.Reports
{
    public sealed class RevisionStatusToForegroundConverter : RevisionStatusBaseConverter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RevisionStatusToForegroundConverter()
        {
        }

        /// <summary>
        /// Converts a dependency value into another value.
        /// </summary>
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RevisionStatus? status = GetRevisionStatus(value);
            if (status == null)
                return string.Empty;

            switch (status)
            {
                case RevisionStatus.NeedsReview:
                    // This is null until a theme has been applied through ReportsCore.
                    return ReportsCore.ForegroundBrush;

                default:
                    return Brushes.White;
            }
        }
    }
}

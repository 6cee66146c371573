/*
 * Value converter that colours a revision change by its kind. Added files are green and removed
 * files are red. Changes with an old path, and all other kinds, are blue. Any value that is not a
 * VCRevisionChange gets the system window text brush.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.VersionControl;

    public sealed class RevisionChangeTypeToColorConverter : IValueConverter
    {
        #region Constructors (1) 

        public RevisionChangeTypeToColorConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is VCRevisionChange)
            {
                var revisionChange = (VCRevisionChange)value;
                // A change with an old path shows blue even when ChangeType is Added, while
                // Removed stays red whether or not an old path is set.
                if ((revisionChange.OldRelativeFilePath != null) && (revisionChange.ChangeType != FileItemOperation.Removed))
                {
                    return Brushes.Blue;
                }

                switch (revisionChange.ChangeType)
                {
                    case FileItemOperation.Added:
                        return Brushes.Green;
                    case FileItemOperation.Removed:
                        return Brushes.Red;
                    default:
                        return Brushes.Blue;
                }
            }

            return SystemColors.WindowTextBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Methods 
    }
}

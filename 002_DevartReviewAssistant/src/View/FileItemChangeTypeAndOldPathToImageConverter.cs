/*
 * Maps a FileItemViewModel to an image key for its change type, so a tree item can show an added
 * or deleted marker; any other change type or input yields no image.
 */
using System;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public sealed class FileItemChangeTypeAndOldPathToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FileItemViewModel item = value as FileItemViewModel;
            if (item != null)
                switch(item.ChangeType)
                {
                    case Common.FileItemOperation.Added:
                        // An Add that still carries an old relative path gets no added icon: Add
                        // with OldRelativePath set returns null.
                        if (!string.IsNullOrEmpty(item.OldRelativePath))
                            return null;
                        return Images.RepositoryFileAddedKey;
                    case Common.FileItemOperation.Removed:
                        return Images.RepositoryFileDeletedKey;
                }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}

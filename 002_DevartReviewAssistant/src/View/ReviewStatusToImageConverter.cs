/*
 * Value converter that maps a review status to an image resource key from Images for use in
 * bindings. It accepts either a raw ReviewStatus or an EnumDescription that wraps one, and returns
 * null for any other input. It converts one way only.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Resources;
    using Devart.ReviewAssistant.VersionControl;

    /// <summary>
    /// Convert reviewstatus to image path
    ///    see <see cref="Images"/> for detail
    /// </summary>
    public sealed class ReviewStatusToImageConverter : IValueConverter
    {
        #region Constructors (1) 

        public ReviewStatusToImageConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unwrapping EnumDescription here lets both input shapes share the switch below.
            ReviewStatus status;
            if (value is ReviewStatus)
            {
                status = (ReviewStatus)value;
            }
            else if (value is EnumDescription<ReviewStatus>)
            {
                status = ((EnumDescription<ReviewStatus>)value).Value;
            }
            else
            {
                return null;
            }

            switch (status)
            {
                case ReviewStatus.ReworkNeeded:
                    return Images.ReviewReworkingKey;
                case ReviewStatus.Accepted:
                    return Images.ReviewCompletedKey;
                case ReviewStatus.Closed:
                    return Images.ReviewClosedKey;
                case ReviewStatus.Pending:
                    return Images.ReviewWaintingKey;
                case ReviewStatus.ResponseRequired:
                    return Images.ReviewResponseRequiredKey;
                // Statuses not listed in the switch, including undefined enum values, yield null
                // just as unsupported input does.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One way only; a two-way binding that writes back lands here and throws.
            throw new NotSupportedException();
        }

        #endregion Methods 
    }
}

/*
 * One-way converter that maps a reviewer status to an image key from Images. The status may arrive
 * as a ReviewerStatus or wrapped in EnumDescription. Only Accepted and ReworkNeeded produce a key;
 * every other status, and any other input, gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.View
{
    public sealed class ReviewerStatusToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // "as ReviewerStatus?" unboxes an enum value and yields null for any other type, which
            // is when the EnumDescription wrapper is tried.
            var reviewerStatus = value as ReviewerStatus?;
            if (reviewerStatus == null && value is EnumDescription<ReviewerStatus>)
            {
                reviewerStatus = ((EnumDescription<ReviewerStatus>) value).Value;
            }

            if (reviewerStatus == null)
            {
                // nothing to do
                return null;
            }

            // Accepted maps to the accept key and ReworkNeeded to the reject key; other statuses
            // get no image.
            switch (reviewerStatus)
            {
                case ReviewerStatus.Accepted:
                    return Images.ReviewerAcceptKey;

                case ReviewerStatus.ReworkNeeded:
                    return Images.ReviewerRejectKey;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only one-way use is supported; binding back always throws.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

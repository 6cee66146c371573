/*
 * Converters that turn a revision status into a background brush or into text. The base class
 * reads the bound value through GetRevisionStatus, which accepts a RevisionStatus, a boxed int or
 * a string of digits. Its Convert and ConvertBack both throw, so each subclass overrides only what
 * it supports. The background converter maps open, accepted and rejected to brushes from
 * BrushHelper, and the text converter returns either a caller-supplied tooltip or the enum's
 * description.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    using Devart.ReviewAssistant.Contracts;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// This class is the base converter for all converters used in the revsion Status
    /// </summary>
    [CLSCompliant(true)]
    public class RevisionStatusBaseConverter : IValueConverter
    {
        #region Constructors (1) 

        public RevisionStatusBaseConverter()
        {
        }

        #endregion Constructors 

        #region Methods (5) 

        // Public Methods (2) 
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        // Protected Methods (1) 
        protected RevisionStatus? GetRevisionStatus(object value)
        {
            if (value == null)
            {
                return null;
            }

            // When the value is not a RevisionStatus, a numeric string is parsed and any int is
            // cast straight to the enum. For example, "2" becomes (RevisionStatus)2. Any other
            // type, such as a double, yields null.
            RevisionStatus? status = value as RevisionStatus?;
            if ((status == null) || status.HasValue == false)
            {
                string val = value as string;
                int result;
                if ((val != null) && int.TryParse(val, out result))
                {
                    value = result;
                }

                int? newVal = value as int?;
                if ((newVal != null) && newVal.HasValue)
                {
                    status = (RevisionStatus)newVal.Value;
                }
            }

            return status;
        }

        #endregion Methods 
    }

    /// <summary>
    /// This class calculates the color of the column on the review panel
    /// </summary>
    public sealed class RevisionStatusToBackgroundConverter : RevisionStatusBaseConverter
    {
        #region Constructors (1) 

        public RevisionStatusToBackgroundConverter()
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value with no readable status gives null. A status other than these three gives a
            // transparent brush rather than null.
            RevisionStatus? status = GetRevisionStatus(value);
            if (!status.HasValue)
            {
                return null;
            }

            if (status == RevisionStatus.Open)
            {
                return BrushHelper.PendingBrush;
            }

            if (status == RevisionStatus.Accepted)
            {
                return BrushHelper.AcceptedBrush;
            }

            if (status == RevisionStatus.Rejected)
            {
                return BrushHelper.RejectedBrush;
            }

            return Brushes.Transparent;
        }

        #endregion Methods 
    }

    /// <summary>
    /// This class calculates the tooltip of the column on the review panel
    /// </summary>
    public class RevisionStatusToTextConverter : RevisionStatusBaseConverter
    {
        #region Constructors (1) 

        public RevisionStatusToTextConverter()
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RevisionStatus? status = GetRevisionStatus(value);
            if (!status.HasValue)
            {
                // Input with no readable status gives an empty string.
                return string.Empty;
            }

            // Any exception while building the text gives an empty string, so the binding still
            // receives a string.
            try
            {
                // parameter is tooltip
                if (parameter != null)
                {
                    // When a ConverterParameter is given, it replaces the text only for
                    // NeedsReview; every other status uses its enum description.
                    if (status == RevisionStatus.NeedsReview)
                    {
                        return parameter.ToString();
                    }
                }

                return EnumDescription.FromValue(status.Value).Description;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion Methods 
    }
}

/*
 * Maps a layout choice to an image resource key for binding. It accepts either a bare LayoutType
 * or an EnumDescription that wraps one, so both raw values and described list items resolve.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
    public sealed class LayoutTypeToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LayoutType layoutType;
            if (value is LayoutType)
                layoutType = (LayoutType)value;
            else if (value is EnumDescription<LayoutType>)
                layoutType = ((EnumDescription<LayoutType>)value).Value;
            else
                return null;

            // Layout values outside the three handled cases, and inputs of any other type, yield
            // null instead of throwing.
            switch(layoutType)
            {
                case LayoutType.OneColumn:
                    return Images.LayoutOneColumnKey;
                case LayoutType.TwoColumns:
                    return Images.LayoutTwoColumnKey;
                case LayoutType.ThreeColumns:
                    return Images.LayoutThreeColumnKey;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

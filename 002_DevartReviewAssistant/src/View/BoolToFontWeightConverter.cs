/*
 * Maps a bool to a font weight: a value that is true after XOR with IsInverse gives Bold,
 * otherwise the converter parameter picks SemiBold or Normal. Subclasses override IsInverse to
 * flip which value is bold.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
    public class BoolToFontWeightConverter : IValueConverter
    {
        protected virtual bool IsInverse
        {
            get { return false; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool; for example, false with IsInverse false gives false
            // and falls through, while false with IsInverse true gives Bold.
            if ((bool) value ^ IsInverse)
            {
                return FontWeights.Bold;
            }

            bool isSemi = false;
            if (parameter != null)
            {
                if (parameter is bool)
                    isSemi = (bool) parameter;
                // The parameter's string form decides, so "True" gives SemiBold, "False" gives
                // Normal and other text makes bool.Parse throw; with no parameter the result is
                // Normal.
                isSemi = bool.Parse(parameter.ToString());
            }
            return isSemi ? FontWeights.SemiBold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

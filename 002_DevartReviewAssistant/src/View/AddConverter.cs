/*
 * Binding converter that adds a numeric parameter to a double, for example value 10 and parameter
 * "5.5" give 15.5; it works one way only.
 */
using System.Globalization;
using System.Windows.Data;

namespace Devart.ReviewAssistant.View
{
	public sealed class AddConverter : IValueConverter
	{
		#region METHODS

		#region IValueConverter Members:

		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed double or the cast throws, and the parameter is parsed
			// with the invariant culture so "5.5" reads the same in every locale.
			return (double)value + double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
		}
		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}

		#endregion

		#endregion

	}

}

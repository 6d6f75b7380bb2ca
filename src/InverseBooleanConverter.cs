/*
 * Binding converter that negates booleans in both directions, so ConvertBack undoes Convert; any
 * value that is not a bool, null included, passes through unchanged.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace TalmeLia
{
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool boolValue)
			{
				return !boolValue;
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool boolValue)
			{
				return !boolValue;
			}
			return value;
		}
	}
}

/*
 * Converts a Performance value to its name and back for WPF bindings.
 */
using System;
using System.Windows.Data;

namespace Atd1Detector
{
	public class EnumToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Convert returns the bound enum value's name.
			return value?.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Enum.Parse is case-sensitive here, and an unknown name throws.
			return Enum.Parse(typeof(Performance), value.ToString());
		}
	}
}

/*
 * Converts bound values to Visibility, bool or int, choosing the mode from the string
 * ConverterParameter. Each case handles one mode, a missing or unknown parameter yields null, and
 * converting back always yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Converters
{
	internal class VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			switch (parameter?.ToString() ?? "")
			{
				case "!bool":
					return !bool.Parse(value.ToString());
				case "bool":
					// Despite its name, this mode expects an integer string: "0" gives false and
					// "2" gives true.
					return int.Parse(value.ToString()) != 0;
				case "!null":
					return value != null;
				case "Content":
					// Hidden when the value is null or equals MainContent, and Visible for
					// anything else.
					return value == null || !(value.ToString() != "MainContent") ? Visibility.Hidden : Visibility.Visible;
				case "hidden":
					// Never Visible: zero gives Hidden and any other number gives Collapsed, so 3
					// collapses the element.
					return int.Parse(value.ToString()) == 0 ? Visibility.Hidden : Visibility.Collapsed;
				case "!boolVis":
					return bool.Parse(value.ToString()) ? Visibility.Collapsed : Visibility.Visible;
				case "boolVis":
					return bool.Parse(value.ToString()) ? Visibility.Visible : Visibility.Collapsed;
				case "isNull":
					return value == null ? Visibility.Collapsed : Visibility.Visible;
				case "isNullInv":
					return value == null ? Visibility.Visible : Visibility.Collapsed;
				case "Btn":
					return bool.Parse(value.ToString()) ? 1 : 0;
				case "BtnInput":
					return bool.Parse(value.ToString());
				default:
					return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}

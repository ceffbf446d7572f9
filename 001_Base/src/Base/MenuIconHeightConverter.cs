/*
 * Binding converter that ignores its input and yields the system menu checkmark height minus 3;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Base {
	public class MenuIconHeightConverter:IValueConverter {
		public object Convert(object value,Type targetType,object parameter,CultureInfo culture) {
			return SystemParameters.MenuCheckmarkHeight-3.0;
		}
		public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}

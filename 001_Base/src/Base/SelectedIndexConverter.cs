/*
 * Turns a zero-based index into a one-based prefix, so 0 becomes "1 / "; negative or non-numeric
 * values give an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Base {
   public class SelectedIndexConverter:IValueConverter {
		public object Convert(object value,Type targetType,object parameter,CultureInfo culture) {
			int ix=-1;
			if(int.TryParse(value?.ToString(),out ix) && ix>=0) {
				int i=ix+1;
				return i+" / ";
			}
			return "";
		}
		public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture) {
			return null;
		}
}
}

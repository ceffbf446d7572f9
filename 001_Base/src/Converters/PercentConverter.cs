/*
 * Parses the bound value's text and divides by 100, so 75 becomes 0.75. Conversion back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Converters
{
    class PercentConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return double.Parse(value.ToString()) / 100d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

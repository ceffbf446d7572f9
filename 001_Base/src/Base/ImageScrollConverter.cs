/*
 * One-way WPF converters that read the bound value through its string form, so a value that isn't
 * numeric throws FormatException. ImageScrollConverter subtracts 1.7 vertical scrollbar widths,
 * e.g. with a 17-wide scrollbar, 1000 becomes 971.1. FontPlusConverter adds 1. ConvertBack is not
 * supported by either converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Base
{
    public class ImageScrollConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //  如果减去的是一个常量，应注意dpi大小
            //这个值肯定必须小于图总宽度
            return double.Parse(value.ToString()) - SystemParameters.VerticalScrollBarWidth * 1.7;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class FontPlusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { return double.Parse(value.ToString()) + 1.0; }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

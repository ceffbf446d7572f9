/*
 * Supplies WPF value converters as static properties. Most are built from a lambda or a type on
 * first access and cached by name in Store, so later reads return the same instance. Most are
 * one-way, because FuncValueConverter's ConvertBack returns null. IntToDateConverter converts both
 * ways through Converters.DateConverter. The casts inside the lambdas assume the bound value's
 * type, such as int, bool or long.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Net.Sockets;

namespace ValueConverters
{
    static class ConverterLibrary
    {
        public static IValueConverter NullToFalse { get => Get(nameof(NullToFalse), value => value != null); }
        public static IValueConverter ZeroToFalse { get => Get(nameof(ZeroToFalse), value => (int)(value) != 0); }

        public static IValueConverter NotFalse { get => Get(nameof(NotFalse), value => !(bool)value); }

        /// <summary>
        /// Shifts a zero-based index to one-based, so 0 shows as 1.
        /// </summary>
        public static IValueConverter Index { get => Get(nameof(Index), value => (int)value + 1); }

        /// <summary>
        /// Hidden keeps the element's layout space, while the Collapsed variants below remove it.
        /// </summary>
        public static IValueConverter FalseToHidden { get => Get(nameof(FalseToHidden), value => (bool)value ? Visibility.Visible : Visibility.Hidden); }

        public static IValueConverter FalseToCollapsed { get => Get(nameof(FalseToCollapsed), value =>  (bool)value ? Visibility.Visible : Visibility.Collapsed); }

        public static IValueConverter TrueToCollapsed { get => Get(nameof(TrueToCollapsed), value => (bool)value ? Visibility.Collapsed : Visibility.Visible); }

        public static IValueConverter ZeroToCollapsed { get => Get(nameof(ZeroToCollapsed), value => (int)value == 0 ? Visibility.Collapsed : Visibility.Visible); }

        /// <summary>
        /// Null or unparseable input gives an empty string. A parsed date is shown on its own line
        /// with a "Date :" label.
        /// </summary>
        public static IValueConverter ToLongDate { get => Get(nameof(ToLongDate), value => DateTime.TryParse(value?.ToString(), out DateTime time) ? "\r\nDate : " + time.ToLongDateString() + "\r\n" : ""); }

        public static IValueConverter IntToDate { get => Get(nameof(IntToDate), typeof(IntToDateConverter)); }
        /// <summary>
        /// Sizes up to 1048576 bytes show as whole KB, sizes up to 1073741824 bytes as whole MB,
        /// and larger sizes as GB with two decimals. Exactly 1048576 bytes still takes the KB
        /// branch and shows "1024 KB". A size of zero gives an empty string.
        /// </summary>
        public static IValueConverter SizeToString { get => Get(nameof(SizeToString), ( value) => {
            long length = (long)value;
            if (length == 0) return "";

            if (length <= 1048576)
                return (length / 1024.0).ToString("F0").Trim() + " KB";
            else if (length <= 1073741824) 
                return (length / 1048576.0).ToString("F0").Trim() + " MB";
            else
                return (length / 1073741824.0).ToString("0.00").Trim() + " GB";
        
        }); }
        /// <summary>
        /// Unlike the others, this one is not stored, so each read makes a new converter.
        /// </summary>
        public static IValueConverter Identity { get => new FuncValueConverter(value => value); }

        public class FuncValueConverter : IValueConverter
        {
            private readonly Func<object, object> Conv;

            public FuncValueConverter(Func<object, object> conv)
            {
                Conv = conv;
            }

            /// <summary>
            /// A null Conv yields null.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Conv?.Invoke(value);
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Caches converters by property name for both Get overloads. A name is added only on its
        /// first lookup.
        /// </summary>
        static Dictionary<string, IValueConverter> Store = new Dictionary<string, IValueConverter>();

        public class IntToDateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Null passes through as null. Any other value must be an int.
                if (value == null) return null;
                return Converters.DateConverter.IntToDate((int)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Passes the displayed text back to DateConverter. A null value becomes a null
                // string.
                return Converters.DateConverter.ToInt32(value?.ToString());
            }
        }

        static IValueConverter Get(string name, Func<object, object> conv)
        {
            if (Store.TryGetValue(name, out var value)) return value;
            var store = new FuncValueConverter(conv);
            Store.Add(name, store);
            return store;
        }
        /// <summary>
        /// Builds the converter with its parameterless constructor. A type that does not implement
        /// IValueConverter is stored as null.
        /// </summary>
        static IValueConverter Get(string name, Type type)
        {
            if (Store.TryGetValue(name, out var value)) return value;
            var store = Activator.CreateInstance(type) as IValueConverter;
            Store.Add(name, store);
            return store;
        }
    }
}

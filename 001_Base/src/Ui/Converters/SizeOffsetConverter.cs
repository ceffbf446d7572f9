/*
 * Binding converter that parses the value's string form with the current culture and adds 12, so
 * "14" becomes 26.0. Converting back throws NotSupportedException.
 */
using mshtml;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Ui.Converters {
    internal class SizeOffsetConverter:IValueConverter {
        public object Convert(object a,Type b,object c,CultureInfo d) {
            return double.Parse(a.ToString())+12.0;
        }
        public object ConvertBack(object a,Type b,object c,CultureInfo d) {
            throw new NotSupportedException();
        }
    }
}

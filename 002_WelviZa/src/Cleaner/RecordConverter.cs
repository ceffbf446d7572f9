using Base;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace WelviZa.Cleaner
{
    /// <summary>
    /// Shows one record field in a binding, with an edit taking precedence over the stored value.
    /// The parameter names the RecordProperty.
    /// </summary>
    public class RecordConverter:IValueConverter
    {
        public RecordConverter()
            {
                names = Enum.GetNames(typeof(RecordProperty)).ToList();
            }

        List<string> names;
        
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var br = value as RecordBase;
                if (br == null) return null;
                var pstr= parameter.ToString();
                // The name's position in Enum.GetNames is cast to RecordProperty, which matches only
                // when values run 0, 1, 2 in declaration order. An unknown name gives null.
                var ind = names.IndexOf(pstr);
                if (ind == -1)
                {
                    return null;
                }
                var result = br.resultDisplay((RecordProperty)ind);
                return RecordBase.Display(result, (RecordProperty)ind);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {

                // Only one-way bindings can use this converter.
                throw new NotImplementedException();
            }
        
    }
}

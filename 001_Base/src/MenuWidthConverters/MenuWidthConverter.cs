/*
 * A binding converter that turns a menu item into a width. It takes the item's rendered width and,
 * when the icon is a FontItem, first passes that width and the item's font family to the icon and
 * then adds the icon's Size.
 */
using FontModels;
using System;

#pragma warning disable CS0108
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace MenuWidthConverters {
    class MenuWidthConverter : System.Windows.Data.IValueConverter {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var item = value as MenuItem;
            var width = item.ActualWidth;
            var min = item.Icon as FontItem;
            if (min != null)
            {
                min.SetLastSize(item.ActualWidth);
                min.SetBaseFamily(item.FontFamily);
                // Example: an item 120 wide whose icon has Size 2 converts to 122.
                width += min.Size;
            }
            return width;
        }

        /// <summary>
        /// Returns null, so the conversion works in one direction only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
        #endregion
    }
}
#pragma warning restore CS0108

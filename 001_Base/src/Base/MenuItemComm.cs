/*
 * A WPF menu item with a showStyle dependency property, which defaults to text, so that bindings
 * and styles can pick how the item is shown; property changes go straight to the base handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Base {
    public class MenuItemComm : MenuItem {
        public static readonly DependencyProperty showStyleProperty =
        DependencyProperty.Register("showStyle", typeof(MenuItemShowStyle), typeof(MenuItemComm),
                new PropertyMetadata((MenuItemShowStyle)MenuItemShowStyle.text));
        public MenuItemShowStyle showStyle {
            get { return (MenuItemShowStyle)GetValue(showStyleProperty); }
            set { SetValue(showStyleProperty, value); }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
        }
    }
}

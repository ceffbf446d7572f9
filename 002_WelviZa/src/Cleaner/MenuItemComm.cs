/*
 * A WPF menu item with one extra dependency property, showStyle, which defaults to
 * MenuItemShowStyle.text; this class only stores the value and never reads it.
 */
using Base;
using System.Windows;
using System.Windows.Controls;

namespace WelviZa.Cleaner
{
    public class MenuItemComm : MenuItem
    {
        /// <summary>
        /// Registering showStyle as a dependency property lets XAML styles, triggers and bindings
        /// set and observe it.
        /// </summary>
        public static readonly DependencyProperty showStyleProperty = DependencyProperty.Register(nameof(showStyle), typeof(MenuItemShowStyle),
            typeof(MenuItemComm), new PropertyMetadata(MenuItemShowStyle.text) );

        public MenuItemShowStyle showStyle
        {
            get => (MenuItemShowStyle)GetValue(showStyleProperty);
            set => SetValue(showStyleProperty, value);
        }

        public MenuItemComm() : base()
        {

        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

    }
}

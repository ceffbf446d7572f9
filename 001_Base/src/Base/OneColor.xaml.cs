/*
 * A WPF user control for editing one byte channel value, shown with a color swatch, a text box and
 * a slider. Value is a dependency property whose change callback forwards to the ValueChanged
 * action, so the owner is told of each change, whether it comes from typing or from code. The text
 * handler keeps the box in step with Value, and IsMono can strip the control down to a slider on
 * load.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Base {
    //====================================================
    public partial class OneColor : UserControl {

        public static readonly DependencyProperty MyColorProperty = DependencyProperty.Register(
            "MyColor",
            typeof(Color),
            typeof(OneColor),
            new PropertyMetadata(Colors.White)
        );
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(byte),
            typeof(OneColor),
            new PropertyMetadata((byte)0x00, OnValueChanged)
        );
        public Action ValueChanged { get; set; } = null;
        public bool IsMono { get; set; } = false;

        //----------------------------------------------------
        public OneColor() {
            InitializeComponent();
            Loaded += my_Loaded;
        }
        //----------------------------------------------------
        protected void valueChanged() => ValueChanged?.Invoke();
        //----------------------------------------------------
        public Color MyColor {
            get { return (Color)GetValue(MyColorProperty); }
            set { SetValue(MyColorProperty, value); }
        }
        //----------------------------------------------------
        public byte Value {
            get { return (byte)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        //----------------------------------------------------
        static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            (o as OneColor).valueChanged();
        }
        //----------------------------------------------------
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Empty text sets Value to 0 but leaves the box blank, so the user can clear it before
            // typing.
            if (textBox.Text == "") {
                Value = 0;
                textBox.Text = "";
                return;
            }
            byte v;
            // Text that fails to parse, such as "300" or "ab", goes to the else branch and is put
            // back to the current Value, while "007" parses to 7 and is rewritten as "7".
            if (Byte.TryParse(textBox.Text, out v) && v>=0 && v<=255) {
                Value = v;
                textBox.Text = $"{Value}";
            } else {
                textBox.Text = $"{Value}";
            }
        }

        //------------------------------------------------
        private void my_Loaded(object a, RoutedEventArgs b) {
            // IsMono is read only here, so it must be set before the control loads to take effect.
            if (IsMono) {
                // Hidden, unlike Collapsed, keeps the layout space of these elements, and the
                // slider then shows ticks only at both ends.
                colorBox.Visibility = Visibility.Hidden;
                textBox.Visibility = Visibility.Hidden;
                slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.TopLeft;
                slider.Ticks = new DoubleCollection(new double[] { 0, 255 });
            }
        }
    }
}

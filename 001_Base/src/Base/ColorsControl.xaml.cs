/*
 * Edits a colour through three channel values and keeps a hex readout and a grey level in step
 * with them. The result is exposed both as ColorValue and as ValueBrush. setColors writes a colour
 * into the channels, then recomputes once through oneValueChanged. monoChanged spreads the grey
 * level back to all three channels, and two flags stop these updates from feeding back into each
 * other. Swatch clicks, the restore handler and the Loaded handler all go through setColors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Base { 
    /// <summary>
    /// Logique d'interaction pour ColorsControl.xaml
    /// </summary>
    public partial class ColorsControl : UserControl
    {

        public static readonly DependencyProperty ColorValueProperty =
      DependencyProperty.Register(
          "ColorValue",
          typeof(Color),
          typeof(ColorsControl),
          new PropertyMetadata(Colors.White));

        public static readonly DependencyProperty ValueBrushProperty =
      DependencyProperty.Register(
          "ValueBrush",
          typeof(SolidColorBrush),
          typeof(ColorsControl),
          new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty HeaderProperty =
    DependencyProperty.Register(
        "Header",
        typeof(string),
        typeof(ColorsControl),
        new PropertyMetadata(""));

        /// <summary>
        /// Set by setColors while it writes the three channels, so any oneValueChanged call made
        /// meanwhile returns early and the derived values are computed once at the end.
        /// </summary>
        private bool changeInprocess;
        /// <summary>
        /// Guards monoChanged against re-entry while it copies the grey level into the channels.
        /// </summary>
        private bool changeInprocess2;
        public ColorsControl()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }


        public void setColors(Color color)
        {
            // Nothing happens when the colour already matches ColorValue, so the readouts are not
            // refreshed either.
            if (color==this.ColorValue)
            {
                return;
            }
            changeInprocess = true;
            red.Value  = color.R;
            green.Value = color.G;
            blue.Value = color.B;
            changeInprocess = false;
             this.oneValueChanged();

        }

        private byte redValue => ColorValue.R;
        private byte greenValue => ColorValue.G;
        private byte blueValue => ColorValue.B;


        protected void oneValueChanged()
        {
          if (changeInprocess)
                return;

            // Example: channels 255, 128, 0 give the texts FF, 80, 00 and a grey level of 383 / 3
            // = 127 by integer division; FromRgb always sets alpha to 255.
            this.ColorValue =
                Color.FromRgb
                (red.Value,
                green.Value,
                blue.Value
                );
                    this.redText.Text = this.redValue.ToString("X2");
            this.greenText.Text = this.greenValue.ToString("X2");
            this.blueText.Text = this.blueValue.ToString("X2");
            this.mono.Value = (byte)((this.redValue + this.greenValue + this.blueValue) / 3);
            ValueBrush = this.PreviewBrush;
        }

        private void monoChanged()
        {
            if (changeInprocess2)
                return;
            // Only a change made while the pointer is directly over the grey slider is spread to
            // the channels, so a grey level written by oneValueChanged does not flatten the
            // colour.
            if (mono.slider.IsMouseOver && mono.slider.IsMouseDirectlyOver)
            {
                changeInprocess2 = true;
                red.Value = green.Value = blue.Value = mono.Value;
            }
            changeInprocess2 = false;
        }


        public Color ColorValue
        {
            get => (Color)GetValue(ColorValueProperty);
            set => SetValue(ColorValueProperty, value);
        }



        public SolidColorBrush ValueBrush
        {
            get => (SolidColorBrush)GetValue(ValueBrushProperty);
            set => SetValue(ValueBrushProperty, value);
        }


        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }



        private void oneChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void color_Click(object sender, MouseEventArgs e)
        { 
            // Only elements whose DataContext is a ColorSwatch change the colour; others are
            // ignored.
            var b = (sender as FrameworkElement).DataContext as ColorModels.ColorSwatch;

            if (b!=null)
            {

                setColors(
                b.GetColor());
            }
        }

        private void Button_Click(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Snapshot taken by resetButton_clicked and reapplied by restoreButton_clicked.
        /// </summary>
        private Color valueColor;

        private void resetButton_clicked(object sender, EventArgs e)
        {
            valueColor = ColorValue;
        }

        private void restoreButton_clicked(object sender, EventArgs e)
        {
            setColors(valueColor);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Syncs the channels with a brush set before loading, so that brush becomes the
            // starting colour.
            setColors(ValueBrush.Color);
        }
    }
}

namespace ColorModels
{
    /// <summary>
    /// Holds a colour and a name; color_Click reads the colour through GetColor.
    /// </summary>
    internal class ColorSwatch
    {
        Color colorValue;

        public Color GetColor() => colorValue;
        public void SetColor(Color value) => colorValue = value;
        public string name { get => nameValue; set => nameValue = value; }

        private string nameValue;
    }
}

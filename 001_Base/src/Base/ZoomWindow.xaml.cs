/*
 * A WPF dialog window whose background brush, foreground brush, font name and zoom amount are
 * dependency properties that its markup can bind to. The constructor hooks the keyboard and Loaded
 * handlers, Loaded puts keyboard focus on the slider, and the button handler closes the window
 * with a true DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Base {
    //====================================================
    public partial class ZoomWindow : Window {

        /// <summary>
        /// Bkg and Frg default to white and black brushes until the caller sets them.
        /// </summary>
        public static readonly DependencyProperty BkgProperty = DependencyProperty.Register(
            "Bkg",
            typeof(Brush),
            typeof(ZoomWindow),
            new PropertyMetadata(Brushes.White)
        );
        public static readonly DependencyProperty FrgProperty = DependencyProperty.Register(
            "Frg",
            typeof(Brush),
            typeof(ZoomWindow),
            new PropertyMetadata(Brushes.Black)
        );
        /// <summary>
        /// A null default leaves the font name unset until the caller assigns one.
        /// </summary>
        public static readonly DependencyProperty FontNameProperty = DependencyProperty.Register(
            "FontName",
            typeof(string),
            typeof(ZoomWindow),
            new PropertyMetadata(null)
        );
        /// <summary>
        /// Zoom starts at 100.0 when the caller does not set it.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom",
            typeof(double),
            typeof(ZoomWindow),
            new PropertyMetadata(100.0)
        );
        //----------------------------------------------------
        public ZoomWindow() {
            InitializeComponent();
            KeyDown += ZoomWindow_KeyDown;
            Loaded += ZoomWindow_Loaded;
        }
        //----------------------------------------------------
        private void ZoomWindow_KeyDown(object sender, KeyEventArgs e) {
        }
        //----------------------------------------------------
        protected void cancel_Click(object a, RoutedEventArgs b) {
            // Setting DialogResult is allowed only for a window opened with ShowDialog, which then
            // returns true to its caller.
            DialogResult = true;
            Close();
        }
        //----------------------------------------------------
        public Brush Bkg {
            get { return (Brush)GetValue(BkgProperty); }
            set { SetValue(BkgProperty, value); }
        }
        public Brush Frg {
            get { return (Brush)GetValue(FrgProperty); }
            set { SetValue(FrgProperty, value); }
        }
        public string FontName {
            get { return (string)GetValue(FontNameProperty); }
            set { SetValue(FontNameProperty, value); }
        }
        public double Zoom {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        //----------------------------------------------------
        private void ZoomWindow_Loaded(object a, RoutedEventArgs b) {
            // Focusing the slider here sends keyboard input to it as soon as the window appears.
            slider.Focus();
        }
    }
}

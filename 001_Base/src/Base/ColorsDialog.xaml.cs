/*
 * Shows two ColorsControl editors, one for a background brush and one for a foreground brush, with
 * a preview whose background follows the background editor. The constructor's brushes are applied
 * only in the Loaded handler, once layout has given the editors their heights. OK copies both
 * editors' ValueBrush into resultBackground and resultForeground, then closes with DialogResult
 * true. ColorMenuItem is a separate tree node carrying brushes, a caption and a checked state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Base {
    /// <summary>
    /// Logique d'interaction pour colorsDialog.xaml
    /// </summary>
    public partial class ColorsDialog : Window
    {

        public Border PART_ContentHost { get; private set; }

        private Brush bkg;
        private Brush frg;


        public ColorsDialog()
        {
            InitializeComponent();
            this.Loaded += ColorsDialog_Loaded;
        }

        /// <summary>
        /// Only solid brushes carry a single colour; any other brush, or none, falls back to a
        /// white background and a black foreground.
        /// </summary>
        void setColors()
        {

            if (bkg is SolidColorBrush)
            {
                bkgControl.setColors((bkg as SolidColorBrush).Color);
            }
            else
            {
                bkgControl.setColors(Colors.White);
            }
            if (frg is SolidColorBrush)
            {
                frgControl.setColors((frg as SolidColorBrush).Color);
            }
            else
            {
                frgControl.setColors(Colors.Black);
            }

        }


        /// <summary>
        /// The brushes are only stored here; setColors applies them once the window has loaded.
        /// </summary>
        public ColorsDialog(Brush bkg, Brush frg) : this()
        {
            this.bkg = bkg;
            this.frg = frg;
        }

        private void ColorsDialog_Loaded(object sender, RoutedEventArgs e)
        {

            this.title.FontSize = this.FontSize + 4;
            this.title2.FontSize = this.FontSize + 3;
            // Owner must be set before the dialog is shown, since the window is placed 33 units
            // down and to the right of it.
            this.Left = this.Owner.Left + 33;
            this.Top = this.Owner.Top + 33;
            // Height is the sum of the editors', menu and caption heights plus a margin, and width
            // keeps a 1.6666 ratio, so a height of 300 gives a width of about 500.
            double height = bkgControl.ActualHeight + frgControl.ActualHeight + menuGrid.ActualHeight + captionText.ActualHeight + Document.MENU_FONTFACTOR * 4;
            this.Height = height;

            this.Width = this.Height * 1.6666;
            System.Windows.Controls.ControlTemplate templ = this.reader.Template;
            this.PART_ContentHost = templ.FindName("PART_ContentHost", this.reader) as Border;
            // The preview background follows bkgControl.ValueBrush; reader's template must already
            // be applied for FindName to return the border.
            System.Windows.Data.Binding bind = new Binding("ValueBrush");
            bind.Source = this.bkgControl;
            this.PART_ContentHost.SetBinding(Control.BackgroundProperty, bind);
            this.setColors();

        }


        public SolidColorBrush resultBackground { get => resultBackgroundValue; set => resultBackgroundValue = value; }
        public SolidColorBrush resultForeground { get => resultForegroundValue; set => resultForegroundValue = value; }

        private SolidColorBrush resultBackgroundValue;
        private SolidColorBrush resultForegroundValue;

        private void Button_Ok(object sender, RoutedEventArgs e)
        {
            resultBackground = bkgControl.ValueBrush;
            resultForeground = frgControl.ValueBrush;
            this.DialogResult = true;
            this.Close();
        }
    }

    public class ColorMenuItem : System.ComponentModel.INotifyPropertyChanged
    {
        public List<ColorMenuItem> Items { get => itemsValue; set => itemsValue = value; }
        public Brush background { get => backgroundValue; set => backgroundValue = value; }
        public Brush foreground { get => foregroundValue; set => foregroundValue = value; }
        public string caption { get => captionValue; set => captionValue = value; }

        private List<ColorMenuItem> itemsValue=new List<ColorMenuItem>();
        private Brush backgroundValue;
        private Brush foregroundValue;
        private string captionValue;
        private bool isChecked;

        /// <summary>
        /// Only IsChecked raises PropertyChanged; changes to the other properties are not announced
        /// to bindings.
        /// </summary>
        public bool IsChecked { get => isChecked; set { isChecked = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs( "IsChecked")); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

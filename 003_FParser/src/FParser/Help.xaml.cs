/*
 * A window built from its XAML, whose click handler closes it.
 */
using System.Windows;

namespace FParser
{
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

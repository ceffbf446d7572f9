/*
 * The main window, whose content comes from its XAML.
 */
using System.Windows;

namespace FParser
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

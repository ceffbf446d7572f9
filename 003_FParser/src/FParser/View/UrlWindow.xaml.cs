/*
 * A dialog that asks for an address and accepts it only if it parses as an http URI with a DNS
 * host name and a non-empty last path segment. That segment is shown in fileBox as the text
 * changes. The caller sets Url before showing the dialog to prefill the box, and reads Url back
 * after DialogResult becomes true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;

namespace FParser.View
{
    /// <summary>
    /// Interaction logic for UrlWindow.xaml
    /// </summary>
    public partial class UrlWindow : Window
    {
        private string _Url;
        /// <summary>
        /// Trailing slashes and backslashes are removed, so the last path segment can be found as a
        /// file name.
        /// </summary>
        private string url => urlBox.Text?.TrimEnd('\\', '/').Trim();
        public UrlWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler((s, e) =>
            {
                SizeToContent = SizeToContent.Height;
                MinWidth = this.ActualWidth;
                // The window can grow to 2.5 times the height of the address box above its
                // laid-out height.
                MinHeight = this.MaxHeight = this.ActualHeight + urlBox.ActualHeight * 2.5;


                // The preset address is filled in after loading, so checkURL accepts it and
                // fileBox is filled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    urlBox.Text = Url;
                }));

            });

        }


        private void urlBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkURL();
        }

        private void okBut_Click(object sender, RoutedEventArgs e)
        {
            if (checkURL())
            {
               
                Url = url;
               
                // Setting DialogResult closes the dialog and returns true to the caller.
                DialogResult = true;
            }
            else
               System.Windows.MessageBox.Show("Адрес не найден или неправильный!", "Ошибка");
            

        }
        private bool checkURL()
        {
            // TextChanged can fire before the window has loaded; until then nothing is checked.
            if (!this.IsLoaded) return false;
    

            fileBox.Text = "";
            try
            {
                Uri uri =  new Uri(url);
                if (uri.HostNameType != UriHostNameType.Dns) return false;

                // Only the http scheme passes this comparison, which ignores case.
                if (string.Compare(uri.Scheme, "http", true) != 0) return false;
                // The last path segment; an address with no path after its host is rejected.
                string t = System.IO.Path.GetFileName(url);
                if (string.IsNullOrWhiteSpace(t))   return false;

                fileBox.Text = t;
                
            }
            catch
            {
               
                return false;
            }
           
            return true;
        }
        internal string Url { get => _Url;  set => _Url = value; }
    }
}

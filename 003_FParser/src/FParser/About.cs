/*
 * Shows the About window: it fills in the program version, closes on Escape or the OK button, and
 * makes the site and mail text blocks open through the shell on a click or copy their text to the
 * clipboard.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FParser
{
    /// <summary>
    /// Логика взаимодействия для About.xaml
    /// </summary>
    public partial class About: Window
    {
        public About()
        {
            InitializeComponent();
            // The version comes from the running assembly, and Build is added only when above
            // zero, so 2.3.0.x shows as 2.3 and 2.3.5.x as 2.3.5; Revision is never shown.
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            versionBox.Text = $"{v.Major}.{v.Minor}";
            if (v.Build > 0)
                versionBox.Text += $".{v.Build}";
            // The tunnelling preview event reaches the window before any focused child can handle
            // Escape.
            PreviewKeyDown += new KeyEventHandler(HandleEsc);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        /// <summary>
        /// Handles both mouse enter and leave: enter underlines the block, and any other event
        /// clears the decoration.
        /// </summary>
        private void SiteMouse(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations = e.RoutedEvent == Mouse.MouseEnterEvent 
                ? TextDecorations.Underline 
                : null;
        }

        private void OpenSite(object sender, MouseButtonEventArgs e)
        {
            // Acts only on the first click, so a double-click does not start a second process.
            if (e.ClickCount == 1)
            {
                ProcessStartInfo sInfo = new ProcessStartInfo("http://"+siteBlock.Text);
                Process.Start(sInfo);
            }
        }

        private void CopySite(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(siteBlock.Text);
        }

        private void SendMail(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                ProcessStartInfo sInfo = new ProcessStartInfo("mailto:" + ((TextBlock)sender).Text);
                Process.Start(sInfo);
            }
        }

        private void CopyMail(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(mailBlock.Text);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

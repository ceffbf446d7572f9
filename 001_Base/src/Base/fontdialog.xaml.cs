/*
 * A window that lists the installed font families, selects setCurrentFont and previews text styled
 * after extReader. The caller assigns both properties before showing the window. Closing with the
 * button stores the selection back in setCurrentFont and sets DialogResult.
 */
using Base;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Base
{
    public partial class FontDialog : Window
    {
        public FontDialog()
        {
            InitializeComponent();
            this.Loaded += my_Loaded;
        }
        void my_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the setup run only once, even if Loaded fires again.
            this.Loaded -= my_Loaded;
#pragma warning disable CS0618 // Type or member is obsolete
            System.Collections.Generic.List<System.Windows.Media.FontFamily> fonts = new System.Collections.Generic.List<System.Windows.Media.FontFamily>();
            foreach (var font in Fonts.SystemFontFamilies)
            {
                try
                {
                    // Measuring sample text forces the typeface to load. Families that throw are
                    // skipped, so only families that can render are listed; the width itself is
                    // never used.
                    var width = new FormattedText("text", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(font.ToString()), 15, System.Windows.SystemColors.ControlTextBrush).Width;
                    fonts.Add(font);
                }
                catch { }
            }
#pragma warning restore CS0618 // Type or member is obsolete
            // Sorted by family name, ignoring case.
            fonts.Sort((i1, i2) => string.Compare(i1.ToString(), i2.ToString(), true));
            lbox.ItemsSource = fonts;
            // Deferred through the dispatcher so the list has generated its item containers before
            // one is looked up. It returns early when no container exists, for example when the
            // current font is not in the list.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lbox.SelectedItem = setCurrentFont;
                lbox.ScrollIntoView(setCurrentFont);
                ListBoxItem lnd = lbox.ItemContainerGenerator.ContainerFromItem(lbox.SelectedItem) as ListBoxItem;
                if (lnd == null)
                    return;
                // Focusing the container makes keyboard navigation start at the selected font.
                lnd.Focus();
            }));

            // Title sizes are kept relative to the window's own font size.
            title.FontSize = this.FontSize + 4d;
            title2.FontSize = this.FontSize + 3d;

            reader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
         var doc=   reader.Document;
            System.Windows.Media.Brush fore;
            // The preview takes its colours and family from extReader, which must be set before
            // the window loads.
            reader.Foreground = fore = extReader.Foreground;
            doc.Foreground = fore;
            border.Background = extReader.Background;
            reader.FontFamily = extReader.FontFamily;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected, and then the dialog reports no choice.
            setCurrentFont = lbox.SelectedItem as FontFamily;
            this.DialogResult = setCurrentFont != null;
            this.Close();
        }
        public System.Windows.Media.FontFamily setCurrentFont { get; set; }
        public FlowDocumentReader extReader { get; set; }
    }
}

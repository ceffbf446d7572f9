/*
 * Shows the progress of a running BookExporter and controls it. On load it takes the exporter from
 * DataContext and adds a completion callback. The close button and Escape first ask for
 * cancellation and close the window only when no update is running; otherwise the completion
 * callback closes it. Other buttons open the log folder or write and open the list of missed
 * names.
 */
using BookExport;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Base;
using StringResolver = Resources.StringResolver;

namespace FParser.View.Flibusta {
    public partial class FullInpx : Window {
        /// <summary>
        /// Taken from DataContext on Loaded, so every handler here assumes the window has already
        /// loaded.
        /// </summary>
        private BookExporter exporter;
        public FullInpx() {
            InitializeComponent();
            PreviewKeyDown += FullInpx_PreviewKeyDown;
            Loaded += FullInpx_Loaded;
        }
        private void FullInpx_Loaded(object sender, RoutedEventArgs e) {
            FontSize += 2;
            exporter = DataContext as BookExporter;
            BookExporter current = exporter;
            // The callback is combined with any existing OnCompleted delegate, not put in its
            // place. Completion can be raised from the background task that runs Export, so the UI
            // work is sent through the Dispatcher. If cancel was requested, the window closes;
            // otherwise the close button gets a new label and the window stays open.
            current.SetOnCompleted(current.GetOnCompleted() + new Action(()
                => Dispatcher.BeginInvoke(new Action(() => {
                    if (exporter.GetCancelRequested()) {
                        Close();
                    }
                    closeButton.Content = StringResolver.Resolve(685477708 ^ 685475050);
                }), null)));
        }
        /// <summary>
        /// While the exporter is updating, the first click only sets the cancel flag. The window
        /// then closes when the completion callback sees that flag.
        /// </summary>
        private void close_clicked(object sender, RoutedEventArgs e) {
            if (!exporter.IsUpdating) {
                Close();
            }
            exporter.SetCancelRequested(true);
        }
        private void open_dir(object sender, RoutedEventArgs e) {
            Process.Start(AppUtilities.GetDirectoryName(exporter.LogPath));
        }
        private void LogClick(object sender, RoutedEventArgs e) {
            // The missed names go to a fixed file name inside the export output folder,
            // overwriting any earlier copy, and the file is opened at once. Write or open errors
            // are shown with their message.
            string fileName = StringResolver.Resolve(-1307488731 >> 3 ^ -163437774);
            string path = Path.Combine(exporter.OutputFolder, fileName);
            try {
                File.WriteAllLines(path, exporter.GetMissedNames());
                Process.Start(path);
            } catch (Exception exc) {
                MessageBox.Show(StringResolver.Resolve(~1586189402 ^ -1586192213) + exc.Message);
            }
        }
        /// <summary>
        /// Escape follows the same path as the close button, passing null sender and args, which
        /// close_clicked does not read.
        /// </summary>
        private void FullInpx_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                close_clicked(null, null);
            }
        }
    }
}

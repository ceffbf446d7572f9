using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WelviZa.Cleaner;
using System.Windows.Threading;
using System.Security.Permissions;

namespace Base
{
    /// <summary>
    /// логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// see MainWindow.xaml
        /// </summary>
        public MainWindow()
        {
            // Assigned before InitializeComponent so that work triggered while the window is being
            // built can already pump the dispatcher.
            config.DoEvents = new System.Action(DoEvents);
            InitializeComponent();
            sGenres.init();
            config.historyFile ??= Path.Combine(config.ConfigDir, "history.xml");
            preview.configFile = Path.Combine(config.ConfigDir, "base.xml");
            settings = new ConfigFile(preview.configFile);
            history = new History(config.historyFile);
            historyList.ItemsSource = history.Items;
            history.Verify();
            Closed += (a, b) => { history.CloseProgramm = true; history.Save(); bookWindow?.Close(); };

#pragma warning disable IDE0039
            Loaded += (a, b) =>
            {
                // Touching the referenced assemblies and creating a ZipFile loads the libraries at
                // start-up, so the cost is not paid at first use.
                Assembly.GetEntryAssembly()?.GetReferencedAssemblies();
                new Ionic.Zip.ZipFile().Dispose();
            };
#pragma warning restore IDE0039
        }
        readonly ConfigFile settings;
        readonly History history;
        BookInWindow bookWindow;

        /// <summary>Adds books through a loader, which keeps them in the history file; the list reads it again.</summary>
        void Add(BaseLoader loader)
        {
            var loaded = loader.Load(null);
            if (loaded == null)
                return;
            settings.SetData("lastdir", loaded.inidir);
            history.loadItems();
        }

        private void OpenFile(object sender, RoutedEventArgs e) => Add(new FileLoader(config.historyFile, settings.GetString("lastdir"), true));

        private void OpenFolder(object sender, RoutedEventArgs e) => Add(new FolderLoader(config.historyFile, settings.GetString("lastdir"), true));

        private void OnSelected(object sender, RoutedEventArgs e)
        {
            string file = (historyList.SelectedItem as HistoryItem)?.filePath;
            preview.Preview = Adapter.getPreview(ref file);
        }

        /// <summary>Opens the selected book in the book window with its reader, at the page it was left on.</summary>
        private void Read(object sender, RoutedEventArgs e)
        {
            if (historyList.SelectedItem is not HistoryItem item || Adapter.getReader(item.filePath) is not FlowBase reader)
                return;
            bookWindow ??= new BookInWindow { config = settings, Owner = this };
            bookWindow.Content = reader;
            bookWindow.hitem = item;
            bookWindow.F5Action = (window, key) => ReaderSettings(reader, key);
            bookWindow.ShowToFront();
            var info = new ReaderInfo { file = item.filePath, config = settings, history = item };
            if (!reader.Load(info))
                MessageBox.Show(info.error, item.filePath);
        }

        /// <summary>F5 sets the reader's font, Ctrl+S its colours, Ctrl+Shift+S its zoom.</summary>
        void ReaderSettings(FlowBase reader, Key key)
        {
            if (key == Key.F5)
            {
                var fonts = new FontDialog { extReader = reader.reader, setCurrentFont = reader.Flow.FontFamily, Owner = bookWindow };
                if (fonts.ShowDialog() == true)
                    reader.Flow.FontFamily = fonts.setCurrentFont;
            }
            else if (key == Key.S)
            {
                var colors = new ColorsDialog(reader.Flow.Background, reader.Flow.Foreground) { Owner = bookWindow };
                if (colors.ShowDialog() == true)
                {
                    reader.Flow.Background = colors.resultBackground;
                    reader.Flow.Foreground = colors.resultForeground;
                }
            }
            else if (key == Key.A)
            {
                var zoom = new ZoomWindow { Bkg = reader.Flow.Background, Frg = reader.Flow.Foreground, FontName = reader.Flow.FontFamily.Source, Zoom = reader.reader.Zoom, Owner = bookWindow };
                if (zoom.ShowDialog() == true)
                    reader.reader.Zoom = zoom.Zoom;
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void DoEvents()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                // Background priority runs after all pending higher-priority work, so PushFrame
                // returns once that queue has drained.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(OnEndOfInvokeStack), frame);
                Dispatcher.PushFrame(frame);
            }
            catch (System.Exception) { }
        }

        private object OnEndOfInvokeStack(object arg)
        {
            ((DispatcherFrame)arg).Continue = false;
            return null;
        }
    }
}

using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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
            // The book window only hides when it is closed, unless the program closes.
            Closing += (a, b) => { if (bookWindow != null) bookWindow.IsClosing = true; };
            Closed += (a, b) => { history.CloseProgramm = true; history.Save(); };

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
            // The pages read so far go into the file first, and the open book reads on in its reloaded item.
            history.Save();
            var loaded = loader.Load(null);
            if (loaded == null)
                return;
            settings.SetData("lastdir", loaded.inidir);
            history.loadItems();
            if (bookWindow?.Content is IReader { readerInfo.history: HistoryItem open } reader)
                bookWindow.hitem = reader.readerInfo.history = history.findByPath(open.filePath);
        }

        private void OpenFile(object sender, RoutedEventArgs e) => Add(new FileLoader(config.historyFile, settings.GetString("lastdir"), true));

        private void OpenFolder(object sender, RoutedEventArgs e) => Add(new FolderLoader(config.historyFile, settings.GetString("lastdir"), true));

        private void OnSelected(object sender, RoutedEventArgs e)
        {
            string path = (historyList.SelectedItem as HistoryItem)?.filePath, file = path;
            // Without a preview, getPreview hands back its message in file: the error box shows it.
            preview.Preview = Adapter.getPreview(ref file) ?? (path == null ? null : new PreviewBase { filePath = path, Anno = file, status = LOADSTATUS.load_error });
        }

        /// <summary>Opens the selected book in the book window with its reader, at the page it was left on.</summary>
        private void Read(object sender, RoutedEventArgs e)
        {
            // A book kept in a one-book archive is read by its own name; a missing one by its path.
            if (historyList.SelectedItem is not HistoryItem item || Adapter.getReader(new FileRec(item.filePath, RecOpt.trynested).bookName ?? item.filePath) is not IReader reader)
                return;
            bookWindow ??= new BookInWindow { config = settings, Owner = this };
            bookWindow.Content = reader;
            bookWindow.hitem = item;
            if (reader is FlowBase flow)
                flow.reader.ContextMenu = ReaderMenu(flow);
            bookWindow.ShowToFront();
            var info = new ReaderInfo { file = item.filePath, config = settings, history = item };
            if (!reader.Load(info))
                MessageBox.Show(info.error, item.filePath);
        }

        /// <summary>
        /// The reader's menu of its settings: the fonts that FontMenuBuilder offers and the zoom
        /// steps of ZoomViewModel, both kept in the settings, and the colours of ColorsDialog,
        /// which last while the reader is open.
        /// </summary>
        ContextMenu ReaderMenu(FlowBase reader)
        {
            var initial = reader.Flow.FontFamily;
            var fonts = new FontSettings.FontMenuBuilder(reader.reader, settings);
            fonts.SetFontChangedCallback(family => reader.Flow.FontFamily = family ?? initial);
            reader.Flow.FontFamily = fonts.GetInitialFontFamily() ?? initial;
            var fontMenu = new MenuItem { Header = "Font", ItemsSource = fonts.Items, ItemContainerStyle = new Style(typeof(MenuItem)) };
            fontMenu.ItemContainerStyle.Setters.Add(new Setter(MenuItem.HeaderProperty, new Binding("Header")));
            fontMenu.ItemContainerStyle.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding()));
            fontMenu.ItemContainerStyle.Setters.Add(new Setter(MenuItem.IsCheckedProperty, new Binding("IsChecked")));

            var zoom = new ZoomModels.ZoomViewModel(settings);
            zoom.SetFlowReader(reader.reader);
            zoom.SetDispatcher(Dispatcher);
            zoom.SetZoomChanged(value => reader.reader.Zoom = value);
            _ = zoom.Selected;
            var zoomMenu = new MenuItem { Header = "Zoom", ItemsSource = zoom.Items, DisplayMemberPath = "Display" };
            zoomMenu.Click += (s, e) => { if ((e.OriginalSource as MenuItem)?.DataContext is PercentModels.PercentValueModel step) zoom.Selected = step; };

            var colorMenu = new MenuItem { Header = "Colours" };
            colorMenu.Click += (s, e) =>
            {
                var colors = new ColorsDialog(reader.Flow.Background, reader.Flow.Foreground) { Owner = bookWindow };
                if (colors.ShowDialog() == true)
                {
                    reader.Flow.Background = colors.resultBackground;
                    reader.Flow.Foreground = colors.resultForeground;
                }
            };
            return new ContextMenu { ItemsSource = new[] { fontMenu, zoomMenu, colorMenu } };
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

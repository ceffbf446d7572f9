/*
 * Builds one tab object per dump file from a data folder and a settings store. Parses those files
 * on background tasks and hands the results to the common book list. Also runs tab updates one
 * after another. StartParsing starts Parse, which resets the tabs, runs three parse groups at
 * once, waits for all of them, gathers errors, passes the results to Common and then calls the
 * loaded callback. RefreshTabs turns updating on or off. When on, EndUpdate walks the tabs in
 * order and then posts the loaded callback to the UI context. The tab list, the error list and the
 * IsUpdating flag are shared between the UI thread and these worker tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using FParser;
using Tabs;
using FlibustaConfig;
using NetworkMonitor;
using XmlSettingsStore;
using BookListing;
using Catalog;
using AuthorList;
using AuthorBooks;
using SeriesList;
using BookSeries;
using GenreTabs;
using GroupedBooks;
using RatingTabs;
using BookTabs;

namespace Parser.Library.Ui
{
    /// <summary>
    /// View model whose IsParsing, HasInternet, IsUpdating, currentUpdating and parseTime setters
    /// raise change notifications through SetProperty.
    /// </summary>
    internal class MainViewModel : BaseNotify
    {
        #region Property

        private string source;
        public string GetDataFolderPath()
        {
            return source;
        }

        public void SetDataFolderPath(string c)
        {
            source = c;
        }

        private XmlDocumentStore options;
        internal XmlDocumentStore GetSettings()
        {
            return options;
        }

        internal void SetSettings(XmlDocumentStore c)
        {
            options = c;
        }

        /// <summary>
        /// Parse only appends to this list, so errors from earlier runs stay in it. Within this
        /// class it is reset only by replacing it through SetErrors.
        /// </summary>
        private List<string> errors = new List<string>();
        internal List<string> GetErrors()
        {
            return errors;
        }

        internal void SetErrors(List<string> c)
        {
            errors = c;
        }

        /// <summary>
        /// The constructor does not fill this. It must be supplied through SetTabs before Reload,
        /// StartParsing or RefreshTabs, which use it without a null check. CheckInternet tolerates
        /// null.
        /// </summary>
        private List<SqlDumpTab> tabs;
        internal List<SqlDumpTab> GetTabs()
        {
            return tabs;
        }

        internal void SetTabs(List<SqlDumpTab> c)
        {
            tabs = c;
        }

        /// <summary>
        /// Called at the end of Parse on its worker thread, and again after an update through the
        /// UI synchronization context.
        /// </summary>
        private Action AfterFinishAction;
        internal Action GetOnLoaded()
        {
            return AfterFinishAction;
        }

        internal void SetOnLoaded(Action c)
        {
            AfterFinishAction = c;
        }

        #endregion Property


        public MainViewModel()
        {
            // The folder and the settings are set up while SettingsStore is not initialized,
            // which holds from the program's start; the tabs below get their settings elements
            // from them.
            if (!SettingsStore.initialized)
            {
                SetDataFolderPath(SettingsStore.FlibustaDir);
                SetSettings(new XmlDocumentStore(Path.Combine(GetDataFolderPath(), "parameters.json")));
            }

            // If SettingsStore was already initialized, the folder and settings were never set
            // here. In that case each tab gets a null folder and, through ?., a null settings
            // element.
            Common = new BookListViewModel(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("CommonFileName"));
            Books = new BookCatalog2(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("BooksFileName"));
            AvtorName = new AuthorListTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("AvtorNameFileName"));
            Avtor = new AuthorBooksTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("AvtorFileName"));
            SeqName = new SeriesListTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("SeqNameFileName"));
            Seq = new BookSeriesTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("SeqFileName"));
            GenreName = new GenreTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("GenreNameFileName"));
            Genre = new GroupedBooksTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("GenreFileName"));
            Rate = new RatingTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("RateFileName"));
            FileName = new BookListTab(GetDataFolderPath(), GetSettings()?.GetOrCreateElement("FileNameFileName"));

            // Subscribes to InternetStatus and triggers an immediate check.
            if (SettingsStore.initialized)
                return;

            // Subscribing before InitInternetStatus means a status raised by that first check
            // already reaches CheckInternet.
            InternetStatus.InternetChanged += CheckInternet;

            InternetStatus.InitInternetStatus();
        }


        internal void Reload()
        {
            // Stops status monitoring and cancels every tab's download, then refreshes Common and
            // reloads the settings file.
            InternetStatus.StopInternetStatus();

            GetTabs().ForEach(t => t.CancelDownload());

            Common.RefreshResultSet();
            GetSettings().Load();
        }

        internal void StartParsing()
        {
            // Forces a full garbage collection before parsing allocates large data. The returned
            // byte count is discarded.
            GC.GetTotalMemory(true);

            // Set before the task starts, so bound UI shows the busy state at once. Parse sets it
            // back to false at its end.
            IsParsing = true;
            Task.Factory.StartNew(new Action(Parse));
        }

        internal void RefreshTabs(bool isCheck)
        {
            // With isCheck true the flag flips; with false the current value is used. Example:
            // false with isCheck true becomes true and starts EndUpdate. A second such call makes
            // it false, calls StopUpdate on each tab, and EndUpdate then skips the remaining tabs.
            if (isCheck)
                IsUpdating = !IsUpdating;

            if (IsUpdating)
                Task.Factory.StartNew(new Action(EndUpdate));
            else
                foreach (var tab in GetTabs())
                    tab.StopUpdate();
        }


        #region PropertyNotify

        #region Sourses

        private BookListViewModel common;
        public BookListViewModel Common
        {
            get => common;
            set => common = value;
        }

        private BookCatalog2 books;
        public BookCatalog2 Books
        {
            get => books;
            set => books = value;
        }

        private AuthorListTab avtorName;
        public AuthorListTab AvtorName
        {
            get => avtorName;
            set => avtorName = value;
        }

        private AuthorBooksTab avtor;
        public AuthorBooksTab Avtor
        {
            get => avtor;
            set => avtor = value;
        }

        private SeriesListTab seqName;
        public SeriesListTab SeqName
        {
            get => seqName;
            set => seqName = value;
        }

        private BookSeriesTab seq;
        public BookSeriesTab Seq
        {
            get => seq;
            set => seq = value;
        }

        private GenreTab genreName;
        public GenreTab GenreName
        {
            get => genreName;
            set => genreName = value;
        }

        private GroupedBooksTab genre;
        public GroupedBooksTab Genre
        {
            get => genre;
            set => genre = value;
        }

        private RatingTab rate;
        public RatingTab Rate
        {
            get => rate;
            set => rate = value;
        }

        private BookListTab fileName;
        public BookListTab FileName
        {
            get => fileName;
            set => fileName = value;
        }

        #endregion Sourses

        private bool isParsing;
        public bool IsParsing
        {
            get => isParsing;
            set
            {
                isParsing = value;
                SetProperty("IsParsing");
            }
        }
        
        private bool hasInternet;
        public bool HasInternet
        {
            get => hasInternet;
            set
            {
                hasInternet = value;
                SetProperty("HasInternet");
            }
        }

        private bool isUpdating;
        public bool IsUpdating
        {
            get => isUpdating;
            set
            {
                isUpdating = value;
                SetProperty("IsUpdating");
            }
        }

        private SqlDumpTab currentTab;
        public SqlDumpTab currentUpdating
        {
            get => currentTab;
            set
            {
                currentTab = value;
                SetProperty("currentUpdating");
            }
        }

        private double elapsedTime;
        public double parseTime
        {
            get => elapsedTime;
            set
            {
                elapsedTime = value;
                SetProperty("parseTime");
            }
        }

        #endregion PropertyNotify


        /// <summary>
        /// Handler for InternetChanged. It mirrors the status into HasInternet and passes it to
        /// each tab as its update flag.
        /// </summary>
        private void CheckInternet(bool c)
        {
            HasInternet = c;
            GetTabs()?.ForEach(t => t.ApplyUpdateFlag(c));
        }

        #region Parsing

        private void Parse()
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            parseTime = 0;

            foreach (var tab in GetTabs())
                tab.OnReset();
            Common.Reset();

            // The three groups share no data, so they run at once. Only the books group asks for
            // LongRunning, which hints at a dedicated thread.
            Task bookTask = Task.Factory.StartNew(new Action(ParseBooks), TaskCreationOptions.LongRunning);
            Task avtorTask = Task.Factory.StartNew(new Action(ParseAvtors));
            Task seqTask = Task.Factory.StartNew(new Action(ParseSeqs));

            // If any group faults, WaitAll throws an AggregateException and the steps below do not
            // run.
            Task.WaitAll(bookTask, avtorTask, seqTask);

            GetTabs().ForEach(t => CollectError(t));

            // These assignments wait until all groups finish because they read results produced by
            // different groups.
            Common.SourceBooks = Books.books;
            Common.IndexedBooksById = Avtor.GetBookPositions();
            Common.AuthorGroups = AvtorName.AuthorsById;
            Common.LanguageItems = Seq.GetBookLists();
            Common.GenreGroups = SeqName.SeriesById;
            Common.ItemCounts = Seq.BookCounts;
            Common.SeriesGroups = GenreName.genres;
            Common.TitleItems = Genre.GetGroups();
            Common.DateGroups = Rate.GetRatings();
            Common.SizeGroups = FileName.GetBookRecords();

            foreach (var tab in GetTabs())
                tab.OnUpdated();
            // Runs after every tab's OnUpdated, using the collections assigned above.
            Common.LoadSourceBooks();

            stopWatch.Stop();
            // Converts milliseconds to seconds, e.g. 2350 ms gives 2.35.
            parseTime = (double)stopWatch.ElapsedMilliseconds / 1000;

            GC.GetTotalMemory(true);
            // Unlike OnUpdateFinished, this callback runs directly on the parsing worker thread.
            GetOnLoaded()?.Invoke();

            IsParsing = false;
        }

        private void ParseBooks() => Books.ParseFile();

        private void ParseAvtors()
        {
            // These four files parse one after another within this group's single task.
            AvtorName.ParseFile();
            Avtor.ParseFile();
            GenreName.ParseFile();
            Genre.ParseFile();
        }

        private void ParseSeqs()
        {
            FileName.ParseFile();
            Rate.ParseFile();
            SeqName.ParseFile();
            // SeqName must finish before Seq parses, because its SeriesById is handed to Seq.
            // Keeping both in one task preserves that order.
            Seq.SeriesById = SeqName.SeriesById;
            Seq.ParseFile();
        }

        /// <summary>
        /// Copies a tab's error text into the shared list when the tab reports a failure.
        /// </summary>
        void CollectError(SqlDumpTab t)
        {
            if (t.HasError)
                GetErrors().Add(t.Error);
        }

        #endregion Parsing

        #region Update

        void EndUpdate()
        {
            IsUpdating = true;
            foreach (var tab in GetTabs())
            {
                // Checked before each tab, so turning updating off through RefreshTabs skips every
                // tab not yet started.
                if (!this.IsUpdating)
                    continue;

                // Exposes the tab being updated so bound UI can show progress.
                this.currentUpdating = tab;
                tab.RunUpdate();
            }
            this.currentUpdating = null;
            this.IsUpdating = false;

            // Post queues OnUpdateFinished on the UI synchronization context without waiting for
            // it.
            SettingsStore.UiSyncContext.Post(new SendOrPostCallback(this.OnUpdateFinished), null);
        }

        void OnUpdateFinished(object result)
        {
            GetOnLoaded()?.Invoke();
        }

        #endregion Update
    }
}

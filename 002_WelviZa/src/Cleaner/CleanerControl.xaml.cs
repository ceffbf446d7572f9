/*
 * Hosts a staged workflow over a book catalog: syncBegin reads the Inpx file and Catalog folder
 * into a Sync object, prepareDelBegin builds a PreDelete selection from it, and exDelBegin or
 * exExportBegin build a RunDelete or RunExport whose run is started and stopped by runProcess or
 * runExportProcess. Each stage is built from the previous stage's object, so the order is sync,
 * then prepare, then delete or export, and Init throws all of them away. Long work runs on pool
 * tasks, and every result comes back through Dispatcher.BeginInvoke before any bound state or
 * control is touched. The flags IsFree, IsSync, IsPrepared and IsProcessRun are shared state that
 * the CanExecute methods read, and CommandManager.InvalidateRequerySuggested is called after each
 * change so the buttons re-evaluate.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AppConfigStore;
using Directory = System.IO.Directory;

namespace WelviZa.Cleaner
{
    public partial class CleanerControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Result of the last syncBegin. PreDelete, RunDelete and RunExport are all constructed
        /// from it, and Init sets it back to null.
        /// </summary>
        private Sync sync;
        private PreDelete preDeleteField;
        private RunDelete runDeleteField;
        private RunExport runExportField;

        private void syncCommand_Executed()
        {
            syncBegin();
        }

        private bool syncCommand_CanExecute()
        {
            return IsFree;
        }

        /// <summary>
        /// Starts false; the constructor reads the saved value and shows the help window once when
        /// it is still false.
        /// </summary>
        public static readonly DependencyProperty IsUserReadyProperty =
            DependencyProperty.Register(
                nameof(IsUserReady),
                typeof(bool),
                typeof(CleanerControl),
                new PropertyMetadata(false));

        private void saveCommand_Executed()
        {
            saveBegin();
        }

        /// <summary>
        /// Enabled only when idle, synced, with at least one notFound entry and no open
        /// preparation. A null sync makes `sync?.notFound &gt; 0` a lifted comparison that yields
        /// false, so the command stays off.
        /// </summary>
        private bool saveCommand_CanExecute()
        {
            if (IsFree && IsSync)
            {
                if (sync?.notFound > 0)
                {
                    return preDelete == null;
                }
            }

            return false;
        }

        private void prepareDelCommand_Executed()
        {
            prepareDelBegin();
        }

        private bool prepareDelCommand_CanExecute()
        {
            return IsSync && IsFree;
        }

        private void runDelCommand_Executed()
        {
            exDelBegin();
        }

        /// <summary>
        /// Requires a finished preparation, because RunDelete and RunExport are built on a sync
        /// whose selection PreDelete has already set.
        /// </summary>
        private bool runDelCommand_CanExecute()
        {
            return IsSync && IsPrepared && IsFree;
        }

        private void runExportCommand_Executed()
        {
            exExportBegin();
        }

        private bool runExportCommand_CanExecute()
        {
            return IsSync && IsPrepared && IsFree;
        }

        private void processCommand_Executed()
        {
            runProcess();
        }

        /// <summary>
        /// Gated only on runDelete existing, not on IsFree, so the button stays usable during a
        /// run; runProcess uses that to act as both start and break.
        /// </summary>
        private bool processCommand_CanExecute()
        {
            return runDelete != null;
        }

        private void exportCommand_Executed()
        {
            runExportProcess();
        }

        /// <summary>
        /// Same rule as processCommand: available during a run so runExportProcess can break it.
        /// </summary>
        private bool exportCommand_CanExecute()
        {
            return runExport != null;
        }

        public RelayCommand syncCommand { get; set; }
        public RelayCommand saveCommand { get; set; }
        public RelayCommand prepareDelCommand { get; set; }
        public RelayCommand runDelCommand { get; set; }
        public RelayCommand runExportCommand { get; set; }
        public RelayCommand processCommand { get; set; }
        public RelayCommand exportCommand { get; set; }


        /// <summary>
        /// The constructor calls this before InitializeComponent, and these properties raise no
        /// change notification, so they must already hold their commands when the markup loads.
        /// </summary>
        private void createCommands()
        {
            syncCommand =
                new RelayCommand(
                    syncCommand_Executed,
                    syncCommand_CanExecute);
            saveCommand =
                new RelayCommand(
                    saveCommand_Executed,
                    saveCommand_CanExecute);
            prepareDelCommand =
                new RelayCommand(
                    prepareDelCommand_Executed,
                    prepareDelCommand_CanExecute);
            runDelCommand =
                new RelayCommand(
                    runDelCommand_Executed,
                    runDelCommand_CanExecute);
            runExportCommand =
                new RelayCommand(
                    runExportCommand_Executed,
                    runExportCommand_CanExecute);
            processCommand =
                new RelayCommand(
                    processCommand_Executed,
                    processCommand_CanExecute);
            exportCommand =
                new RelayCommand(
                    exportCommand_Executed,
                    exportCommand_CanExecute);
        }

        /// <summary>
        /// Only allowed while no preparation is open. The warning shows sync.notFound inside the
        /// message and defaults to Cancel, so only an explicit OK saves.
        /// </summary>
        private void saveBegin()
        {
            if (preDelete == null)
            {
                if (MessageBox.Show(Cst.str78 + sync.notFound + Cst.str79,
                        Cst.cleaner,
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) ==
                    MessageBoxResult.OK)
                {
                    sync.save();
                    // After saving, sync runs again so the state on screen is rebuilt from what
                    // was just saved.
                    syncCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Init clears every stage first, so starting a sync discards any open preparation, delete
        /// or export, and IsSync stays false until the new result arrives.
        /// </summary>
        private void syncBegin()
        {
            Init();
            sync = new Sync(null, null, this.Dispatcher);
            // Messages are posted through the dispatcher, so syncInfoList is only changed on the
            // UI thread whatever thread calls addMsg.
            sync.addMsg = (msg) => { this.Dispatcher.BeginInvoke((Action) (() => { syncInfoList.Add(msg); })); };
            sync.Inpx = Inpx;
            sync.Catalog = Catalog;
            Task<bool>? task = sync.prepare();
            // A null task means prepare did not start. The method returns before IsFree is
            // cleared, so the control is not left busy.
            if (task == null)
            {
                return;
            }

            IsFree = false;

            // The continuation runs whatever the task's outcome, so IsFree is always restored;
            // IsSync then takes the bool returned by prepare.
            task.ContinueWith((param) =>
            {
                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    IsFree = true;
                    CommandManager.InvalidateRequerySuggested();
                    IsSync = task.Result;
                }));
            });
        }

        public PreDelete preDelete
        {
            get { return preDeleteField; }
            // Clearing the property first saves the current instance's changes; once the field is
            // overwritten that instance is no longer reachable here. Assigning a new non-null
            // value does not save the old one.
            set
            {
                if (value == null)
                {
                    preDelete?.SaveChanges();
                }

                preDeleteField = value;
                OnPropertyChanged(nameof(preDelete));
            }
        }

        /// <summary>
        /// A second call while a preparation exists only brings its tab forward. Otherwise a new
        /// PreDelete is built from the current sync, its messages are discarded, and both
        /// IsPrepared and IsFree go false until the worker finishes.
        /// </summary>
        private void prepareDelBegin()
        {
            if (preDelete != null)
            {
                prepareTab.IsSelected = true;
                return;
            }

            preDelete = new PreDelete(sync);
            preDelete.addMsg = (msg) => { };
            IsPrepared = IsFree = false;
            Task.Factory.StartNew(() =>
            {
                // Runs on a worker task and blocks it until prepare finishes. A null task means no
                // catalog, and false means preparation failed. Either way the preparation is
                // discarded and the commands are free again.
                Task<bool>? task = preDelete.prepare();
                // Clearing preDelete here goes through the setter, so any changes already on the
                // instance are saved before it is dropped.
                if (task == null)
                {
                    //нет каталога
                    preDelete = null;
                    this.Dispatcher.BeginInvoke((Action) (() => { IsFree = true; CommandManager.InvalidateRequerySuggested(); }));
                    return;
                }

                task.Wait();
                if (!task.Result)
                {
                    preDelete = null;
                    this.Dispatcher.BeginInvoke((Action) (() => { IsFree = true; CommandManager.InvalidateRequerySuggested(); }));
                    return;
                }

                // The grids are filled on the UI thread. preDelete is checked again because the
                // field can be cleared before this queued callback runs.
                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    IsFree = true;
                    CommandManager.InvalidateRequerySuggested();

                    if (preDelete != null)
                    {
                        prepareTab.IsSelected = true;
                        IsPrepared = true;

                        // The genre and language grids take the lists as their item source, while
                        // the copies and exclude grids hold one view object added as their only
                        // item.
                        genreDataGrid.ItemsSource = preDelete.genresList;
                        langDataGrid.ItemsSource = preDelete.langsList;

                        // Items is cleared before adding, because the same grids are reused by
                        // each new preparation and would otherwise pile up view objects.
                        copiesDataGrid.Items.Clear();
                        copiesDataGrid.Items.Add(preDelete.copiesView);
                        excludeDataGrid.Items.Clear();
                        excludeDataGrid.Items.Add(preDelete.excludeView);
                        // A binding by path on preDelete is used instead of a one-time assignment,
                        // so the grid follows the infoList property of that instance.
                        var b = new Binding(nameof(preDelete.infoList)) {Source = preDelete};
                        infoDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, b);

                        //controlls
                        b = new Binding(nameof(preDelete)) {Source = preDelete};
                        excludeTab.SetBinding(FrameworkElement.DataContextProperty, b);
                    }
                }));
            });
        }

        public RunDelete runDelete
        {
            get { return runDeleteField; }
            set
            {
                // runTab's DataContext is bound to this property, so setting it to null after a
                // failed prepare also empties the run tab and turns processCommand off.
                runDeleteField = value;
                OnPropertyChanged(nameof(runDelete));
            }
        }

        private void exDelBegin()
        {
            // Saves pending preparation edits before RunDelete reads the same sync.
            preDelete?.SaveChanges();

            runDelete = new RunDelete(sync) { processEvent = processEventRun };
            IsFree = false;
            Task.Factory.StartNew(() =>
            {
                // prepare runs on a worker. On failure runDelete is cleared on the UI thread and
                // the run tab is never bound.
                if (!runDelete.prepare())
                {
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        IsFree = true;
                        runDelete = null;
                    }));
                    return;
                }

                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    IsFree = true;
                    runTab.IsSelected = true;
                    CommandManager.InvalidateRequerySuggested();

                    //controlls
                    var b = new Binding(nameof(runDelete)) {Source = this};
                    // The tab is bound to this.runDelete by path, so a later new or null runDelete
                    // replaces the tab's DataContext automatically.
                    runTab.DataContext = null;
                    runTab.SetBinding(FrameworkElement.DataContextProperty, b);
                }));
            });
        }

        /// <summary>
        /// Called by RunDelete during a run. It is posted through the dispatcher because the grid
        /// and the collections may only be touched on the UI thread.
        /// </summary>
        private void processEventRun(RunCatalog runCatalog)
        {
            this.Dispatcher.BeginInvoke((Action) (() =>
            {
                // A non-null RunCatalog is the entry being processed and is selected and scrolled
                // into view. Null marks the end: sync is recalculated, the messages are cleared,
                // the preparation is dropped (its setter saves it) and sync is saved, with the
                // recalculation before the save so the saved state includes the deletions.
                if (runCatalog != null)
                {
                    runCatalogDataGrid.SelectedItem = runCatalog;
                    runCatalogDataGrid.ScrollIntoView(runCatalog);
                }
                else
                {
                    //закончили
                    sync.reCalcAfterDelete();
                    syncInfoList.Clear();
                    preDelete = null;
                    sync.save();
                }
            }));
        }

        /// <summary>
        /// Acts as a toggle on IsProcessRun. While a run is active, the first press sets IsBreak
        /// and a watcher task waits for the run to clear it; a second press before that only shows
        /// a message. Otherwise a new run starts.
        /// </summary>
        private void runProcess()
        {
            if (IsProcessRun)
            {
                if (runDelete.IsBreak)
                {
                    MessageBox.Show(Cst.str07);
                }
                else
                {
                    runDelete.IsBreak = true;
                    Task.Factory.StartNew(() =>
                    {
                        // Polls every 100 ms and ends only once RunDelete sets IsBreak back to
                        // false, then frees the commands on the UI thread.
                        while (runDelete.IsBreak)
                        {
                            Thread.Sleep(100);
                        }

                        this.Dispatcher.BeginInvoke((Action) (() =>
                        {
                            IsProcessRun = false;
                            IsFree = true;
                            CommandManager.InvalidateRequerySuggested();
                        }));
                    });
                }
            }
            else
            {
                IsProcessRun = true;
                IsFree = false;
                // The preparation is dropped before the run starts; the setter saves its pending
                // selection first.
                preDelete = null;
                Task.Factory.StartNew(() =>
                {
                    runDelete.processRun();
                    // status is polled after processRun returns, so the continuation fires only
                    // once the run has left ProcessStatus.run.
                    while (runDelete.status == ProcessStatus.run)
                    {
                        Thread.Sleep(1);
                    }
                }).ContinueWith((a) =>
                {
                    // Both the break watcher and this continuation reset the same flags, so it
                    // does not matter which finishes last.
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        IsProcessRun = false;
                        IsFree = true;
                        CommandManager.InvalidateRequerySuggested();
                    }));
                });
            }
        }

        public RunExport runExport
        {
            get { return runExportField; }
            set
            {
                // exportTab's DataContext is bound to this property by path, so replacing or
                // clearing runExport updates the tab.
                runExportField = value;
                OnPropertyChanged(nameof(runExport));
            }
        }

        /// <summary>
        /// Mirrors exDelBegin for export, and also shows a wait cursor while prepare runs.
        /// </summary>
        private void exExportBegin()
        {
            preDelete?.SaveChanges();

            runExport = new RunExport(sync) { processEvent = processEventExport };
            IsFree = false;
            this.Cursor = Cursors.Wait;
            Task.Factory.StartNew(() =>
            {
                bool res = runExport.prepare();
                // Invoke is synchronous, so the arrow cursor is back before either outcome is
                // handled.
                this.Dispatcher.Invoke((Action) (() => { Cursor = Cursors.Arrow; }));
                if (!res)
                {
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        IsFree = true;
                        runExport = null;
                    }));
                    return;
                }

                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    IsFree = true;
                    exportTab.IsSelected = true;
                    CommandManager.InvalidateRequerySuggested();

                    //controlls
                    var b = new Binding(nameof(runExport)) {Source = this};
                    exportTab.DataContext = null;
                    exportTab.SetBinding(FrameworkElement.DataContextProperty, b);
                }));
            });
        }

        /// <summary>
        /// Only moves the selection to the entry being exported. Unlike processEventRun there is no
        /// end-of-run handling for a null argument.
        /// </summary>
        private void processEventExport(ExportCatalog runCatalog)
        {
            this.Dispatcher.BeginInvoke((Action) (() =>
            {
                if (runCatalog != null)
                {
                    exportDataGrid.SelectedItem = runCatalog;
                    exportDataGrid.ScrollIntoView(runCatalog);
                }
            }));
        }

        /// <summary>
        /// The same start-or-break toggle as runProcess, but the preparation is kept, so deletion
        /// can still follow an export.
        /// </summary>
        private void runExportProcess()
        {
            if (IsProcessRun)
            {
                if (runExport.IsBreak)
                {
                    MessageBox.Show(Cst.str07);
                }
                else
                {
                    runExport.IsBreak = true;
                    Task.Factory.StartNew(() =>
                    {
                        while (runExport.IsBreak)
                        {
                            Thread.Sleep(100);
                        }

                        this.Dispatcher.BeginInvoke((Action) (() =>
                        {
                            IsProcessRun = false;
                            IsFree = true;
                            CommandManager.InvalidateRequerySuggested();
                        }));
                    });
                }
            }
            else
            {
                IsProcessRun = true;
                IsFree = false;
                Task.Factory.StartNew(() =>
                {
                    runExport.exportRun();
                    while (runExport.status == ProcessStatus.run)
                    {
                        Thread.Sleep(1);
                    }
                }).ContinueWith((a) =>
                {
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        IsProcessRun = false;
                        IsFree = true;
                        CommandManager.InvalidateRequerySuggested();
                    }));
                });
            }
        }


        /// <summary>
        /// Keeps a restored pane from opening collapsed. For example, a saved 0* becomes 1*, while
        /// 0.4* is returned unchanged.
        /// </summary>
        private GridLength getNormalSize(GridLength a)
        {
            if (a.Value == 0)
            {
                return new GridLength(1, a.GridUnitType);
            }

            return a;
        }

        /// <summary>
        /// The event can come from the cell itself or from an element inside it, so the owning
        /// DataGridCell is found either way.
        /// </summary>
        private void datagrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            //текст не влезает в колонку, отображаем всплывающую подсказку
            DataGridCell cell;
            if (sender is DataGridCell)
            {
                // Shows the cell's own text as the tooltip only when the cell wants at least as
                // much width as it has, which means the text is cut off. In every other case
                // e.Handled suppresses the tooltip.
                cell = (sender as DataGridCell)!;
            }
            else
            {
                cell = AppUtilities.FindVisualParent<DataGridCell>(sender as DependencyObject);
            }

            if (cell?.Content is TextBlock tb)
            {
                if (cell.DesiredSize.Width >= cell.ActualWidth)
                {
                    (sender as FrameworkElement)!.ToolTip = tb.Text;
                    return;
                }
            }

            e.Handled = true;
        }

        private void itemcheckAllLang(object sender, RoutedEventArgs e)
        {
            checkAllPrep(RecordProperty.lang, true);
        }

        private void itemuncheckAllLang(object sender, RoutedEventArgs e)
        {
            checkAllPrep(RecordProperty.lang, false);
        }

        private void itemcheckAllGenre(object sender, RoutedEventArgs e)
        {
            checkAllPrep(RecordProperty.genre, true);
        }

        private void itemuncheckAllGenre(object sender, RoutedEventArgs e)
        {
            checkAllPrep(RecordProperty.genre, false);
        }

        /// <summary>
        /// Only when idle: saves the preparation and switches the main tabs to index 0, whose
        /// header panel is hidden, so the tab can only be changed from code like this.
        /// </summary>
        private void itemcheckAllDeleted(object sender, RoutedEventArgs e)
        {
            if (IsFree)
            {
                preDelete?.SaveChanges();
                tabs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Switches the main tabs to index 2 with no busy check.
        /// </summary>
        private void itemuncheckAllDeleted(object sender, RoutedEventArgs e)
        {
            tabs.SelectedIndex = 2;
        }

        /// <summary>
        /// A double click on a row's check box is ignored, so toggling does not also open details.
        /// </summary>
        private void datagrid1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2) //двойной клик
            {
                //клик на чек-бокс, выходим
                if (AppUtilities.FindVisualParent<CheckBox>(e.OriginalSource as DependencyObject) != null)
                {
                    return;
                }

                // The detail call is made only when the clicked row is the grid's selected row.
                if (AppUtilities.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject)?.Item == booksDataGrid.SelectedItem)
                {
                    //справка
                    bookDetaill();
                }
            }
        }

        private void datagrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void bookDetaill()
        {
        }

        /// <summary>
        /// Needs an existing preDelete. Every item whose myDesc matches gets the same IsSelected
        /// value and is passed to click one by one, then reCalc runs once for the whole batch
        /// before the detail list is refreshed.
        /// </summary>
        private void checkAllPrep(RecordProperty prep, bool val)
        {
            foreach (ViewItem item in preDelete.Items)
            {
                if (item.myDesc == prep)
                {
                    item.IsSelected = val;
                    preDelete.click(item);
                }
            }

            preDelete.reCalc();
            refreshDetList();
        }

        /// <summary>
        /// Chooses the booksDataGrid contents. With no current item the grid is emptied. On the
        /// exclude grid the item is refilled from every sync record marked IsExclude across the
        /// catalog, then updateDelete runs. On any other grid only the current item's records with
        /// IsSelected set are shown.
        /// </summary>
        private void refreshDetList()
        {
            if (currentViewItem == null)
            {
                booksDataGrid.ItemsSource = null;
            }
            else if (curDatagrid == excludeDataGrid)
            {
                //exclude, restore all exlude
                currentViewItem.Items = sync.Items.Where((inp) => { return inp.IsExclude; }).ToList();
                currentViewItem.updateDelete();
                booksDataGrid.ItemsSource = currentViewItem.Items;
            }
            else
            {
                //phis delete
                booksDataGrid.ItemsSource = currentViewItem.Items.Where((it) => { return it.IsSelected; }).ToList();
            }
        }

        private DataGrid curDatagridField;

        /// <summary>
        /// The grid in the selected prepare tab. refreshDetList compares it with excludeDataGrid to
        /// choose its branch.
        /// </summary>
        private DataGrid curDatagrid
        {
            set => curDatagridField = value;
            get => curDatagridField;
        }

        private ViewItem currentViewItemField;

        public ViewItem currentViewItem
        {
            // The detail list is refreshed before PropertyChanged is raised, so listeners see a
            // detail grid that already matches the new item.
            set
            {
                currentViewItemField = value;
                refreshDetList();
                OnPropertyChanged("currentViewItem");
            }
            get => currentViewItemField;
        }

        /// <summary>
        /// Finds the DataGrid inside the newly selected prepare tab. The copies and exclude grids
        /// hold a single row, so that row is selected automatically and becomes the current item.
        /// </summary>
        private void prepareTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curDatagrid = AppUtilities.FindChild<DataGrid>(prepareTabs.SelectedItem as DependencyObject);
            if (curDatagrid?.Items.Count == 1)
            {
                curDatagrid.SelectedIndex = 0;
            }

            currentViewItem = curDatagrid?.SelectedItem as ViewItem;
            // On the exclude tab the counts are recalculated and a copy of the current item's list
            // is shown. A null item or list makes the List constructor throw, and the empty catch
            // leaves the grid as refreshDetList set it.
            if (curDatagrid == excludeDataGrid)
            {
                preDelete.reCalc();
                try
                {
                    booksDataGrid.ItemsSource = new List<object>(currentViewItem?.Items);
                }
                catch
                {
                }
            }
        }

        private void dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action) (() => { }));
        }

        /// <summary>
        /// Maps a tree node to its prepare tab: ViewSample nodes give their kind, ViewItem nodes
        /// their myDesc, and anything else counts as del.
        /// </summary>
        private void deleteView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            booksDataGrid.ItemsSource = null;

            var item = deleteView.SelectedItem;
            if (item == null)
            {
                return;
            }

            var targetDesc = RecordProperty.del;
            if (item is ViewSample)
            {
                targetDesc = (item as ViewSample)!.kind;
            }

            if (item is ViewItem)
            {
                targetDesc = (item as ViewItem)!.myDesc;
            }

            DataGrid? destDatagrid = null;
            // Changing SelectedIndex raises prepareTabs_SelectionChanged when the index actually
            // changes, which resets curDatagrid and currentViewItem before the lines below run.
            switch (targetDesc)
            {
                case RecordProperty.del:
                    prepareTabs.SelectedIndex = 0;
                    destDatagrid = copiesDataGrid;
                    break;
                case RecordProperty.lang:
                    prepareTabs.SelectedIndex = 1;
                    destDatagrid = langDataGrid;
                    break;
                case RecordProperty.genre:
                    prepareTabs.SelectedIndex = 2;
                    destDatagrid = genreDataGrid;
                    break;
            }

            // Kinds other than del, lang and genre open no tab and leave the detail grid empty.
            if (destDatagrid == null)
            {
                return;
            }

            // A ViewSample node only switches tabs. Only a ViewItem is selected in its grid and
            // fills the detail. For example, a genre ViewItem selects tab 2, is scrolled to and
            // selected in genreDataGrid, and puts its records in booksDataGrid.
            var vItem = item as ViewItem;
            if (vItem == null)
            {
                return;
            }

            destDatagrid.ScrollIntoView(vItem);
            destDatagrid.SelectedItem = vItem;
            //заолняем детализацию
            booksDataGrid.ItemsSource = vItem.Items;
        }

        private void treeviewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Reuses the check box handler with the clicked element as sender, so a double
                // click anywhere on the node toggles it.
                checkbox_Click(e.OriginalSource, null);
            }
        }

        private void treeviewItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                // Only nodes whose DataContext is a ViewItem are toggled; other keys and elements
                // keep their default handling.
                if ((e.OriginalSource as FrameworkElement)?.DataContext is ViewItem vi)
                {
                    checkbox_Click(e.OriginalSource, null);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Flips the selection of the ViewItem behind the clicked element, tells preDelete about
        /// the change, recalculates, and refreshes the detail list. Both mouse and keyboard paths
        /// come through here.
        /// </summary>
        private void checkbox_Click(object sender, RoutedEventArgs e)
        {
            var viewItem = (sender as FrameworkElement)?.DataContext as ViewItem;
            if (viewItem != null)
            {
                viewItem.IsSelected = !viewItem.IsSelected;
                preDelete.click(viewItem);
                preDelete.reCalc();
                refreshDetList();
            }
        }

        /// <summary>
        /// Record-level counterpart of checkbox_Click, told apart only by the capital B. It flips
        /// IsExclude on the InpItem, reports it and recalculates, but does not refresh the detail
        /// list.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            InpItem item = (sender as FrameworkElement).DataContext as InpItem;
            if (item != null)
            {
                item.IsExclude = !item.IsExclude;
                preDelete.excludeClick(item);
                preDelete.reCalc();
            }
        }

        private void booksDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is marked handled so the grid does not move to the next row.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                bookDetaill();
            }

            // Space toggles the exclusion of the focused row's record and is marked handled, so
            // the grid's own Space handling does not run as well.
            if (e.Key == Key.Space)
            {
                checkBox_Click(e.OriginalSource, null);
                e.Handled = true;
            }
        }

        private void excludeAllClick(object sender, RoutedEventArgs e)
        {
            //отмечаем/снимаем отмеку
            if (currentViewItem != null)
            {
                // The sender decides the value: excludeYesButton marks every record of the current
                // item as excluded, and any other sender clears the mark. reCalc then runs once
                // after the loop.
                bool isX = sender == excludeYesButton;
                foreach (var inpItem in currentViewItem.Items)
                {
                    inpItem.IsExclude = isX;
                    preDelete.excludeClick(inpItem);
                }

                preDelete.reCalc();
            }
        }

        /// <summary>
        /// Replaces the default bring-into-view for tree items. The request is handled and
        /// re-issued with a custom rectangle. BringIntoView raises this event again inside the
        /// call, and underMouse lets that nested request through unhandled instead of looping.
        /// </summary>
        private void StackPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //по умолчанию нажватие на любой элемент дерева центрирует его, это мешает быстро пролистывать дерево
            //убираем дефолтные события для быстромыши, ставим свои

            //https://stackoverflow.com/questions/664726/prevent-wpf-treeviewitem-from-being-bringintoview-when-the-app-window-is-reactiv
            if (underMouse)
            {
                return;
            }

            e.Handled = true;

            underMouse = true;
            TreeViewItem? item = sender as TreeViewItem;
            if (item != null)
            {
                // The rectangle starts 1000 units left of the item and is widened by the same
                // amount, so the request covers the indented space to the item's left as well as
                // the item.
                var rect = new Rect(-1000, 0, item.ActualWidth + 1000, item.ActualHeight);
                item.BringIntoView(rect);
            }

            underMouse = false;
        }
        /// <summary>
        /// Reentrancy guard for StackPanel_RequestBringIntoView; true only during the nested
        /// BringIntoView call.
        /// </summary>
        private bool underMouse = false;


        //----------------------
        // sync
        public ObservableCollection<ProgressMsg> syncInfoList { get; set; } = new ObservableCollection<ProgressMsg>();

        /// <summary>
        /// Persistence is switched off in design mode, and the early return below keeps the
        /// designer from running any loading logic. The settings storage directory is deleted at
        /// construction and again whenever the control is hidden; errors from that delete are
        /// ignored.
        /// </summary>
        public CleanerControl()
        {
            AppSettings.IsPersistenceEnabled = DesignerProperties.GetIsInDesignMode(this) == false;
            AppSettings.Initialize();
            try
            {
                Directory.Delete(AppSettings.GetOrCreateStorageDirectory(), true);
            }
            catch
            {
            }

            createCommands();
            InitializeComponent();
            if (!AppSettings.IsPersistenceEnabled)
            {
                return;
            }

            this.Loaded += (a, b) =>
            {
                // The template is applied first so its HeaderPanel exists; hiding it leaves the
                // tabs switchable only from code through SelectedIndex.
                tabs.ApplyTemplate();
                var template = tabs.Template.FindName("HeaderPanel", tabs) as FrameworkElement;
                if (template != null)
                {
                    template.Visibility = Visibility.Collapsed;
                }

                //заполняем из сохраненных настроек
                viewColumn.Width = getNormalSize(new GridLength(AppSettings.GetDouble("viewColumn", 0.4),
                    GridUnitType.Star));
                // The two panes are restored as star widths with defaults of 0.4* and 0.2*, passed
                // through getNormalSize so neither opens at zero.
                booksColumn.Width = getNormalSize(new GridLength(AppSettings.GetDouble("booksColumn", 0.2),
                    GridUnitType.Star));
                // Column 1 of each prepare grid gets its saved pixel width, with 150, 174 and 200
                // used when nothing is saved.
                copiesDataGrid.Columns[1].Width = new System.Windows.Controls.DataGridLength(AppSettings.GetDouble("copiesViewSizeDn", 150.0));
                langDataGrid.Columns[1].Width = new System.Windows.Controls.DataGridLength(AppSettings.GetDouble("langViewSizeDn", 174.0));
                genreDataGrid.Columns[1].Width = new System.Windows.Controls.DataGridLength(AppSettings.GetDouble("genreViewSizeDn", 200.0));
                Inpx = AppSettings.GetValue("currentDirInpx");
                Catalog = AppSettings.GetValue("currentDirLibrusec");
                Init();

                // On first run the help window is shown modally and the flag is saved right away,
                // so help opens only once.
                IsUserReady = AppSettings.GetBool(nameof(IsUserReady), false).Value;
                if (IsUserReady == false)
                {
                    Help_Click(null, null);
                    IsUserReady = true;
                    AppSettings.SetValue(nameof(IsUserReady), IsUserReady);
                }

                // A sync starts automatically with the restored paths as soon as the control
                // loads.
                syncBegin();

                try
                {
                    // The unzip folder is relative to the current directory and removed with its
                    // contents; a missing folder throws and is ignored.
                    Directory.Delete("unzip", true);
                }
                catch
                {
                }

                Directory.CreateDirectory("backup");
            };

            // Hiding the control saves the open preparation and the current pane and column
            // widths, then deletes the storage directory again.
            this.IsVisibleChanged += (a, b) =>
            {
                if (this.IsVisible == false)
                {
                    preDelete?.SaveChanges();
                    //запишем размеры колонок
                    AppSettings.SetValue("viewColumn", viewColumn.ActualWidth);
                    AppSettings.SetValue("booksColumn", booksColumn.ActualWidth);
                    AppSettings.SetValue("copiesViewSizeDn", copiesDataGrid.Columns[1].ActualWidth);
                    AppSettings.SetValue("langViewSizeDn", langDataGrid.Columns[1].ActualWidth);
                    AppSettings.SetValue("genreViewSizeDn", genreDataGrid.Columns[1].ActualWidth);
                    try
                    {
                        Directory.Delete(AppSettings.GetOrCreateStorageDirectory(), true);
                    }
                    catch
                    {
                    }
                }
            };

            var dtimer = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Normal, (s, e) =>
            {
                long a = GC.GetTotalMemory(true) / 1024 / 1024;
            }, this.Dispatcher);
        }

        public bool IsUserReady
        {
            get { return (bool) GetValue(IsUserReadyProperty); }
            set { SetValue(IsUserReadyProperty, value); }
        }

        /// <summary>
        /// Busy flag, true by default. It goes false while a background stage runs, and most
        /// CanExecute methods require it.
        /// </summary>
        public bool IsFree
        {
            get { return (bool) GetValue(IsFreeProperty); }
            set { SetValue(IsFreeProperty, value); }
        }

        public static readonly DependencyProperty IsFreeProperty =
            DependencyProperty.Register(
                nameof(IsFree),
                typeof(bool),
                typeof(CleanerControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Set from the bool result of Sync.prepare; the prepare, delete and export commands need
        /// it.
        /// </summary>
        public bool IsSync
        {
            get { return (bool) GetValue(IsSyncProperty); }
            set { SetValue(IsSyncProperty, value); }
        }

        public static readonly DependencyProperty IsSyncProperty =
            DependencyProperty.Register(
                nameof(IsSync),
                typeof(bool),
                typeof(CleanerControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Set only after a successful preparation has filled its grids; Init and a new
        /// prepareDelBegin clear it.
        /// </summary>
        public bool IsPrepared
        {
            get { return (bool) GetValue(IsPreparedProperty); }
            set { SetValue(IsPreparedProperty, value); }
        }

        public static readonly DependencyProperty IsPreparedProperty =
            DependencyProperty.Register(
                nameof(IsPrepared),
                typeof(bool),
                typeof(CleanerControl),
                new PropertyMetadata(false));


        public static readonly DependencyProperty CatalogProperty =
            DependencyProperty.Register(
                nameof(Catalog),
                typeof(string),
                typeof(CleanerControl),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Folder path handed to Sync; chosen by et_catalog and saved under currentDirLibrusec.
        /// </summary>
        public string Catalog
        {
            get { return (string) GetValue(CatalogProperty); }
            set { SetValue(CatalogProperty, value); }
        }

        public static readonly DependencyProperty InpxProperty =
            DependencyProperty.Register(
                nameof(Inpx),
                typeof(string),
                typeof(CleanerControl),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Path of the .inpx file handed to Sync; chosen by et_load_cat and saved under
        /// currentDirInpx.
        /// </summary>
        public string Inpx
        {
            get { return (string) GetValue(InpxProperty); }
            set { SetValue(InpxProperty, value); }
        }

        /// <summary>
        /// True while a delete or export run is active; runProcess and runExportProcess use it to
        /// decide between starting and breaking.
        /// </summary>
        public bool IsProcessRun
        {
            get { return (bool) GetValue(IsProcessRunProperty); }
            set { SetValue(IsProcessRunProperty, value); }
        }

        public static readonly DependencyProperty IsProcessRunProperty =
            DependencyProperty.Register(
                nameof(IsProcessRun),
                typeof(bool),
                typeof(CleanerControl),
                new PropertyMetadata(false));

        #region events

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so a failing listener cannot break the
        /// setter that raised the event.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Falls back to a Catalog folder under the current directory when the saved file no longer
        /// exists. The dialog opens in the saved file's folder, or in the fallback folder itself.
        /// </summary>
        private void et_load_cat(object sender, RoutedEventArgs e)
        {
            string dir = AppSettings.GetValue("currentDirInpx");
            if (!File.Exists(dir))
            {
                dir = Path.Combine(Directory.GetCurrentDirectory(), "Catalog");
            }

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Title = Cst.str76;
            dialog.InitialDirectory = File.Exists(dir) ? Path.GetDirectoryName(dir) : dir;
            dialog.Filter = Cst.str77 + "(*.inpx)|*.inpx";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Init runs only when the chosen path differs ignoring case, so picking the same
                // file again keeps the current state. No new sync is started here.
                if (String.Compare(dialog.FileName, Inpx, true) != 0)
                {
                    Init();
                }

                AppSettings.SetValue("currentDirInpx", dialog.FileName);
                this.Inpx = dialog.FileName;
            }
        }

        /// <summary>
        /// Same pattern as et_load_cat for the library folder: current directory as fallback, Init
        /// only on a path that differs ignoring case, and no automatic sync.
        /// </summary>
        private void et_catalog(object sender, RoutedEventArgs e)
        {
            string dir = AppSettings.GetValue("currentDirLibrusec");
            if (!Directory.Exists(dir))
            {
                dir = Directory.GetCurrentDirectory();
            }

            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = dir,
                Description = Cst.str75
            };
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (Directory.Exists(fd.SelectedPath))
                {
                    if (String.Compare(fd.SelectedPath, Catalog, true) != 0)
                    {
                        Init();
                    }

                    AppSettings.SetValue("currentDirLibrusec", fd.SelectedPath);
                    this.Catalog = fd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The sender and args are unused, so the constructor's first-run path can call this with
        /// nulls. The window is modal and owned by the main window.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            var help = new HelpWindow();
            help.IsUserReady = this.IsUserReady;
            help.Owner = Application.Current.MainWindow;
            help.ShowDialog();
        }

        /// <summary>
        /// Drops every stage in order. Clearing preDelete goes through its setter and so saves
        /// pending edits, and the flags are reset to idle and unsynced, which disables every
        /// command except sync.
        /// </summary>
        public void Init()
        {
            syncInfoList.Clear();
            sync = null;
            preDelete = null;
            runDelete = null;
            IsFree = true;
            IsSync = IsPrepared = false;
        }
    }
}

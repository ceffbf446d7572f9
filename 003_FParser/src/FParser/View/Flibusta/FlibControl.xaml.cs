/*
 * Hosts a book grid and a set of source tabs, and exposes relay commands whose availability
 * follows the view model's parsing and updating flags. The constructor creates the commands first.
 * Only when settings saving is enabled does it take the view model from the DataContext and hook
 * the load, key and shutdown events. On load the tab view models go to the view model and the grid
 * refresh callback is installed. Column order and widths are restored from settings after columns
 * are generated and written back when the dispatcher shuts down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Data2;
using Converters;
using FlibustaConfig;
using FParser.Model;
using FParser.Model.Flibusta;
using InpxFormats;
using Parser.Library.Ui;
using Resources;
using Tabs;
using Base;
using XmlElementModel;

namespace FParser.View.Flibusta {

    /// <summary>
    /// Interaction logic for FlibControl.xaml
    /// </summary>
    public partial class FlibControl : UserControl {
        /// <summary>
        /// Holds the DataGrid that FindChild returns from the selected tab; OnTabSelectionChanged
        /// updates it after each tab change.
        /// </summary>
        public static readonly DependencyProperty currentDataGridProperty = DependencyProperty.Register(StringResolver.Get(unchecked(-(-1604269991)) ^ 1604271461), typeof(DataGrid), typeof(FlibControl), new PropertyMetadata((PropertyChangedCallback)(null)));
        public static readonly DependencyProperty WorkDirProperty = DependencyProperty.Register(StringResolver.Get(-20013870 ^ -20015562), typeof(string), typeof(FlibControl), new PropertyMetadata((PropertyChangedCallback)(null)));

        /// <summary>
        /// Stays null when saving is disabled, and IsIdle and IsNotParsing then return false, so
        /// every initialized command is disabled.
        /// </summary>
        private MainViewModel viewModel;

        /// <summary>
        /// Remembered by OnSorting so that applying or resetting the filter can clear that column's
        /// sort arrow.
        /// </summary>
        private System.Windows.Controls.DataGridColumn lastSortedColumn;

        /// <summary>
        /// The command properties raise no change notification, so they are created before
        /// InitializeComponent builds any bindings that read them.
        /// </summary>
        public FlibControl() {
            InitCommands();
            this.InitializeComponent();
            if (!SettingsStore.SaveEnabled) {
                return;
            }

            // DataContext must already be a MainViewModel here, because the line that extends its
            // OnLoaded callback dereferences it.
            SetViewModel(DataContext as MainViewModel);

            Loaded += new RoutedEventHandler(OnControlLoaded);
            PreviewKeyDown += new KeyEventHandler(OnControlPreviewKeyDown);
            Dispatcher.ShutdownStarted += new EventHandler(OnShutdownStarted);
            MainViewModel flibVM = GetViewModel();
            // Delegate.Combine appends InvalidateCommands and keeps any callback already set, so
            // command states are requeried when the view model reports it has loaded.
            flibVM.SetOnLoaded((Action)Delegate.Combine(flibVM.GetOnLoaded(), new Action(InvalidateCommands)));
        }
        /// <summary>
        /// Writes one child element per column, keyed by SortMemberPath, holding the display index
        /// and the width. Auto-sized columns store an empty width, while OnAutoGeneratedColumns
        /// applies only widths above zero, so those columns stay auto-sized. Columns without a sort
        /// path have no key and are skipped.
        /// </summary>
        private void SaveColumnLayout() {
            XmlElementBase appSettings = new(GetViewModel().GetSettings().GetOrCreateElement(StringResolver.Get(1186553962 ^ 1186556262)));
            foreach (System.Windows.Controls.DataGridColumn column in commonDG.Columns)
            {
                string memberName = column.SortMemberPath;
                if (string.IsNullOrWhiteSpace(memberName))
                {
                    continue;
                }

                XmlElementBase section = new(appSettings.GetOrCreateElement(memberName));
                section.Set(StringResolver.Get(932730341 << 6 ^ -434802592), column.DisplayIndex);
                if (column.Width.IsAuto)
                {
                    section.Set(StringResolver.Get(-1925731827 ^ -1925730491), "");
                }
                else
                {
                    section.Set(StringResolver.Get(2139708352 ^ 2139709064), column.ActualWidth);
                }
            }

            GetViewModel().Reload();
        }

        #region UI Events

        /// <summary>
        /// Changes the fit state of the selected books. Delete sets false and Insert sets true for
        /// any selection. Return or Space sets true when several rows are selected, for example two
        /// rows, and passes null when exactly one row is selected.
        /// </summary>
        private void OnControlPreviewKeyDown(object c, KeyEventArgs e) {
            switch (e.Key) {
            case Key.F1:
                ShowHelp(null, null);
                break;
            case Key.Delete:
            case Key.Insert:
            case Key.Return:
            case Key.Space:
                // Only BookRow items count, so other entries in the selection are ignored.
                BookRow[] selectedBooks = [.. commonDG.SelectedItems.OfType<BookRow>()];
                int selectedBooksCount = selectedBooks.Count();
                if (selectedBooksCount <= 0) {
                    break;
                }

                if (e.Key == Key.Delete) {
                    GetViewModel().Common.SetFitState(selectedBooks, false);
                }
                if (e.Key == Key.Insert) {
                    GetViewModel().Common.SetFitState(selectedBooks, true);
                }
                if (selectedBooksCount > 1) {
                    if (e.Key == Key.Return || e.Key == Key.Space) {
                        GetViewModel().Common.SetFitState(selectedBooks, true);
                    }

                    break;
                }

                if (selectedBooksCount == 1) {
                    if (e.Key == Key.Space || e.Key == Key.Return) {
                        GetViewModel().Common.SetFitState(selectedBooks, null);
                    }

                    break;
                }

                break;
            }
        }

        #endregion

        /// <summary>
        /// The URL is copied back to the selected tab only when the dialog returns true; a
        /// cancelled dialog leaves the tab unchanged.
        /// </summary>
        private void EditUrl() {
            UrlWindow urlWindow = new() {
                Owner = Application.Current.MainWindow,
                Url = GetSelectedTab().Url
            };
            if (urlWindow.ShowDialog().Value) {
                GetSelectedTab().Url = urlWindow.Url;
            }
        }

        private MainViewModel GetViewModel() {
            return viewModel;
        }

        private void SetViewModel(MainViewModel c) {
            viewModel = c;
        }

        /// <summary>
        /// Opens the series editor over the current result set and preselects the series of the
        /// selected book, or none when no row is selected. After the modal dialog closes, Refreshed
        /// is invoked, which OnControlLoaded sets to RefreshGrid.
        /// </summary>
        private void sequence() {
            SeqManager seq = new();
            seq.SetDocument(GetViewModel().Common.GetResultSet());
            SeqManager seqManager = seq;
            BookRow selectedBook = commonDG?.SelectedItem as BookRow;
            seqManager.InitialSelection = selectedBook?.SeqPriorList?.Select(i => i.Series);
            seq.ShowDialog();
            GetViewModel().Common.Refreshed();
        }

        /// <summary>
        /// The command parameter is parsed as an integer. 0 gives Inp17 Full, 1 gives Inp17
        /// Difference, 2 gives Inp15 Full, and any other number, such as 3, gives Inp15 Difference.
        /// A non-numeric parameter makes int.Parse throw.
        /// </summary>
        private void ShowInpx(object c) {
            int type = int.Parse(c.ToString());
            InpVersion format = type == 0 || type == 1 ? InpVersion.Inp17 : InpVersion.Inp15;
            InpxStatus status = type switch {
                0 or 2 => InpxStatus.Full,
                _ => InpxStatus.Difference,
            };

            Inp inp = new() {
                status = status,
                Items = GetViewModel().Common.BuildNumberedBooks(format, status)
            };
            inp.SetInfo(format);
            // The default file name comes from the current time filter text.
            inp.DefaultFileName = GetViewModel().Common.FormatTimeFilter();
            inp.SetSettings(new XmlElementBase(GetViewModel().GetSettings().GetOrCreateElement(StringResolver.Get(1673953857 >> 3 ^ 209246580))));
            inp.ShowDialog();
        }

        /// <summary>
        /// Idle means neither parsing nor updating. A missing view model counts as not idle, which
        /// disables the commands that use this check.
        /// </summary>
        private bool IsIdle() {
            if (GetViewModel() == null)
            {
                return false;
            }

            return !GetViewModel().IsParsing && !GetViewModel().IsUpdating;
        }

        /// <summary>
        /// Unlike IsIdle, this ignores IsUpdating, so the update command stays available while an
        /// update is already running.
        /// </summary>
        private bool IsNotParsing() {
            if (GetViewModel() == null) {
                return false;
            }

            return !GetViewModel().IsParsing;
        }

        private void Parse() {
            GetViewModel()?.StartParsing();
        }

        private void Update() {
            GetViewModel()?.RefreshTabs(true);
        }

        /// <summary>
        /// After filtering, the arrow on the last sorted column is cleared so the header no longer
        /// shows a sort direction.
        /// </summary>
        private void ApplyFilter() {
            GetViewModel()?.Common?.ApplyFilter();
            if (lastSortedColumn != null) {
                lastSortedColumn.SortDirection = null;
            }
        }

        private void CancelFilter() {
            GetViewModel()?.Common?.ResetFilter();
            if (lastSortedColumn != null) {
                lastSortedColumn.SortDirection = null;
            }
        }

        /// <summary>
        /// Editing series needs parsing to be finished and a result set to exist.
        /// </summary>
        private bool CanEditSequences() {
            if (IsNotParsing()) {
                return GetViewModel()?.Common?.GetResultSet() != null;
            }

            return false;
        }

        /// <summary>
        /// The command parameter is ignored here. Export also requires at least one book counted in
        /// IsFit.
        /// </summary>
        private bool CanExportInpx(object c) {
            return IsIdle() && GetViewModel().Common.IsFit > 0;
        }

        public RelayCommand urlCommand{ get; set; }

        public RelayCommand parseCommand{ get; set; }

        public RelayCommand updateCommand{ get; set; }

        public RelayCommand applyFilterCommand{ get; set; }

        public RelayCommand cancelFilterCommand{ get; set; }

        public RelayCommand sequenceCommand{ get; set; }

        public RelayCommand inpxCommand{ get; set; }

        public RelayCommand FullInpxCommand{ get; set; }

        /// <summary>
        /// These CanExecute lambdas are re-evaluated on each command requery, which
        /// InvalidateCommands triggers after the view model loads.
        /// </summary>
        private void InitCommands() {
            urlCommand = new RelayCommand(EditUrl, (() => IsIdle()));
            parseCommand = new RelayCommand(Parse, (() => IsIdle()));
            updateCommand = new RelayCommand(Update, (() => IsNotParsing()));
            applyFilterCommand = new RelayCommand(ApplyFilter, (() => IsIdle()));
            cancelFilterCommand = new RelayCommand(CancelFilter, (() => IsIdle()));
            sequenceCommand = new RelayCommand(sequence, (() => CanEditSequences()));
            // This is the parameterized form, so the command parameter reaches ShowInpx and
            // selects the format and status there.
            inpxCommand = new RelayCommand(ShowInpx, (object c) => CanExportInpx(c));
        }

        public DataGrid currentDataGrid {
            get {
                return (DataGrid)GetValue(currentDataGridProperty);
            }
            set {
                SetValue(currentDataGridProperty, value);
            }
        }

        public string WorkDir {
            get {
                return (string)GetValue(WorkDirProperty);
            }
            set {
                SetValue(WorkDirProperty, value);
            }
        }

        /// <summary>
        /// Each TabItem's DataContext is collected as a SqlDumpTab, and tabs whose context is
        /// something else are dropped as null. The foreach cast requires every entry in tabs.Items
        /// to be a TabItem.
        /// </summary>
        private void OnControlLoaded(object c, RoutedEventArgs e) {
            List<SqlDumpTab> filterList = [];
            foreach (TabItem tabItem in tabs.Items) {
                filterList.Add(tabItem.DataContext as SqlDumpTab);
            }

            GetViewModel().SetTabs([.. filterList.Where((SqlDumpTab t) => t != null)]);
            // The initial refresh passes false, whereas the update command passes true.
            GetViewModel().RefreshTabs(false);
            // Taking focus lets the PreviewKeyDown shortcuts reach the control without a click
            // first.
            Focus();
            // The callback is installed only on load, so Refreshed calls made before this point,
            // such as from the series editor, do not reach RefreshGrid.
            GetViewModel().Common.Refreshed = RefreshGrid;
        }

        private void RefreshGrid() {
            commonDG.Items.Refresh();
        }

        private void OnShutdownStarted(object c, EventArgs e) {
            SaveColumnLayout();
        }

        private void InvalidateCommands() {
            // BeginInvoke queues the requery on the control's dispatcher thread, whichever thread
            // raises the loaded callback.
            Dispatcher.BeginInvoke(CommandManager.InvalidateRequerySuggested, null);
        }

        private SqlDumpTab GetSelectedTab() {
            // Requires a selected tab whose container is a FrameworkElement with a SqlDumpTab as
            // DataContext.
            return (tabs.SelectedItem as FrameworkElement).DataContext as SqlDumpTab;
        }

        private void OnTabSelectionChanged(object c, SelectionChangedEventArgs e) {
            // The search is deferred through the dispatcher so that it runs after the selection
            // change has been processed.
            Dispatcher.BeginInvoke(new Action(delegate {
                currentDataGrid = AppUtilities.FindChild<DataGrid>(c as FrameworkElement);
            }));
        }

        /// <summary>
        /// Uses the first DisplayStyleAttribute on the bound property to shape each generated
        /// column; properties without it keep the default column. A hidden property cancels its
        /// column. The check-box and combo-box cases replace e.Column with a new template column,
        /// discarding the text-column settings made before them. If both cases match, the combo-box
        /// column is the one kept.
        /// </summary>
        private void OnAutoGeneratingColumn(object c, DataGridAutoGeneratingColumnEventArgs e) {
            PropertyDescriptor propertyDescriptor = e.PropertyDescriptor as PropertyDescriptor;
            DisplayStyleAttribute displayStyleAttribute = null;
            foreach (Attribute attribute in propertyDescriptor.Attributes) {
                if (attribute is DisplayStyleAttribute) {
                    displayStyleAttribute = attribute as DisplayStyleAttribute;
                    break;
                }
            }

            if (displayStyleAttribute != null) {
                if (displayStyleAttribute.IsHidden) {
                    e.Cancel = true;
                    return;
                }

                if (displayStyleAttribute.Header != null) {
                    e.Column.Header = displayStyleAttribute.Header;
                }

                // A width of zero or less means no width was given, so the generated width is
                // kept.
                if (displayStyleAttribute.Width > 0.0) {
                    e.Column.Width = displayStyleAttribute.Width;
                }

                if (displayStyleAttribute.SortPath != null) {
                    e.Column.SortMemberPath = displayStyleAttribute.SortPath;
                }

                if (e.Column is DataGridTextColumn dataGridTextColumn) {
                    // Left alignment keeps the default style; center and right then override it.
                    dataGridTextColumn.ElementStyle = FindResource(StringResolver.Get(932730341 << 6 ^ -434802674)) as Style;
                    if (displayStyleAttribute.Align == HorizontalAlignment.Center) {
                        dataGridTextColumn.ElementStyle = FindResource(StringResolver.Get(unchecked(-(-493514643)) ^ 493512419)) as Style;
                    }

                    if (displayStyleAttribute.Align == HorizontalAlignment.Right) {
                        dataGridTextColumn.ElementStyle = FindResource(StringResolver.Get(unchecked(-(698228239)) ^ -698226565)) as Style;
                    }

                    if (displayStyleAttribute.IsFormatInt) {
                        dataGridTextColumn.Binding.StringFormat = StringResolver.Get(-1578481713 ^ -1578480019);
                    }
                }

                // Only a check-box column bound to one particular path becomes a template column
                // with fixed size and custom header and cell templates.
                if (e.Column is DataGridCheckBoxColumn dataGridCheckBoxColumn && (dataGridCheckBoxColumn.Binding as Binding).Path.Path == StringResolver.Get(-887788436 ^ -887790168)) {
                    DataGridTemplateColumn column = new() {
                        SortMemberPath = StringResolver.Get(-1923085049 ^ 383313167 ^ -1682382388),
                        CanUserResize = false,
                        HeaderTemplate = FindResource(StringResolver.Get(unchecked(-(219085825)) ^ -219084243)) as DataTemplate,
                        CellTemplate = FindResource(StringResolver.Get(unchecked(970134272 + 2009123606) ^ -1315711036)) as DataTemplate
                    };
                    e.Column = column;
                }

                if (displayStyleAttribute.IsComboBox) {
                    DataGridTemplateColumn column = new() {
                        CellTemplate = FindResource(StringResolver.Get(~1586189402 ^ -1586191787)) as DataTemplate,
                        CellEditingTemplate = FindResource(StringResolver.Get(1234901330 ^ 883253183 ^ 2101235485)) as DataTemplate,
                        Header = displayStyleAttribute.Header,
                        Width = displayStyleAttribute.Width,
                        SortMemberPath = displayStyleAttribute.SortPath
                    };
                    e.Column = column;
                }
            }
        }

        /// <summary>
        /// Runs after every column exists, so the sort paths assigned from the attributes can serve
        /// as settings keys. The display index falls back to the column's current index when
        /// nothing is stored.
        /// </summary>
        private void OnAutoGeneratedColumns(object c, EventArgs e) {
            XmlElementBase columnsSettings = new XmlElementBase(GetViewModel().GetSettings().GetOrCreateElement(StringResolver.Get(-1832529145 ^ -1832527349)));
            foreach (System.Windows.Controls.DataGridColumn column in commonDG.Columns) {
                string memberName = column.SortMemberPath;
                if (string.IsNullOrWhiteSpace(memberName))
                {
                    continue;
                }

                XmlElementBase columnSettings = new(columnsSettings.GetOrCreateElement(memberName));
                column.DisplayIndex = columnSettings.GetInt(StringResolver.Get(1182768307 ^ -139672181 ^ -1311551464), column.DisplayIndex);
                double width = columnSettings.GetDouble(StringResolver.Get(unchecked(-(80150780)) ^ -80151988));
                // Only positive stored widths are applied, so an entry saved as empty for an
                // auto-sized column leaves the generated width.
                if (width > 0.0) {
                    column.Width = width;
                }
            }
        }

        /// <summary>
        /// At most one help window is open at a time; the field is cleared when that window closes.
        /// </summary>
        private Help helpWindow;

        /// <summary>
        /// F1 calls this with null arguments, and neither argument is used. A second request
        /// activates the open window instead of creating another.
        /// </summary>
        private void ShowHelp(object c, RoutedEventArgs e) {
            if (helpWindow == null) {
                helpWindow = new Help();
                helpWindow.Closed += OnHelpClosed;
                helpWindow.Show();
            } else {
                helpWindow.Activate();
            }
        }

        private void OnHelpClosed(object c, EventArgs e) {
            helpWindow = null;
        }

        /// <summary>
        /// Replaces the grid's built-in sorting. The direction toggles: none or descending gives
        /// ascending, and ascending gives descending. A second sort key uses the same direction to
        /// order rows that tie on the clicked column. Setting Handled stops the grid from sorting
        /// again.
        /// </summary>
        private void OnSorting(object c, DataGridSortingEventArgs e) {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(commonDG.ItemsSource);
            collectionView.SortDescriptions.Clear();
            var direction = (e.Column.SortDirection == null) ? ListSortDirection.Ascending : ((e.Column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending);
            collectionView.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, direction));
            collectionView.SortDescriptions.Add(new SortDescription(StringResolver.Get(1800311066 ^ 1800313620), direction));
            e.Column.SortDirection = direction;
            lastSortedColumn = e.Column;
            e.Handled = true;
        }

        private void OnFilterKeyDown(object c, KeyEventArgs e) {
            // Enter moves focus down to the next filter field.
            if (e.Key == Key.Return || e.Key == Key.Return) {
                ((FrameworkElement)c).MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
        }

        private void OnLastFilterKeyDown(object c, KeyEventArgs e) {
            // In the last filter field, Enter moves focus to the apply button instead of moving
            // down.
            if (e.Key == Key.Return || e.Key == Key.Return) {
                applyfilterButton.Focus();
            }
        }

        private void OnFilterGotFocus(object c, RoutedEventArgs e) {
            TextBox textBox = c as TextBox;
            // A large caret index puts the caret past the typed text. SelectAll is deferred so
            // that it runs after the focus event finishes.
            textBox.CaretIndex = 1000;
            Dispatcher.BeginInvoke(new Action(delegate {
                textBox.SelectAll();
            }));
        }

        /// <summary>
        /// Copies the book-id filter bounds into the mark folder as strings. Exceptions are
        /// swallowed, so if the second assignment throws, only the first id has been updated.
        /// </summary>
        private void OnCopyIdRangeClick(object c, RoutedEventArgs e) {
            try {
                GetViewModel().Common.mark.folder.id1 = GetViewModel().Common.filter.bookidFilter.From.ToString();
                GetViewModel().Common.mark.folder.id2 = GetViewModel().Common.filter.bookidFilter.To.ToString();
            } catch {
            }
        }

        /// <summary>
        /// A non-numeric text, or an id that no book in Items has, is ignored. Otherwise the first
        /// book with that id is scrolled into view and selected.
        /// </summary>
        private void OnBookIdDoubleClick(object c, MouseButtonEventArgs e) {
            if (int.TryParse((c as TextBox).Text, out var result)) {
                BookRow book = GetViewModel().Common.Items?.FirstOrDefault((BookRow item) => item.BookId == result);
                if (book != null) {
                    commonDG.ScrollIntoView(book);
                    commonDG.SelectedItem = book;
                }
            }
        }

        /// <summary>
        /// The tooltip is rebuilt each time it opens, so it shows the current time filter.
        /// </summary>
        private void OnInpxToolTipOpening(object c, ToolTipEventArgs e) {
            (c as MenuItem).ToolTip = StringResolver.Get(524461250 ^ 524463836) + GetViewModel().Common.FormatTimeFilter() + StringResolver.Get(unchecked(970134272 + 2009123606) ^ -1315711930);
        }

        private void ShowAbout(object c, RoutedEventArgs e) {
            About about = new() {
                Owner = Application.Current.MainWindow
            };
            about.ShowDialog();
        }
    }
}

/*
 * Lets the user reorder and delete the rows of a PriorityList and then writes their order back as
 * priorities. SetDocument must be called before the window loads: Loaded runs Reload, which builds
 * the rows from the document, binds them to the grid and reselects the rows whose series are in
 * InitialSelection. The commands and the key handlers all reorder or remove rows in the shared
 * Items collection, and every change renumbers the rows. On OK each series still in the list gets
 * its position as its priority, series that were removed get priority 0 and leave the document,
 * and the document is saved.
 */
using ItemRows;
using Priorities;
using SeriesModels;
using Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;




namespace FParser.View
{
    /// <summary>
    /// Логика взаимодействия для SeqManager.xaml
    /// </summary>
    public partial class SeqManager : System.Windows.Window
    {
        ///////////////////   Variables   //////////////////////
        #region
        internal IEnumerable<Series> InitialSelection;

        /// <summary>
        /// The document being edited; it is read when the rows are built and updated and saved on
        /// OK.
        /// </summary>
        private PriorityList context;

        /// <summary>
        /// Rows shown in the grid, in their current order; this order becomes the priority order on
        /// OK.
        /// </summary>
        private ObservableCollection<object> _Items;
        private RelayCommand _firstCommand;
        private RelayCommand _upCommand;
        private RelayCommand _downCommand;
        private RelayCommand _lastCommand;
        private RelayCommand _deleteCommand;

        #endregion
        ///////////////////////////////////////////////////////

        ///////////////////   Properties   //////////////////////
        #region
        internal PriorityList GetDocument() => context;
        internal void SetDocument(PriorityList value) => context = value;
        public ObservableCollection<object> Items { get => _Items; set => _Items = value; }


        public RelayCommand firstCommand { get => _firstCommand; set => _firstCommand = value; }
        public RelayCommand upCommand { get => _upCommand; set => _upCommand = value; }
        public RelayCommand downCommand { get => _downCommand; set => _downCommand = value; }
        public RelayCommand lastCommand { get => _lastCommand; set => _lastCommand = value; }
        public RelayCommand deleteCommand { get => _deleteCommand; set => _deleteCommand = value; }
        #endregion
        ///////////////////////////////////////////////////////

        ///////////////////   Get//Set   //////////////////////
        #region
        #endregion
        ///////////////////////////////////////////////////////

        ///////////////////   Events   //////////////////////
        #region
        #endregion
        ///////////////////////////////////////////////////////

        ///////////////////   Method   //////////////////////
        #region
        ///////////////////////////////////////////////////////

        ///////////////////   Constructor   //////////////////////
        #region
        public SeqManager()
        {
            // The commands are created before InitializeComponent, so they already exist when the
            // markup is loaded.
            DefineCommands();
            InitializeComponent();
            // True while Space is held down, which turns the arrow keys into move keys; both key
            // handlers capture this local.
            bool UpArrowWasPressed = false;
            this.PreviewKeyDown += new KeyEventHandler((s, e) =>
            {

                if (e.Key == Key.Escape)
                {
                    this.Close();

                };
                if (e.Key == Key.Delete)
                {

                    delete();
                };
                if (e.Key == Key.Home)
                {
                    upAll();
                };
                if (e.Key == Key.End)
                {
                    downAll();
                };
                if (e.Key == Key.Space)
                {
                    UpArrowWasPressed = true;
                };
                if (e.Key == Key.Up && UpArrowWasPressed)
                {
                    moveUp();
                };
                if (e.Key == Key.Down && UpArrowWasPressed)
                {
                    moveDown();
                };
                if (e.Key == Key.Left && UpArrowWasPressed)
                {
                    upAll();
                };
                if (e.Key == Key.Right && UpArrowWasPressed)
                {
                    downAll();
                };
                // Enter accepts the dialog; marking it handled keeps the key from reaching the
                // grid.
                if (e.Key == Key.Enter)
                {
                    okButton_Click(null, null);
                    e.Handled = true;
                };
            });


            // Releasing Space ends the arrow-key move mode.
            this.PreviewKeyUp += new KeyEventHandler((s, e) =>
            {
                if (e.Key == Key.Space)
                {

                    UpArrowWasPressed = false;

                };

            });
            // Rows are built on Loaded, so the document and InitialSelection can be set after
            // construction but before the window is shown.
            this.Loaded += Reload;
        }

        #endregion
        ///////////////////////////////////////////////////////

        ///////////////////   Commands   //////////////////////
        #region

        private bool CanExecute()=> dgrid?.SelectedItems.Count > 0;
        /// <summary>
        /// The neighbour test that keeps a block of selected rows together while it moves.
        /// </summary>
        private bool IsSelected(object item) => item != null && dgrid.SelectedItems.Contains(item);
        /// <summary>
        /// Repeats single steps until a pass moves nothing. With rows A,B,C,D and C,D selected, the
        /// passes give A,C,D,B, then C,D,A,B, and the third pass moves nothing.
        /// </summary>
        void upAll()
        {
            while (moveUp());

        }
        private bool moveUp()
        {
            int count = 0;

            // Each pass moves every selected row at most one place up, the top rows first, whatever
            // order they were selected in; a row whose upper neighbour is also selected stays put,
            // so a selected block keeps its internal order.
            IEnumerator a = dgrid.SelectedItems.OfType<object>().OrderBy(Items.IndexOf).GetEnumerator();
            while (a.MoveNext())
            {               
                object item = a.Current;
                int index = Items.IndexOf(item);
                object nexobj = null;
                 // The first row has no upper neighbour, so it never moves.
                 nexobj = index > 0 ? Items[index - 1] : null;
                if (nexobj != null && !IsSelected(nexobj))
                {
                    // Each move raises CollectionChanged, which renumbers all rows.
                    Items.Move(index, index - 1);
                    count++;
                    (item   as ItemRow).IsIndexChanged = true;
                    // The flag is cleared on a later dispatcher pass, so it stays set only briefly
                    // after the move.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        (item as ItemRow).IsIndexChanged = false;
                    }));
                }

            }
            // False means nothing could move, which is how upAll knows to stop.
            return count > 0;
        }
        void downAll()
        {
            while (moveDown()) ;


        }
        private bool moveDown()
        {
            int count = 0;

            // Selected rows are taken from the bottom up so the lower rows move first and open space
            // for the rows above them, mirroring moveUp.
            foreach (object item in dgrid.SelectedItems.OfType<object>().OrderByDescending(Items.IndexOf))
            {


                int index = Items.IndexOf(item);
                // The last row has no lower neighbour, so it never moves.
                object nexobj = index < Items.Count - 1 ? Items[index + 1] : null;
                if (nexobj != null && !IsSelected(nexobj))
                {
                    Items.Move(index, index + 1);
                    count++;
                    (item as ItemRow).IsIndexChanged = true;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        (item as ItemRow).IsIndexChanged = false;
                    }));


                }


            }
            return count > 0;
        }

        private void delete()
        {
            try
            {
                // The selection is copied first because removing rows also changes the grid's
                // SelectedItems while the loop runs.
                object[] items = dgrid.SelectedItems?.OfType<object>().ToArray();

                // delete from list
                if (items != null)

                    foreach (object item in items)
                    {
                        Items.Remove(item);
                    }

            }
            catch (Exception ex)
            {

            }

        }
        #endregion
        ///////////////////////////////////////////////////////

        private void DefineCommands()
        {
            // Every command can run only while at least one row is selected.
            firstCommand = new RelayCommand(() =>
            {
                upAll();

            }, () =>
            {
                return CanExecute();
            });

            upCommand = new RelayCommand(() =>
            {
                moveUp();
            }, () =>
            {
                return CanExecute();
            });


            downCommand = new RelayCommand(() =>
            {
                moveDown();

            }, () =>
            {
                return CanExecute(); ;
            });

            lastCommand = new RelayCommand(() =>
            {
                downAll();

            }, () =>
            {
                return CanExecute(); ;
            });

            deleteCommand = new RelayCommand(() =>
            {
                delete();
            }, () =>
            {
                return CanExecute();
            });



        }
        ///////////////////   Anothers   //////////////////////
        #region

        #endregion
        ///////////////////////////////////////////////////////

        private void externalLoad(object sender, RoutedEventArgs e)
        {

            // A new collection replaces any earlier one, and the handler is attached to the new
            // one.
            Items = new ObservableCollection<object>(GetDocument().BuildRows());
            this.dgrid.ItemsSource = Items;
            Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Indexes are 1-based and follow the list order: after A,B,C becomes B,A,C, B gets 1
            // and A gets 2.
            for (int i = 0; i < Items.Count; i++) 
                (Items[i] as ItemRow).index = i + 1;
            // Перерисовка
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                // Deferred until the grid has applied the change, then the selected row is
                // scrolled into view and focused.
                if (dgrid.SelectedItem != null)
                {
                    dgrid.ScrollIntoView(dgrid.SelectedItem);
                    AppUtilities.SetFocusRowItem(dgrid, dgrid.SelectedItem);

                }

            }));
        }

        private void Reload(object sender, RoutedEventArgs e)
        {        
            externalLoad(null, null);

            // if item in Selection -> Select in current Items

                // get input items
                if (InitialSelection != null)
                {
                    foreach (var inp in InitialSelection)
                    {
                        // A row matches an input series when the row's nameitem equals it.
                        dgrid.SelectedItems.Add(Items.FirstOrDefault(i=>(i as ItemRow).nameitem == inp));
                    }
                    if (dgrid.SelectedItem != null)
                    {
                        dgrid.ScrollIntoView(dgrid.SelectedItem);
                    }

                }
           
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Despite its name, this holds the series of every remaining row, in display order.
            List<Series> selectedItems = Items.Cast<ItemRow>().Select(i => i.nameitem).ToList();
            // Entries that are not in the list were deleted in the dialog. The ToList copy lets
            // Entries be changed inside the loop, and a failure on one entry is ignored so the
            // rest are still handled.
            foreach (Series item in GetDocument().Entries.Except(selectedItems).ToList())
            {
                try
                {
                    item.Priority = 0;
                    GetDocument().Entries.Remove(item);

                }
                catch (Exception ex)
                {
                }
            }
            // Priorities follow the row order from 1 up: with rows X,Y, X gets 1 and Y gets 2.
            for (int i = 0; i < selectedItems.Count; i++) { selectedItems[i].Priority = i + 1; }
            GetDocument().Save();
            this.Close();
        }
    }
    #endregion
    ///////////////////////////////////////////////////////
}

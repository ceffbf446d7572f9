/*
 * Lists archive items in a data grid and checks them against a chosen archive file or folder. Each
 * item's nullable HasArchive flag drives everything. Null means not checked, true means found,
 * false means missing. Saving and the count shown in the window take every item whose flag is not
 * false. The caller must set Items, status, info and settings before the window loads, because
 * OnLoaded and the dialogs read them. A full export hands the items to a BookExporter and shows
 * its progress in a modal FullInpx window.
 */
using Archive;
using Data2;
using BookExport;
using FParser.Model.Flibusta;
using FParser.View.Flibusta;
using InpxFormats;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using XmlElementModel;
using Base;
using StringResolver = Resources.StringResolver;

namespace FParser.View.Flibusta {
    public partial class Inp : Window {
        /// <summary>
        /// Decides which buttons are shown. The Inpx status hides the Inpx button; any other status
        /// hides the save and sync buttons.
        /// </summary>
        public InpxStatus status { get; set; }
        /// <summary>
        /// Enumerated many times: binding, counting, saving and syncing. It should be a collection
        /// that gives the same items on each pass.
        /// </summary>
        internal IEnumerable<ArchiveItem> Items;
        internal string DefaultFileName;
        private InpVersion info;
        private XmlElementBase settings;
        /// <summary>
        /// Matching ignores case, so an entry named "A.FB2" finds an item whose file name is
        /// "a.fb2".
        /// </summary>
        private SortedDictionary<string, ArchiveItem> itemsByFileName
            = new SortedDictionary<string, ArchiveItem>(StringComparer.OrdinalIgnoreCase);

        internal InpVersion GetInfo() {
            return info;
        }

        internal void SetInfo(InpVersion value) {
            info = value;
        }

        internal XmlElementBase GetSettings() {
            return settings;
        }

        internal void SetSettings(XmlElementBase value) {
            settings = value;
        }

        public Inp() {
            InitializeComponent();
            PreviewKeyDown += window_keydown;
            Loaded += OnLoaded;
        }

        private void window_keydown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }

        /// <summary>
        /// Fills the lookup from Items once.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            Title = GetInfo().ToString();
            FontSize++;
            if (status == InpxStatus.Inpx) {
                inpxButton.Visibility = Visibility.Collapsed;
            } else {
                inpsaveButton.Visibility = Visibility.Collapsed;
                syncButton.Visibility = Visibility.Collapsed;
                cancelSyncButton.Visibility = Visibility.Collapsed;
            }
            dgrid.ItemsSource = Items;
            UpdateArchiveCount();
            // If two items share a file name, only the first is stored. The later ones can never
            // be matched by a sync, so they end up false.
            foreach (var It in Items) {
                var key = It.Item.InpFileName;
                if (!itemsByFileName.ContainsKey(key)) {
                    itemsByFileName.Add(key, It);
                }
            }
        }

        /// <summary>
        /// Matching runs on a worker task. IsSyncWork lets bindings show that work is in progress
        /// until the Dispatcher callback clears it.
        /// </summary>
        private void sync(string zip, bool iszip) {
            IsSyncWork = true;
            Task.Factory.StartNew(() => {
                try {
                    // An archive entry matches on its bare file name. The matched item's
                    // CustomFolder becomes the archive's name. When the entry sits in a subfolder,
                    // a separator and that subfolder path are added, with leading and trailing
                    // slashes removed.
                    if (iszip) {
                        using var archive = WelviZa.Archives.Archive.Open(zip, FileAccess.Read);
                        var temp = archive.EntryInfoFiles
                        .Select(en => en.FilePath).ToList();

                        string nzip = AppUtilities.GetFileName(zip);
                        foreach (var s in temp) {
                            ArchiveItem k;
                            if (itemsByFileName.TryGetValue(AppUtilities.GetFileName(s), out k)) {
                                k.HasArchive = true;
                                k.Item.CustomFolder = nzip;
                                string tail = AppUtilities.GetDirectoryName(s);
                                if (!string.IsNullOrWhiteSpace(tail)) {
                                    k.Item.CustomFolder += StringResolver.Resolve(1622201535 ^ 1622201785) + tail.Trim(new char[] { '\\', '/' });
                                }
                            }
                        }

                    } else {
                        // Only files directly in the chosen folder are checked, not subfolders,
                        // and CustomFolder is left as it was.
                        foreach (var file in Directory.GetFiles(zip)) {
                            var t = Path.GetFileName(file);
                            ArchiveItem k;
                            if (itemsByFileName.TryGetValue(t, out k)) {
                                k.HasArchive = true;
                            }
                        }
                    }
                    // Items not matched in this pass become false. Items left true by an earlier
                    // sync stay true, because only null is replaced.
                    foreach (var it in Items) {
                        if (it.HasArchive == null) {
                            it.HasArchive = false;
                        }
                    }
                } catch (Exception exc) {
                    MessageBox.Show(StringResolver.Resolve(738563782 ^ 738572174) + exc.Message, StringResolver.Resolve(492003562 ^ 491995488));
                }
                // The dependency properties and the grid belong to the UI thread, so the final
                // update is sent back through the Dispatcher. This runs even after an exception.
                Dispatcher.BeginInvoke(new Action(() => {
                    IsSyncWork = false;
                    IsSync = true;
                    UpdateArchiveCount();
                    dgrid.Items.Refresh();
                }));
            });
        }

        /// <summary>
        /// Remembers the chosen folder in settings for the next dialog. It then writes one built
        /// line per item not marked false. Before any sync, all items are null, so every item is
        /// written.
        /// </summary>
        private void SaveInpx(object sender, RoutedEventArgs e) {
            var fd = new Microsoft.Win32.SaveFileDialog();
            fd.DefaultExt = StringResolver.Resolve(~1614915080 ^ -1614916697);
            fd.Title = StringResolver.Resolve(-659176211 ^ -659173547);
            fd.InitialDirectory = GetSettings().GetStringElement(StringResolver.Resolve(-1578481713 ^ -1578480597));
            fd.FileName = DefaultFileName + StringResolver.Resolve(9815970 ^ 9817586);
            fd.Filter = StringResolver.Resolve(1083122843 ^ 1083125615);
            var Result = fd.ShowDialog();
            if (Result.Value) {
                GetSettings().Set(StringResolver.Resolve(-2067615322 ^ -2067613118), Path.GetDirectoryName(fd.FileName));
                var stw = Stopwatch.StartNew();

                StreamWriter sw = null;
                try {
                    sw = File.CreateText(fd.FileName);
                    foreach (var it in Items) {
                        if (it.HasArchive != false) {
                            sw.WriteLine(it.Item.BuildInpLine(StringResolver.Resolve(-981185855 ^ -981186829)));
                        }
                    }
                } catch (Exception exc) {
                    MessageBox.Show(StringResolver.Resolve(685477708 ^ 685474672) + exc.Message, StringResolver.Resolve(-1888367993 ^ -1888369123));
                } finally {
                    if (sw != null) {
                        sw.Close();
                    }
                }
                stw.Stop();
                // The elapsed time is shown in seconds. For example, 1534 ms becomes 1.534 before
                // it is formatted.
                time.Text = (stw.ElapsedMilliseconds / 1000d).ToString(StringResolver.Resolve(-1555851203 ^ -630163257 ^ 2033445938)) + StringResolver.Resolve(892869769 ^ 892866649);
            }
        }

        /// <summary>
        /// Same selection rule as SaveInpx, but each line is just the item's file name.
        /// </summary>
        private void SaveInp(object sender, RoutedEventArgs e) {
            var fd = new Microsoft.Win32.SaveFileDialog();
            fd.DefaultExt = StringResolver.Resolve(unchecked(659667109 + -225805492) ^ 433864493);
            fd.Title = StringResolver.Resolve(-1697529519 ^ -1697526343);
            fd.InitialDirectory = GetSettings().GetStringElement(StringResolver.Resolve(1644458604 << 1 ^ -1006048830));
            fd.FileName = DefaultFileName + StringResolver.Resolve(-1554557313 ^ -1554556253);
            fd.Filter = StringResolver.Resolve(139141425 >> 2 ^ 34784608);
            var Result = fd.ShowDialog();
            if (Result.Value) {
                GetSettings().Set(StringResolver.Resolve(1644458604 << 1 ^ -1006048830), Path.GetDirectoryName(fd.FileName));
                StreamWriter sw = null;
                try {
                    sw = File.CreateText(fd.FileName);
                    foreach (var it in Items) {
                        if (it.HasArchive != false) {
                            sw.WriteLine(it.Item.InpFileName);
                        }
                    }
                } catch (Exception exc) {
                    MessageBox.Show(StringResolver.Resolve(-1290691022 ^ -1290694130) + exc.Message, StringResolver.Resolve(952924774 << 5 ^ 428818522));
                } finally {
                    if (sw != null) {
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Syncs against one archive file. The file's folder is stored in settings as the next
        /// starting point.
        /// </summary>
        private void OnSyncFile(object sender, RoutedEventArgs e) {
            var dlg = new Microsoft.Win32.OpenFileDialog {
                Title = StringResolver.Resolve(unchecked(473107326 - -1900415067) ^ -1921442117),
                Filter = StringResolver.Resolve(~271524359 ^ -271527826),
                InitialDirectory = GetSettings().GetStringElement(StringResolver.Resolve(384766514 ^ 384770026))
            };
            if (dlg.ShowDialog().Value) {
                GetSettings().Set(StringResolver.Resolve(149045815 ^ 149049327), Path.GetDirectoryName(dlg.FileName));
                sync(dlg.FileName, true);
            }
        }

        /// <summary>
        /// Syncs against a plain folder, so entries get no CustomFolder.
        /// </summary>
        private void OnSyncDirectory(object sender, RoutedEventArgs e) {
            var Dlg = new System.Windows.Forms.FolderBrowserDialog();
            Dlg.Description = StringResolver.Resolve(-343413860 ^ -343415178);
            Dlg.SelectedPath = GetSettings().GetStringElement(StringResolver.Resolve(-1700523862 ^ -1700520590));
            if (Dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                GetSettings().Set(StringResolver.Resolve(-887788436 ^ -887791180), Dlg.SelectedPath);
                sync(Dlg.SelectedPath, false);
            }
        }

        /// <summary>
        /// Putting every flag back to null undoes the sync. The count then equals the full item
        /// total, and saves include everything again.
        /// </summary>
        private void OnCancelSync(object sender, RoutedEventArgs e) {
            foreach (var It in Items) {
                It.HasArchive = null;
            }
            IsSync = false;
            UpdateArchiveCount();
        }

        /// <summary>
        /// Counts null and true items together. For example, 10 items with 3 marked false gives 7.
        /// </summary>
        private void UpdateArchiveCount() {
            HasArchive = Items.Count(it => it.HasArchive != false);
        }

        /// <summary>
        /// Bindable flag that is true once a sync or export has run. OnCancelSync clears it.
        /// </summary>
        public bool IsSync {
            get { return (bool)GetValue(IsSyncProperty); }
            set { SetValue(IsSyncProperty, value); }
        }
        public static readonly DependencyProperty IsSyncProperty =
            DependencyProperty.Register(StringResolver.Resolve(519608075 ^ 519608731), typeof(bool), typeof(Inp), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Window-level count of included items, separate from each item's own nullable flag.
        /// </summary>
        public int HasArchive {
            get { return (int)GetValue(HasArchiveProperty); }
            set { SetValue(HasArchiveProperty, value); }
        }
        public static readonly DependencyProperty HasArchiveProperty =
            DependencyProperty.Register(StringResolver.Resolve(-1496029106 ^ -1496029458), typeof(int), typeof(Inp), new PropertyMetadata(default(int)));

        /// <summary>
        /// True only while the sync task is running.
        /// </summary>
        public bool IsSyncWork {
            get { return (bool)GetValue(IsSyncWorkProperty); }
            set { SetValue(IsSyncWorkProperty, value); }
        }
        public static readonly DependencyProperty IsSyncWorkProperty =
            DependencyProperty.Register(StringResolver.Resolve(2087410894 << 5 ^ -1922328712), typeof(bool), typeof(Inp), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Replaces the grid's default sorting with a primary sort on the clicked column and a
        /// secondary sort in the same direction.
        /// </summary>
        private void my_Sorting(object sender, DataGridSortingEventArgs e) {
            var view = CollectionViewSource.GetDefaultView(dgrid.ItemsSource);
            view.SortDescriptions.Clear();
            ListSortDirection SortD;
            if (e.Column.SortDirection == null) {
                SortD = ListSortDirection.Ascending;
            } else {
                // With Ascending as 0 and Descending as 1, (0+1)%2 gives Descending and (1+1)%2
                // gives Ascending. So each click flips the direction, and a column never sorted
                // before starts ascending.
                SortD = (ListSortDirection)(((int)e.Column.SortDirection + 1) % 2);
            }
            view.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, SortD));
            view.SortDescriptions.Add(new SortDescription(StringResolver.Resolve(1919172036 ^ 1919169490), SortD));

            // The column's own direction is set by hand, and the event is marked handled, so the
            // grid does not apply its own sort as well.
            e.Column.SortDirection = new ListSortDirection?(SortD);
            e.Handled = true;
        }

        private void OnClose(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Asks for an output folder, then builds a BookExporter over the current info and items.
        /// </summary>
        private void fullInpClick(object sender, RoutedEventArgs e) {

            var Dlg = new System.Windows.Forms.FolderBrowserDialog();
            Dlg.Description = StringResolver.Resolve(1800311066 ^ 1800314096);
            Dlg.SelectedPath = GetSettings().GetStringElement(StringResolver.Resolve(~1552830707 ^ -1552833836));
            if (Dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            GetSettings().Set(StringResolver.Resolve(-1925731827 ^ -1925732395), Dlg.SelectedPath);
            var exporter = new BookExporter(GetInfo(), Items, Dlg.SelectedPath);
            var vm = new FullInpx {
                DataContext = exporter
            };
            // Export starts on a worker task before the modal progress window opens. ShowDialog
            // blocks here until that window closes.
            Task.Factory.StartNew(() => exporter.Export());
            vm.Owner = this;
            vm.ShowDialog();
            // Runs after the progress window closes, whether the export finished or was cancelled.
            // It refreshes the count and grid so changes made to items during the export are
            // shown.
            IsSync = true;
            UpdateArchiveCount();
            dgrid.Items.Refresh();
        }
    }
}

/*
 * Matches the book records listed in an inpx package against the entries actually present in the
 * zip archives of a catalog folder. prepare checks both paths, then runs readInps and readCatalogs
 * at the same time: readInps parses each .inp into InpItem lists and queues every newly seen
 * archive name in catalogsList, while readCatalogs takes names off that queue and lists each
 * archive's entries. When both are done, sync links items to entries, fills Items and catalogsDict
 * and reports totals. save then writes back only the records whose books were found. addMsg must
 * be set before prepare, because every stage reports through it.
 */
using ICSharpCode.SharpZipLib.Zip;
using WelviZa.Archives;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WelviZa.Cleaner
{
    public class Sync : INotifyPropertyChanged
    {
        private string _inpx;
        private string _catalog;

        public Dispatcher dispatcher;
        public Action<ProgressMsg> addMsg;

        public string Inpx { get => _inpx; set => _inpx = value; }
        public string Catalog { get => _catalog; set => _catalog = value; }

        private ProgressMsg progressCatalog = null;
        private ProgressMsg progressInp = null;
        private ProgressMsg progressBook = null;

        /// <summary>
        /// Shared queue between the two readers: readInps appends under a lock on the list, and
        /// readCatalogs removes index 0 under the same lock.
        /// </summary>
        private List<string> catalogsList { get; set; } = new List<string>();   // перечень каталогов

        public List<InpItem> Items { get; set; } = new List<InpItem>();

        /// <summary>
        /// Keyed by inp entry name; each list holds that entry's parsed items in file order.
        /// </summary>
        public Dictionary<string, List<InpItem>> entriesDict { get; set; } = new Dictionary<string, List<InpItem>>();

        /// <summary>
        /// Archive name, then entry name, to that entry's sizes. readCatalogs fills it, and sync
        /// empties it after copying it into catalogsDict.
        /// </summary>
        private Dictionary<string, Dictionary<string, ZipEntryInfo>> entriesInArchive = new Dictionary<string, Dictionary<string, ZipEntryInfo>>();

        private int _timer;
        public int Timer { get => _timer; set { _timer = value; FirePropertyChanged(nameof(Timer)); } }

        private int _notFound;
        public int notFound { get => _notFound; set { _notFound = value; FirePropertyChanged(nameof(notFound)); } }

        /// <summary>
        /// Archive name to the list of its entries. Unlike entriesInArchive, it is kept after sync.
        /// </summary>
        public Dictionary<string, List<ZipEntryInfo>> catalogsDict = new Dictionary<string, List<ZipEntryInfo>>();


        public Sync(string inpx, string catalog, Dispatcher disp)
        {
            Inpx = inpx;
            Catalog = catalog;
            dispatcher = disp;
        }

        /// <summary>
        /// Returns null rather than a task when the catalog folder or the inpx file exists neither
        /// as given nor under the current directory, so callers must check for null. Otherwise the
        /// task yields false when no archive entries were read, or when reading the inpx failed or
        /// was cancelled. It yields true after sync has run.
        /// </summary>
        public Task<bool> prepare()
        {

            string current = System.IO.Directory.GetCurrentDirectory();
            bool error = false;

            if (!Directory.Exists(Catalog) && !Directory.Exists(current + @"\" + Catalog))
            {
                addMsg(new ProgressMsg("Error") { error = "Катлог: " + Catalog + " - не найден!" });
                error = true;
            }

            if (!File.Exists(Inpx) && !File.Exists(current + @"\" + Inpx))
            {
                addMsg(new ProgressMsg("Error") { error = "Описаний inpx: " + Inpx + " - не найден!" });
                error = true;
            }

            if (error)
            {
                return null;
            }

            ///////////////////////////////////
            //   Объявляем переменные
            ///////////////////////////////////

            progressCatalog = progressInp = progressBook = null;
            // Resets the per-run dictionaries and the queue before the readers start filling them.
            entriesDict.Clear();
            entriesInArchive.Clear();
            catalogsList.Clear();

            Task readBooks = Task.Factory.StartNew(() => readInps(Inpx));
            Thread.Sleep(100);
            Task readDynamicBooks = Task.Factory.StartNew(() => readCatalogs());


            return Task<bool>.Factory.StartNew(() =>
            {
                Task.WaitAll(new Task[] { readBooks, readDynamicBooks });

                int books = 0; // количество книг в каталогах

                // Counts entries across all archives that were read, not the records in the inpx.
                foreach (Dictionary<string, ZipEntryInfo> edict in entriesInArchive.Values)
                {
                    books += edict.Values.Count;
                }

                if (books == 0)
                {
                    addMsg(new ProgressMsg("Error") { error = "В выбронном каталоге книг не найдено" });
                    return false;
                }

                // HasError comes from readInps, either from a read failure or from the user
                // cancelling at the bad-records prompt.
                if (progressInp.HasError)
                {
                    return false;
                }

                sync(); // синхронизация списка из описаний и списка в каталоге

                catalogsList.Clear();

                return true;
            });

        }

        /// <summary>
        /// Polls catalogsList every millisecond. It keeps looping while readInps has not yet
        /// created its progress entry, is still running, or has left names in the queue, so names
        /// queued at the very end are still read.
        /// </summary>
        public void readCatalogs()
        {

            progressCatalog = new ProgressMsg("Чтение архивов");
            addMsg(progressCatalog);
            progressCatalog.IsRunning = true;
            progressCatalog.progress = 0;

            Stopwatch sw = Stopwatch.StartNew();

            while (progressInp == null || progressInp.IsRunning || catalogsList.Count > 0)
            {
                Thread.Sleep(1);

                if (catalogsList.Count == 0)
                {
                    continue;
                }

                string catalogname = catalogsList[0];
                string filename = Catalog + @"\" + catalogname;
                lock (catalogsList)
                {
                    catalogsList.RemoveAt(0);
                }

                // An archive missing from Catalog gets no entriesInArchive entry, so sync counts
                // every record that points to it as not found.
                if (File.Exists(filename))
                {
                    Dictionary<string, ZipEntryInfo> currdict = new Dictionary<string, ZipEntryInfo>();
                    ZipFile archive = null;
                    try
                    {
                        archive = new ZipFile(filename);
                    }
                    catch
                    {
                        // An archive that cannot be opened is skipped in the same way.
                        continue;
                    }

                    foreach (ZipEntry entry in archive.OfType<ZipEntry>().ToList())
                    {

                        ZipEntryInfo zentry = new ZipEntryInfo() { file = entry.Name, arcsize = entry.CompressedSize, fullsize = entry.Size };
                        // A second entry of the same name in one archive takes the first one's place.
                        currdict[entry.Name] = zentry;
                    }

                    archive.Close();

                    entriesInArchive[catalogname] = currdict;

                    // Progress grows by the number of entries read, not by the number of archives.
                    progressCatalog.progress += currdict.Values.Count;
                    continue;
                }
            }

            sw.Stop();
            progressCatalog.message = "Чтение завершено успешно";
            progressCatalog.IsRunning = false;
            progressCatalog.IsOk = true;
            progressCatalog.Timer = sw.ElapsedMilliseconds;


        }

        /// <summary>
        /// Loads every entry of the inpx through getInpList and parses it line by line into
        /// entriesDict. Each line that fails or gives a record that is not ok counts as bad, and
        /// each ok record counts as good.
        /// </summary>
        public void readInps(string inpx)
        {

            // It is running before the archive reader can see it, so that reader waits for it.
            progressInp = new ProgressMsg("Чтение файла inpx") { IsRunning = true };
            addMsg(progressInp);
            progressInp.IsRunning = true;

            Stopwatch sw = Stopwatch.StartNew();
            List<InpData> inpList = Sync.getInpList(Inpx, out string error);

            int bad=0;
            int good=0;

            if (inpList == null)
            {
                progressInp.HasError = true;
                progressInp.error = error;
                progressInp.message = "Ошибка чтения файла!";
            }
            else
            {
                SortedSet<string> calogs = new SortedSet<string>();

                
                progressInp.progress = 0;


                foreach (InpData inpdata in inpList)
                {
                    StringReader sr = new StringReader(inpdata.data);
                    List<InpItem> inpDict = new List<InpItem>();
                    entriesDict.Add(inpdata.Name, inpDict);
                    // Default archive for 15-field records, e.g. entry "d.inp" gives "d.zip";
                    // 17-field records carry their own archive name instead.
                    string catalogName = Path.GetFileNameWithoutExtension(inpdata.Name) + ".zip";
                    int inpLineCount = 0;

                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        InpItem item = null;
                        try
                        {
                            item = new InpItem(line, catalogName);
                        }
                        catch
                        {
                            bad++;
                            continue;
                        }
                        if (item.isok)
                        {
                            // The sorted set remembers names already seen, so each archive is
                            // queued once, in the order it first appears.
                            if (!calogs.Contains(item.catalog))
                            {
                                calogs.Add(item.catalog);
                                lock (catalogsList)
                                {
                                    catalogsList.Add(item.catalog);
                                }
                            }
                            inpDict.Add(item);

                            inpLineCount++;
                            good++;


                        }
                        else
                        {
                            bad++;
                        }
                    }
                    // Progress counts only good records; sync later compares it with the not-found
                    // total.
                    progressInp.progress += inpLineCount;
                }

                progressInp.message = "Файл успешно прочитан";
                progressInp.IsOk = true;
            }

            sw.Stop();
            progressInp.Timer = sw.ElapsedMilliseconds;

            // Cleared after the last name is queued, which lets readCatalogs stop once the queue
            // is empty.
            progressInp.IsRunning = false;

            // Asks only when bad records outnumber good ones, e.g. 600 bad against 400 good.
            // Cancel, the default button, sets HasError so that prepare returns false.
            if (bad > good)
            {
                if (MessageBox.Show("Файл содержит слишком много неверных записей, чтение может быть некорректным." +
                    "\nПродолжить?", "Ошибка!", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                {
                    progressInp.HasError = true;
                    progressInp.error = "Некорректный файл описаний (для 2 версии lib.rus.ec). \nВыберете файл версии 1. или 3.0";
                }
            }
            
        }

        /// <summary>
        /// For each item, looks up its archive and then its file name. A hit adds the item to
        /// Items, sets HasBook and zipinfo, and registers the item on the entry through extlinkAdd.
        /// A miss at either step counts toward notFound and progressBook.progress.
        /// </summary>
        public void sync()
        {
            Stopwatch sw = Stopwatch.StartNew();

            progressBook = new ProgressMsg("Объединение данных")
            {
                progress = 0,
                IsRunning = true
            };
            addMsg(progressBook);

            int extList = 0;

            foreach (string inpName in entriesDict.Keys)
            {
                List<InpItem> list = entriesDict[inpName];
                
                int nf = 0;

                foreach (InpItem item in list)
                {

                    if (entriesInArchive.TryGetValue(item.catalog, out Dictionary<string, ZipEntryInfo> currentCatalog))
                    {
                        if (currentCatalog.TryGetValue(item.file, out ZipEntryInfo ezi))
                        {
                            Items.Add(item);

                            // Counts matches whose entry already had something in extList when the
                            // item was matched.
                            if (ezi.extList.Count > 0)
                            {
                                extList++;
                            }

                            item.HasBook = true;
                            item.zipinfo = ezi;
                            ezi.extlinkAdd(item);
                        }
                        else
                        {
                            nf++;
                        }
                    }
                    else
                    {
                        nf++;
                    }
                }

                if (nf > 0)
                {
                    progressBook.progress += nf;

                    notFound += nf;
                }
                
            }

            // получить список архивов, состоящих в файле

            int ordbooks = 0;
            foreach (KeyValuePair<string, Dictionary<string, ZipEntryInfo>> catalog in entriesInArchive)
            {
                catalogsDict.Add(catalog.Key, catalog.Value.Values.ToList());

                foreach (ZipEntryInfo ze in catalog.Value.Values)
                {
                    // Counts entries whose extList is still empty once matching is done.
                    if (ze.extList.Count == 0)
                    {
                        ordbooks++;
                    }
                }

            }

            entriesInArchive.Clear();

            sw.Stop();
            progressBook.IsRunning = false;
            progressBook.Timer = sw.ElapsedMilliseconds;

            // Found books are good records minus not-found ones, e.g. 1000 read and 40 missing
            // reports 960.
            if (progressInp.progress - progressBook.progress > 0)
            {
                addMsg(new ProgressMsg("Найдено книг") { progress = progressInp.progress - progressBook.progress });
            }

            if (extList > 0)
            {
                addMsg(new ProgressMsg("в хранилище есть файлы, которых нет в категориях библиотеки") { progress = -extList });
            }

            if (ordbooks > 0)
            {
                addMsg(new ProgressMsg("есть книги, которые нельзя распределить по каталогам") { progress = ordbooks });
            }
        }


        /// <summary>
        /// Rewrites the inpx so that each .inp keeps only the records whose books were found. Its
        /// other entries stay as they are. Returns null, or the error's text.
        /// </summary>
        public string save()
        {
            try
            {
                using var zip = Ionic.Zip.ZipFile.Read(Inpx);
                foreach (var inp in entriesDict.Where(e => e.Key.EndsWith(".inp", StringComparison.OrdinalIgnoreCase)))
                {
                    // Each kept line ends with CRLF, and the text is written as UTF-8 without a
                    // byte order mark. An .inp with no found books becomes an empty entry.
                    zip.UpdateEntry(inp.Key, string.Concat(inp.Value.Where(it => it.HasBook).Select(it => it.line + "\r\n")), new UTF8Encoding(false));
                }
                zip.Save();
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }


        #region

        /// <summary>
        /// Keeps only items with HasBook set. The list is replaced, not changed in place, so
        /// anything holding the old reference still sees the old list.
        /// </summary>
        public void reCalcAfterDelete()
        {
            Items = new List<InpItem>(Items.Where(inp => inp.HasBook));
        }

        #endregion


        /// <summary>
        /// Opens the package with PackageReader and reads each entry fully as text into an InpData.
        /// When the package cannot be opened, it returns null and puts the message in error.
        /// </summary>
        public static List<InpData> getInpList(string inpx, out string error)
        {
            List<InpData> inpList = new List<InpData>();
            Stopwatch sw = Stopwatch.StartNew();

            error = null;

            PackageReader zz;
            try
            {
                // Clears the file's read-only flag before the package is opened.
                FileInfo info = new FileInfo(inpx) { IsReadOnly = false };
                zz = new PackageReader(info.FullName);
                if (!zz.IsOk) throw new Exception(zz.Error);
            }
            catch(Exception ex)
            {
                error = ex.Message;
                return null;
            }

            foreach (string name in zz.GetEntryNames())
            {
                Stream st = zz.OpenEntry(name);
                // Entries for which OpenEntry gives null are left out of the result.
                if (st != null)
                {
                    StreamReader sr = new StreamReader(st);
                    string data;
                    data = sr.ReadToEnd();
                    sr.Close();

                    InpData ind = new InpData() { data = data, Name = name, len = data.Length };
                    inpList.Add(ind);
                }

                
            }

            zz.ReleaseArchive();

            return inpList;
        }

        #region


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so setting Timer or notFound never fails
        /// because of a subscriber.
        /// </summary>
        private void FirePropertyChanged(string p)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
            }
            catch { }
        }
        #endregion
    }
}

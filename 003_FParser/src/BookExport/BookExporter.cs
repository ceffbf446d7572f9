/*
 * Builds an index archive for a book collection by matching known book records against files found
 * under a root folder, on disk or inside archives. Export is the entry point: it loads a name
 * lookup from Items and resets per-book fields, then, depending on the mode, either scans the
 * top-level archives (ScanArchives) or walks the folder tree recursively (ScanFolder). Both paths
 * send the names they find through MatchBooks, which removes each matched book from the lookup so
 * it can match only once. Matches are recorded as groups by AddGroup, and WriteIndex then
 * serializes the groups into an in-memory archive and saves it under the root. Progress is
 * reported through property setters that raise change notifications, and cancelRequested is
 * checked between steps.
 */
using FParser;
using FlibustaConfig;
using Resources;
using FileOptions;
using Archive;
using PageGroups;
using Converters;
using Base;
using ZipArchive = WelviZa.Archives.Archive;
using InpxFormats;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
#pragma warning disable
namespace BookExport
{
    class BookExporter : BaseNotify {
        /// <summary>
        /// Keyed by each book's InpFileName. Entries are removed as they are matched, so after a
        /// scan it holds only the books never found.
        /// </summary>
        Dictionary<string, ArchiveItem> booksByName = new Dictionary<string, ArchiveItem>();
        InpVersion mode;
        public InpVersion GetMode() {
            return mode;
        }
        public void SetMode(InpVersion value) {
            mode = value;
        }
        /// <summary>
        /// When true, MatchBooks compares names only up to their first dot. Export sets this from
        /// the first book's file state.
        /// </summary>
        bool stripExtensions;
        public bool GetStripExtensions() {
            return stripExtensions;
        }
        public void SetStripExtensions(bool value) {
            stripExtensions = value;
        }
        public string typestring { get { return GetMode().ToString(); } }
        string rootPath;
        public string GetRootPath() {
            return rootPath;
        }
        public void SetRootPath(string value) {
            rootPath = value;
        }
        /// <summary>
        /// Checked by both scans and by WriteIndex. Setting it stops a scan at its next check, and
        /// it makes WriteIndex throw into its own catch.
        /// </summary>
        bool cancelRequested;
        internal bool GetCancelRequested() {
            return cancelRequested;
        }
        internal void SetCancelRequested(bool value) {
            cancelRequested = value;
        }
        Action onCompleted;
        internal Action GetOnCompleted() {
            return onCompleted;
        }
        internal void SetOnCompleted(Action value) {
            onCompleted = value;
        }
        List<PageGroup> groupList = new List<PageGroup>();
        List<PageGroup> GroupList {
            get { return groupList; }
            set { groupList = value;  }
        }
        /// <summary>
        /// Maps each output entry name to its books and is enumerated in key order by WriteIndex.
        /// Add throws if two sources produce the same output name.
        /// </summary>
        SortedDictionary<string, PageGroup> groups = new SortedDictionary<string, PageGroup>();
        SortedDictionary<string, PageGroup> Groups {
            get { return groups; }
            set { groups = value;  }
        }
        /// <summary>
        /// Holds display paths of files that had no matching book. MissedBooks mirrors its count
        /// after each MatchBooks call.
        /// </summary>
        List<string> missedNames = new List<string>();
        public List<string> GetMissedNames() {
            return missedNames;
        }
        public void SetMissedNames(List<string> value) {
            missedNames = value;
        }
        IEnumerable<ArchiveItem> Items;
        public BookExporter() { }
        /// <summary>
        /// The items are only stored here. They are first enumerated when Export runs.
        /// </summary>
        internal BookExporter(InpVersion typePublication, IEnumerable<ArchiveItem> items, string folder):this() {
            SetMode(typePublication);
            Items = items;
            SetRootPath(folder);
        }
        /// <summary>
        /// Called once at the end of Export whatever the mode or cancel state, after WriteIndex (if
        /// it ran) has already cleared IsUpdating.
        /// </summary>
        void OperationCompleted() {
            IsUpdating = false;
            GetOnCompleted()?.Invoke();
        }
        Stopwatch stopwatch;
        internal string LogPath;
        internal string OutputFolder;
        internal void Export() {
            Stopwatch sw = Stopwatch.StartNew();
            stopwatch = Stopwatch.StartNew(); 
            StatusMessage = StringResolver.Get(4202);
            IsUpdating = true;
            // Clears the archive flag, title and custom names on every book, so only books matched
            // in this run carry the values MatchBooks sets.
            foreach (ArchiveItem book in this.Items) {
                try {
                    // Add throws on a duplicate InpFileName. The exception is swallowed, so the
                    // first book keeps the key and later duplicates can never be matched, although
                    // their fields are still reset.
                    booksByName.Add(book.Item.InpFileName, book);
                }catch(Exception) { }
                book.HasArchive = new bool?(false);
                book.Title = null;
                book.Item.SetCustomFileName(null);
                book.Item.CustomFolder = null;
            }
            if (booksByName.Count() > 0) {
                // The file state of the first enumerated entry decides extension stripping for all
                // books.
                SetStripExtensions(booksByName.First().Value.Item.Context.mark.File.State == FileState.Zipped);
            }
            sw.Stop();
            StatusMessage = StringResolver.Get(4248);
            // Only these two modes start a scan. For any other mode only OperationCompleted runs.
            if (GetMode() == InpVersion.Folder) {
                ScanArchives(GetRootPath());
            }
            if (GetMode() == InpVersion.Inp17) {
                ScanFolder(GetRootPath());
            }
            OperationCompleted();
        }
        /// <summary>
        /// Treats each top-level file matching the resolved search pattern as an archive whose
        /// entry paths are the names to match. An exception on one file is swallowed so the
        /// remaining files are still processed.
        /// </summary>
        private void ScanArchives(string folder) {
            foreach (string file in Directory.GetFiles(folder, StringResolver.Get(4302), SearchOption.TopDirectoryOnly).ToList()) {
                try {
                    // Returning here also skips WriteIndex, so a cancelled scan writes no index.
                    if (GetCancelRequested()) return;
                    // Gives the path relative to the root without a leading separator, for example
                    // root "C:\lib" and file "C:\lib\a" give "a".
                    string inpFileName = file.Substring(GetRootPath().Length + 1);
                    var lines = ReadArchiveEntries(file);
                    var books = MatchBooks(lines, true, inpFileName);
                    AddGroup(true, file, books);
                }
                catch (Exception) {
                }
            }
            WriteIndex();
        }

        /// <summary>
        /// Recurses depth-first, matching the plain files of each folder and then the folder groups
        /// inside any of those files that could not be matched directly.
        /// </summary>
        void ScanFolder(string folder) {
            if (GetCancelRequested()) return;
            string name = AppUtilities.GetFileName(folder);
            // The output folder is the root joined with this name, so skipping it keeps the scan
            // away from its own output.
            if (name == SettingsStore.GetRootElementName()) { return; }
            if (name==SettingsStore.GetDataFileName()) { return; }
            // This is empty for the root itself and begins with a separator for subfolders.
            string relativeFileName = folder.Substring(GetRootPath().Length);
            var isroot=string.Compare(GetRootPath(), folder) == 0;
            var files = Directory.GetFiles(folder).ToList();
            // MatchBooks replaces the contents of files with the unmatched names, so the loop
            // below opens only files that were not themselves matched as books.
            var books = MatchBooks(files, false, relativeFileName);
            AddGroup(false, folder, books);
            foreach (var file in files) {
                foreach (var archive in ReadArchiveFolders(file)) {
                    relativeFileName = file.Substring(GetRootPath().Length+1);
                    var books1 = MatchBooks(archive.Value, true, relativeFileName);
                    // The group key is the file path, a separator and the folder key inside the
                    // archive. For the archive's top-level group the key is empty, so the name
                    // ends in a separator.
                    AddGroup(false, file + StringResolver.Get(262) + archive.Key, books1);
                }
                if (GetCancelRequested()) return;

            }
            var folders = Directory.GetDirectories(folder).ToList();
            foreach (var subfolder in folders) {
                ScanFolder(subfolder);
            }
            if (GetCancelRequested()) return;
            // Only the outermost call writes the index, once the whole tree has been scanned.
            if (isroot) {
                WriteIndex();
            }
        }
        /// <summary>
        /// Empty or null results add nothing. The group's path is relative to the root with
        /// separators trimmed, and the output name is its bare file name for archive scans or the
        /// path with separators replaced otherwise.
        /// </summary>
        void AddGroup(bool inArchive,string file, List<ArchiveItem> books) {
            if(books==null || books.Count == 0) return;
            var path = AppUtilities.TrimSeparator(file.Substring(GetRootPath().Length));
            string outPath = null;
            if (inArchive) {
                outPath = AppUtilities.GetFileName(path);
            }
            else {
                outPath = AppUtilities.TrimSeparator(path).Replace(StringResolver.Get(262), StringResolver.Get(4316));
            }
            // A name that already ends in the resolved suffix has its extension changed, and any
            // other name gets a suffix appended.
            if (outPath.EndsWith(StringResolver.Get(4322), StringComparison.OrdinalIgnoreCase)) {
                outPath = Path.ChangeExtension(outPath, StringResolver.Get(4334));
            }
            else {
                outPath += StringResolver.Get(2640);
            }
            Groups.Add(outPath, new PageGroup(path, books));
            AddedBooks += books.Count;

        }
        string time;
        public string Time {
            get { return time; }
            set { time = value; SetProperty(StringResolver.Get(4052)); }
        }
        int addedBooks;
        public int AddedBooks {
            get { return addedBooks; }
            set { addedBooks = value; SetProperty(StringResolver.Get(5354)); }
        }
        int missedBooks;
        public int MissedBooks {
            get { return missedBooks; }
            set { missedBooks = value; SetProperty(StringResolver.Get(5378)); }
        }
        /// <summary>
        /// Matches each name against booksByName. In Folder mode the whole entry path is the key,
        /// otherwise only the file name is.
        /// </summary>
        List<ArchiveItem> MatchBooks(List<string> lines, bool inArchive, string network) {
            List<ArchiveItem> items = new List<ArchiveItem>(7000);
            List<string> unMatchedFiles = new List<string>(7000);
            for (int j = 0; j < lines.Count; j++) {
                var name = lines[j];
                string bookKey = GetMode()==InpVersion.Folder? name: AppUtilities.GetFileName(name);
                if (string.IsNullOrWhiteSpace(bookKey)) continue;
                var fileName = bookKey;
                ArchiveItem book;
                // For example "123.abc" becomes key "123" while fileName keeps "123.abc". A
                // leading dot (k == 0) leaves the key whole.
                if (GetStripExtensions()) {
                    var k = bookKey.IndexOf('.');
                    if (k > 0) {
                        bookKey = bookKey.Substring(0, k);
                    }
                }
                if (booksByName.TryGetValue(bookKey, out book)) {
                    if (GetStripExtensions()) {
                        book.Item.SetCustomFileName(fileName);
                    }
                    if (inArchive) {
                        // Inside an archive the sequence number is the name's index in the list
                        // given, so it follows entry order.
                        book.Item.SetCustomSeqNum(new int?(j));
                    }
                    else {
                        ResolveSeqNum(name, book);
                    }
                    items.Add(book);
                    book.ArchiveFlag = new bool?(true);
                    if (inArchive) {
                        // The title is the directory part of the entry path, with forward slashes
                        // turned into backslashes.
                        book.Title = AppUtilities.GetDirectoryName(name)?.Replace('/', '\\');
                    }
                    // Removing the key prevents a later file or archive from claiming the same
                    // book again.
                    booksByName.Remove(bookKey);
                }
                else {
                    unMatchedFiles.Add(name);
                    // Names on disk are full paths, so the root and its separator are cut off
                    // before the missed name is built.
                    var relname = inArchive ? name : name.Substring(GetRootPath().Length + 1);
                    GetMissedNames().Add(AppUtilities.TrimSeparator(network) + StringResolver.Get(262) + AppUtilities.TrimSeparator(relname.Replace(StringResolver.Get(256), StringResolver.Get(262))));
                }
            }
            // The caller's list is rewritten in place to hold only the unmatched names, and
            // ScanFolder relies on this.
            lines.Clear();
            lines.AddRange(unMatchedFiles);

            MissedBooks = GetMissedNames().Count;
            return items;
        }

        /// <summary>
        /// Folder mode leaves the sequence number untouched. Otherwise it defaults to 0 and, for a
        /// name ending in the resolved suffix, becomes the index of the first archive entry whose
        /// extension fits the book.
        /// </summary>
        void ResolveSeqNum(string name, ArchiveItem book) {
            if (GetMode() == InpVersion.Folder) return;
            var info = book.Item; 
            info.SetCustomSeqNum(new int?(0));
            if (name.EndsWith(StringResolver.Get(4322), StringComparison.OrdinalIgnoreCase)) {
                var type = info.FileType.ToLower();
                // A book of this resolved type keeps sequence number 0 without the archive being
                // opened.
                if (type==StringResolver.Get(4130)) return;
                if (GetStripExtensions()) {
                    var lastDot = name.LastIndexOf('.');
                    if (lastDot > 0) {
                        // Takes the text between the last two dots as the file type, for example
                        // "a.b.c" gives "b". A dot at position 0 is ignored.
                        var previousDot = name.LastIndexOf('.', lastDot - 1);
                        if (previousDot > 0) {
                            var filetype = name.Substring(previousDot + 1, lastDot - previousDot - 1);
                            info.SetCustomFileType(filetype);
                        }
                    }
                }
                try {
                    var fsfiles = ZipArchive.Open(name, FileAccess.Read).EntryInfoFiles.Select(en => AppUtilities.GetExtension(AppUtilities.GetFileName(en.FilePath)).TrimPoint().ToLower()).ToList();
                    // The book's FileType is tried first, then the extension of its FileName, and
                    // finally the two-entry special case. Any failure leaves 0.
                    var i = fsfiles.IndexOf(type);
                    if (i >= 0) {
                        info.SetCustomSeqNum( new int?(i));
                        return;
                    }
                    i = fsfiles.IndexOf(AppUtilities.GetExtension(AppUtilities.GetFileName(info.FileName)).TrimPoint().ToLower());
                    if (i >= 0) {
                        info.SetCustomSeqNum( new int?(i));
                        return;
                    }
                    if(fsfiles.Count==2 && fsfiles[0]==StringResolver.Get(4344)) {
                        info.SetCustomSeqNum( new int?(1));
                        return;
                    }
                }
                catch (Exception) {
                }
            }
        }
        /// <summary>
        /// Returns entry paths only for names ending in the resolved suffix. Any other name, or a
        /// read failure, gives an empty list that matches nothing.
        /// </summary>
        List<string> ReadArchiveEntries(string name) {
            List<string> items = new List<string>();
            try {
                if (name.EndsWith(StringResolver.Get(4322), StringComparison.OrdinalIgnoreCase)) {
                    using var f = ZipArchive.Open(name, FileAccess.Read);
                    items = f.EntryInfoFiles.Select(en => en.FilePath).ToList();
                    return items;
                }
            }
            catch (Exception) {
            }
            
            return items;
        }
        /// <summary>
        /// Groups entry paths by directory. Key "" holds entries without a separator, and each
        /// directory entry keys the entries directly beneath it. Entries whose directory has no
        /// entry of its own fall into no group.
        /// </summary>
        SortedDictionary<string, List<string> > ReadArchiveFolders(string name) {
            SortedDictionary<string, List<string> > items = new SortedDictionary<string, List<string> >();
                
            try {
                if (name.EndsWith(StringResolver.Get(4322), StringComparison.OrdinalIgnoreCase)) {
                    var f = ZipArchive.Open(name, FileAccess.Read);
                    var all = f.EntryInfoFiles.Select(en => en.FilePath).ToList();
                    f.Dispose();
                    var root = all.Where(en => !en.Contains(StringResolver.Get(262))).ToList();


                    if (root.Count > 0) items.Add("", root);
                    foreach (var xtop in all.Where(en => en.EndsWith(StringResolver.Get(262))).ToList()) {
                        all.Remove(xtop);
                        // An entry belongs here only if it starts with the directory path and has
                        // no further backslash after it, which keeps deeper levels out.
                        var collection = all.Where(en => en.StartsWith(xtop) && en.IndexOf('\\', xtop.Length) < 0).ToList();
                        if (collection.Count > 0) {
                            items.Add(xtop, collection);
                            collection.ForEach(en => all.Remove(en));
                        }
                    }
                    return items;
                }
            }
            catch (Exception) {
            }
            return items;
        }
        void WriteVersionEntry(ZipArchive zip) {
            if (GetMode() == InpVersion.Folder) return;
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            sw.WriteLine(StringResolver.Get(4774));
            sw.Flush();
            // The stream is rewound so AddStream reads the entry from its start.
            ms.Position = 0;
            zip.AddStream(ZipArchive.ZipCompression.Deflate, StringResolver.Get(4970), ms, DateTime.Now, null);
        }
        void WriteDateEntry(ZipArchive zip) {
            var now = DateTime.Now;
            var now_=now.ToString(StringResolver.Get(5002));
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            sw.Write(now_);
            sw.Flush();
            ms.Position = 0;
            zip.AddStream(ZipArchive.ZipCompression.Deflate, StringResolver.Get(5022), ms, DateTime.Now, null);
        }

        /// <summary>
        /// The book count is summed over every group's items at the moment the entry is written.
        /// </summary>
        void WriteInfoEntry(ZipArchive zip) {
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            sw.Write(StringResolver.Get(5050));
            sw.WriteLine(DateTime.Now.ToString(StringResolver.Get(2274), CultureInfo.GetCultureInfo(StringResolver.Get(2302))));
            sw.Write(StringResolver.Get(5088));
            sw.WriteLine(DateTime.Now.ToString(StringResolver.Get(5130)));
            if (GetMode() == InpVersion.Folder) {
                sw.WriteLine(StringResolver.Get(5154));
            }
            if (GetMode() == InpVersion.Inp17) {
                sw.WriteLine(StringResolver.Get(5168));
            }
            sw.Write(StringResolver.Get(5182));
            var bookCount = Groups.Sum(en => en.Value.Items.Count);
            sw.Write(bookCount.ToString());
            sw.WriteLine(StringResolver.Get(5260));
            sw.WriteLine(StringResolver.Get(5278));
            sw.Flush();
            ms.Position = 0;
            zip.AddStream(ZipArchive.ZipCompression.Deflate, StringResolver.Get(5320), ms, DateTime.Now, null);
        }
        string savePath;
        public string SavePath {
            get { return savePath; }
            set { savePath = value; SetProperty(StringResolver.Get(5434)); }
        }
        bool isUpdating;
        public bool IsUpdating {
            get { return isUpdating; }
            set { isUpdating = value; SetProperty(StringResolver.Get(5454)); }
        }
        string statusMessage;
        public string StatusMessage {
            get { return statusMessage; }
            set { statusMessage = value; SetProperty(StringResolver.Get(5404)); }
        }
        /// <summary>
        /// Builds the whole archive in a MemoryStream. The version, info and date entries go first,
        /// followed by one entry per group in key order.
        /// </summary>
        void WriteIndex() {
            ZipArchive zip=null;
            StatusMessage = StringResolver.Get(4354);
            OutputFolder = Path.Combine(GetRootPath(), SettingsStore.GetRootElementName());
            var path = Path.Combine(OutputFolder, DateTime.Now.ToString(StringResolver.Get(4384)) + StringResolver.Get(4426));
            LogPath = Path.Combine(OutputFolder, SettingsStore.GetLogFileName());
            int count = 0;
            int written = 0;
            var ms = new MemoryStream();
            try {
                if (!Directory.Exists(OutputFolder)) {
                    Directory.CreateDirectory(OutputFolder);
                }
                zip = ZipArchive.Create(ms, null, false);
                zip.EncodeUTF8 = true;
                WriteVersionEntry(zip);
                WriteInfoEntry(zip);
                WriteDateEntry(zip);

                Task t = null;
                foreach (var kvp in Groups) {
                    if (GetCancelRequested()) {
                        // Throwing hands cancellation to the catch below, which turns it into the
                        // status message.
                        Exception ex = new Exception(StringResolver.Get(4440));
                        throw ex;
                    }
                    var fileName = kvp.Key;
                    var cards = kvp.Value.Items;
                    var inpLines = new StringBuilder();
                    foreach (var card in cards) {
                        var an = kvp.Value.Name;
                        // A group name that contains a separator gets one more separator appended
                        // before it is passed to BuildInpLine.
                        if (an.Contains(StringResolver.Get(262))) {
                            an += StringResolver.Get(262);
                        }
                        inpLines.AppendLine(card.Item.BuildInpLine(an));

                        count++;
                    }
                    if (inpLines.Length > 0) {
                        // Waits for the previous write before starting the next, so only one
                        // AddStream runs at a time while the next group's lines are built on this
                        // thread.
                        t?.Wait();
                        t = Task.Factory.StartNew(() => {
                            // fileName and inpLines are locals of each iteration, so each task
                            // writes its own group.
                            var s = fileName;
                            var stream = new MemoryStream();
                            var sw = new StreamWriter(stream);
                            sw.Write(inpLines.ToString());
                            sw.Flush();
                            stream.Position = 0;
                            zip.AddStream(ZipArchive.ZipCompression.Deflate, s, stream, DateTime.Now, null);
                            written++;
                        });
                    }

                }
                t?.Wait();
                // If no group produced lines nothing is saved and IsSavedOk is left as it was.
                if (written > 0) {
                    zip.Save(path);
                    // The same in-memory archive is saved a second time, to LogPath.
                    zip.Save(LogPath);
                    StatusMessage = StringResolver.Get(4458) + count.ToString() + StringResolver.Get(4482);
                    SavePath = path + StringResolver.Get(4520) + LogPath;
                
                    stopwatch.Stop();
                    // Milliseconds are turned into seconds, for example 2500 gives 2.5 before
                    // formatting.
                    Time = (stopwatch.ElapsedMilliseconds / 1000.0).ToString(StringResolver.Get(4528));
                    IsSavedOk = true;
                }
                else {
                    StatusMessage = StringResolver.Get(4536);
                }
            } 
            catch (Exception ex) {
                StatusMessage = StringResolver.Get(4722) + ex.Message;
            }
            try {
                // Disposal has its own try so a failure here cannot replace the status already
                // set.
                zip?.Dispose();

            }
            catch { }
            IsUpdating = false;
        }
        bool isSavedOk;
        public bool IsSavedOk {
            get { return isSavedOk; }
            set { isSavedOk = value; SetProperty(StringResolver.Get(5478)); }
        }
    }
}
#pragma warning restore

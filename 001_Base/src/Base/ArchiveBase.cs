using System;
using System.Collections.Generic;
using System.IO;

namespace Base
{
    // описатель записи
    public class RecordInfo : IDisposable
    {
        public string file { get; set; }            // имя файла, новый объект полного описания
        public string error { get; set; }           // сообщение об ошибке открывания файла
        public LOADSTATUS status { get; set; }      // код статуса открывания или закрывания  будь то файл, справка каталога или архив
        public bool HasError { get; set; }          // код ошибки чтения индикации с последующей записью
        public Stream stream;                       // непосредственно поток данных для документа и для загрузки фона и текста
        public RecordBase record { get; set; }      // записи для кеширования и для работы диалога
        public bool IsOk { get; set; }              // как понимать что запись загружена удачно
        ZipAlt zip { get; set; }                  // указатель на архив
        public FileRec FileRecord { get; set; }     // описатель формата

        /// <summary>
        /// Builds the record from a file name: the file is checked with the exists and trynested
        /// options, the extension goes into the record without its leading point, and IsOk copies
        /// whether the file exists.
        /// </summary>
        public RecordInfo(string filename)     //конструктор для чтения записи
        {
            file = filename;
            FileRecord = new FileRec(filename, RecOpt.exists | RecOpt.trynested);
            record = new RecordBase(null);
            record.IsNested = FileRecord.IsNested;
            record.bookWriter(RecordProperty.ext, AppUtilities.TrimPoint(FileRecord.bookExt));
            record.FullFileName = file;
            IsOk = FileRecord.Exists;
        }

        /// <summary>
        /// Does the same work as the name constructor but takes an already built FileRec, so file
        /// comes from its fullName.
        /// </summary>
        public RecordInfo(FileRec fr)     //конструктор для чтения записи
        {
            FileRecord = fr;
            file = fr.fullName;
            record = new RecordBase(null);
            record.IsNested = FileRecord.IsNested;
            record.bookWriter(RecordProperty.ext, AppUtilities.TrimPoint(FileRecord.bookExt));
            record.FullFileName = file;
            IsOk = FileRecord.Exists;
        }

        /// <summary>
        /// Opens a fresh FileRec with the book and trynested options and keeps its bookStream. The
        /// result overwrites IsOk, so a record that existed at construction turns not ok when no
        /// stream is obtained.
        /// </summary>
        public bool getStream(bool InMemory = false)   // для иконки или вложенной картинки файла
        {
            FileRec tmpFrec = new FileRec(file, RecOpt.book | RecOpt.trynested);
            stream = tmpFrec.bookStream;
            return IsOk = stream != null;
        }

        /// <summary>
        /// Fills the record from the book's own metadata, read from the file opened with opt. On
        /// failure the record keeps its file name as its title, and the error is kept.
        /// </summary>
        internal RecordInfo Fill(RecOpt opt, Action<FileRec, RecordBase> read)
        {
            try
            {
                var frec = new FileRec(file, opt);
                read(frec, record);
                // Size is copied only after read returns, so a reader that throws leaves it unset
                // and the catch path writes the size through setDefault instead.
                record.Size = frec.Size;
                // Status becomes ok only when the reader finished without an exception. Both paths
                // return this, so a call can be chained, as in new RecordInfo(name).Fill(opt,
                // read).
                status = LOADSTATUS.ok;
            }
            catch (Exception e)
            {
                setDefault();
                error = e.Message;
                status = LOADSTATUS.load_error;
            }
            return this;
        }

        /// <summary>
        /// Writes fallback values. The title is bookName without its extension, falling back to
        /// config.UnknownTitle when that is empty. The type is the extension of fullName without
        /// the point, and the size goes through ToDataSize. For "books/tale.fb2" the title is
        /// "tale" and the type is "fb2". Always returns true.
        /// </summary>
        public bool setDefault()        // для записи без потока с именем как у файла и расширением как у файла
        {
            string title = AppUtilities.GetFileNameWithoutExtension(FileRecord.bookName);
            if (string.IsNullOrEmpty(title))
                title = config.UnknownTitle;
            record.bookWriter(RecordProperty.title, title);
            record.bookWriter(RecordProperty.type, AppUtilities.GetExtension(FileRecord.fullName)?.TrimStart('.'));
            long size = FileRecord.Size;
            record.bookWriter(RecordProperty.size, baseRec.ToDataSize(ref size));
            return true;
        }

        public void Dispose()
        {
            // Exceptions from disposing are swallowed. Setting zip to null makes a second Dispose
            // skip the archive.
            try
            {
                stream?.Dispose();
                zip?.Dispose();
                zip = null;
            }
            catch { }
        }
    }

    // описатель архива
    public abstract class ArchiveBase
    {
        public string archiveFileName { get; set; }
        public bool IsOk { get; set; }
        public string Error { get; set; }
        public bool IsCached { get; set; }

        public static ArchiveBase OpenZipArchive(string filename, bool iscached)
        {
            // Slashes are normalized and a trailing delimiter is trimmed before the empty check,
            // so a name made only of a delimiter returns null.
            filename = filename?.CorrectSlash()?.TrimDelimiter();
            if (string.IsNullOrEmpty(filename))
                return null;

            ArchiveBase ret = null;
            string ext = AppUtilities.TrimPoint(AppUtilities.GetExtension(filename));
            // Only the zip extension is handled here, compared without case, so "a.ZIP" matches.
            // Any other extension leaves ret null and the method returns null.
            if ("zip".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                // ArchiveZipNet is tried first. When it reports not ok, ArchiveZipIonic is built
                // from the same file as a second reader.
                if ((ret = new ArchiveZipNet(filename, iscached)) == null || !ret.IsOk)
                    // центральный каталог в конце сломан
                    ret = new ArchiveZipIonic(filename, iscached);
            }
            if (ret != null && ret.IsOk)
                return ret;

            // A reader that is not ok is disposed before null is returned, so callers get either a
            // working archive or null.
            ret?.Dispose();
            ret = null;
            return ret;
        }


        // открывает архив с помощью специализированных классов
        public static ArchiveBase OpenArchive(string filename, ArcCacheHandle cache = null)
        {
            // The normalized name is the cache key. A hit returns the shared instance without
            // opening the file again.
            filename = filename?.CorrectSlash()?.TrimDelimiter();
            if (string.IsNullOrEmpty(filename))
                return null;

            ArchiveBase parent = cache?.GetCachedArchive(filename);
            if (parent != null)
                return parent;

            ArchiveBase ret = null;

            string ext = AppUtilities.TrimPoint(AppUtilities.GetExtension(filename));
            if ("zip".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                // Passing cache != null tells the zip readers whether they are held by a cache.
                if ((ret = new ArchiveZipNet(filename, cache != null)) == null || !ret.IsOk)
                    // центральный каталог в конце сломан
                    ret = new ArchiveZipIonic(filename, cache != null);
            }
            else if ("rar".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "7z".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "tar".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "tgz".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                // rar, 7z, tar and tgz archives all go to ArchiveSharp, which is built without the
                // cached flag.
                ret = new ArchiveSharp(filename);
            }

            if (ret != null)
            {
                // Only archives that opened ok enter the cache. A failed one is disposed and null
                // is returned.
                if (ret.IsOk)
                    cache?.AddToCache(filename, ret);
                else
                {
                    ret.Dispose();
                    ret = null;
                }
            }
            return ret;
        }


        static public ArchiveBase OpenArchive(EntryBase parentStream)
        {
            // Opens an archive nested inside another archive's entry, choosing the reader by the
            // extension of the entry's key. The result is never cached.
            string ext = AppUtilities.TrimPoint(AppUtilities.GetExtension(parentStream.Key).ToLower());

            ArchiveBase ret = null;
            Stream stream = null;
            if ("zip".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                // Zip readers get the entry's native stream, and the Ionic fallback receives that
                // same stream object. The other formats are given a memory copy through
                // GetMemStream.
                stream = parentStream.GetNativeStream();
                ret = new ArchiveZipNet(stream);
                if (ret == null || !ret.IsOk)
                    // центральный каталог в конце сломан
                    ret = new ArchiveZipIonic(stream);
            }
            else if ("rar".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "7z".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "tar".Equals(ext, StringComparison.OrdinalIgnoreCase)
                        || "tgz".Equals(ext, StringComparison.OrdinalIgnoreCase))
            {
                stream = parentStream.GetMemStream();
                ret = new ArchiveSharp(stream);
            }

            if (ret == null || !ret.IsOk)
            {
                ret?.Dispose();
                ret = null;
            }
            return ret;
        }

        public ArchiveBase(string filename)
        {
            archiveFileName = filename;
        }
        public ArchiveBase()
        {
        }

        /// <summary>
        /// The base members do nothing. FindEntry, FindEntryByKey, ListFiles and
        /// EnumerateEntriesExcept return null, while getFiles and getFolders return empty lists, so
        /// callers must handle both.
        /// </summary>
        public virtual EntryBase FindEntry(string name) { return null; }
        public virtual void Dispose(bool force = false) { }
        internal virtual EntryBase FindEntryByKey(string v) { return null; }
        internal virtual List<FileRec> ListFiles(ref bool IsStopped) { return null; }
        internal virtual IEnumerable<EntryBase> EnumerateEntriesExcept(string exceptExt) { return null; }
        public virtual List<EntryBase> getFiles(string folder) { return new List<EntryBase>(); }
        public virtual List<EntryBase> getFolders() { return new List<EntryBase>(); }
    }

    // кеш архивов
    public class ArcCacheHandle : IDisposable
    {
        /// <summary>
        /// The dictionary is static and shared by every handle, and each new ArcCacheHandle
        /// replaces it with an empty one. The ordinal comparer makes keys case-sensitive, so
        /// "A.zip" and "a.zip" are separate entries.
        /// </summary>
        static SortedDictionary<string, ArchiveBase> cachedArchives;

        public ArcCacheHandle()
        {
            cachedArchives = new SortedDictionary<string, ArchiveBase>(StringComparer.Ordinal);
        }

        public static void CloseCache()
        {
            // Every archive is disposed, ignoring exceptions, and then the shared dictionary is
            // set to null. A new ArcCacheHandle must be created before the cache is used again.
            foreach (ArchiveBase archive in cachedArchives.Values)
            {
                try { archive.Dispose(); }
                catch { }
            }
            cachedArchives = null;
        }

        internal ArchiveBase GetCachedArchive(string filename)
        {
            ArchiveBase arc;
            if (cachedArchives.TryGetValue(filename, out arc))
                return arc;
            return null;
        }

        internal void AddToCache(string filename, ArchiveBase arc)
        {
            // если архив уже в кеше - то выход
            if (cachedArchives.ContainsKey(filename))
                return;

            // The first archive stored under a name wins, and only that one is marked as cached.
            arc.IsCached = true;
            cachedArchives.Add(filename, arc);
        }

        internal void RemoveFromCache(string filename)
        {
            ArchiveBase arc;
            if (cachedArchives.TryGetValue(filename, out arc))
            {
                // IsCached is cleared before Dispose, so the archive's own dispose logic sees it
                // as no longer held by the cache.
                arc.IsCached = false;
                arc.Dispose();
                cachedArchives.Remove(filename);
            }
        }

        public void Dispose()
        {
            // Each archive is uncached and disposed, but the entries stay in the dictionary.
            foreach (ArchiveBase archive in cachedArchives.Values)
            {
                archive.IsCached = false;
                archive.Dispose();
            }
        }
    }

    // запись внутри архива
    public class EntryBase
    {
        public virtual string Key { get; set; }
        /// <summary>
        /// The base class keeps len at zero, so Size is zero unless a derived entry overrides it.
        /// </summary>
        readonly long len = 0;

        /// <summary>
        /// Both stream getters return null in the base class. OpenArchive(EntryBase) depends on
        /// derived entries overriding them.
        /// </summary>
        public virtual MemoryStream GetMemStream()
        {
            return null;
        }
        public virtual Stream GetNativeStream()
        {
            return null;
        }
        public virtual long Size { get { return len; } }
        public override string ToString()
        {
            return Key;
        }
    }
}

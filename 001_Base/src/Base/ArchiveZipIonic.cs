/*
 * Presents a zip archive, read with the Ionic.Zip library, through the program's ArchiveBase and
 * EntryBase types so entries can be looked up, listed and extracted. When the archive is opened by
 * file name with caching on, each entry is indexed once under its corrected name, and FindEntry
 * uses that dictionary; otherwise FindEntry scans the entries. Every entry handed out is an
 * EntryIonic wrapping the library entry. Dispose leaves cached archives open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Base
{
    public class ArchiveZipIonic : ArchiveBase
    {
        private Ionic.Zip.ZipFile zip;

        System.Collections.Generic.Dictionary<string, Ionic.Zip.ZipEntry> names = new System.Collections.Generic.Dictionary<string, Ionic.Zip.ZipEntry>();

        public ArchiveZipIonic(string filename, bool iscached) : base(filename)
        {
            this.IsCached = iscached;
            try
            {
                // Entry names are decoded as CP866 when the archive is read.
                zip = Ionic.Zip.ZipFile.Read(filename, new Ionic.Zip.ReadOptions { Encoding = System.Text.Encoding.GetEncoding("CP866") });
                // Only this constructor fills the dictionary, so an archive opened from a stream
                // has an empty one.
                fillDictionary(); IsOk = true;
            }
            catch (Exception ex) { Error = ex.ErrorMessage(); Dispose(false); }
        }
        public ArchiveZipIonic(System.IO.Stream stream)
        {
            try
            {
                zip = Ionic.Zip.ZipFile.Read(stream, new Ionic.Zip.ReadOptions { Encoding = System.Text.Encoding.GetEncoding("CP866") });
                IsOk = true;
            }
            catch (Exception ex) { Error = ex.ErrorMessage(); Dispose(false); }
        }
        void fillDictionary()
        {
            var st = Stopwatch.StartNew();
            foreach (var en in zip.Entries)
            {
                var name = en.FileName;
                if (IsCached)
                {
                    // Two entries whose names correct to the same key make Add throw, and the
                    // constructor's catch records the Error without setting IsOk to true.
                    names.Add(ZipExtensions.CorrectName(name), en);
                }
            }
            st.Stop();
        }

        public override EntryBase FindEntry(string name)
        {
            // The name is corrected the same way as the dictionary keys so both lookup paths
            // compare like with like.
            name = ZipExtensions.CorrectName(name);
            try
            {
                Ionic.Zip.ZipEntry entry = null;
                if (IsCached)
                {
                    names.TryGetValue(name, out entry);
                }
                else
                {
                    // Without caching, each call rescans every entry with a culture-sensitive,
                    // case-sensitive comparison.
                    entry = zip.Entries.FirstOrDefault(en => string.Compare(ZipExtensions.CorrectName(en), name) == 0);
                }
                // A matching directory entry is reported as not found, and so is any exception.
                if (!(entry is null) && !entry.IsDirectory)
                {
                    return new EntryIonic { entry = entry };
                }
            }
            catch { }
            return null;
        }
        internal override EntryBase FindEntryByKey(string ext)
        {
            try
            {
                // Returns the first entry whose name matches the filter, with no check for
                // directories.
                var entry = zip.Entries.FirstOrDefault(en => en.FileName.MatchesToFilter(ext, true, null));
                if (!(entry is null))
                {
                    return new EntryIonic { entry = entry };
                }
            }
            catch { }
            return null;
        }
        internal override System.Collections.Generic.IEnumerable<EntryBase> EnumerateEntriesExcept(string exceptExt)
        {
            // The query is lazy, so the zip is read only when the caller enumerates it and must
            // still be open then.
            return zip.Entries.Where(en => !en.IsDirectory && !en.FileName.MaskMatching(exceptExt, StringComparison.OrdinalIgnoreCase)).Select(en => new EntryIonic { entry = en });
        }
        internal override System.Collections.Generic.List<FileRec> ListFiles(ref bool IsStopped)
        {
            System.Collections.Generic.List<FileRec> result = new System.Collections.Generic.List<FileRec>();
            foreach (var en in zip.Entries)
            {
                if (en is null || en.IsDirectory) continue;
                // Entries in the index folder are skipped so the index does not show up as a user
                // file.
                if (en.FileName.StartsWith(config.IndexDirName, StringComparison.OrdinalIgnoreCase)) continue;
                FileRec rec = new FileRec(this, new EntryIonic { entry = en });
                result.Add(rec);
                // The flag is checked after the current entry is added, so a stop request still
                // keeps that entry; the ref lets the caller change it during the loop.
                if (IsStopped) break;
            }
            return result;
        }

        public override System.Collections.Generic.List<EntryBase> getFiles(string folder)
        {
            if (folder is null)
            {
                return zip.Entries.Where(en => !en.IsDirectory).Select(en => new EntryIonic { entry = en }).ToList<EntryBase>();
            }
            // A null folder returns every file; otherwise a file is kept when the directory part
            // of its corrected name matches the folder.
            return zip.Entries.Where(en => !en.IsDirectory && DotNutHelpers.OIC(AppUtilities.GetDirectoryName(en.FileName.CorrectName()), folder)).Select(en => new EntryIonic { entry = en }).ToList<EntryBase>();
        }
        public override System.Collections.Generic.List<EntryBase> getFolders()
        {
            return zip.Entries.Where(en => en.IsDirectory).Select(en => new EntryIonic { entry = en }).ToList<EntryBase>();
        }

        public override void Dispose(bool force = false)
        {
            // Cached archives are kept open with their dictionary, so repeated lookups reuse them.
            if (IsCached) return;
            try
            {
                names?.Clear();
                zip?.Dispose();
            }
            catch { }
        }
    }
    public class EntryIonic : EntryBase
    {
        public Ionic.Zip.ZipEntry entry;
        public override string Key => entry.FileName;
        public override MemoryStream GetMemStream()
        {
            try
            {
                var mem = new MemoryStream();
                entry.Extract(mem);
                // The stream is rewound so the caller reads the extracted data from its start; any
                // failure returns null instead.
                mem.Seek(0, SeekOrigin.Begin);
                return mem;
            }
            catch { }
            return null;
        }
        public override Stream GetNativeStream()
        {
            Stream mem = null;
            try
            {
                // The reader pulls data from the open archive, so it stops working once the
                // archive is disposed; null on failure.
                mem = entry.OpenReader();
            }
            catch { mem = null; }
            return mem;
        }
        /// <summary>
        /// Reports 0 when the size cannot be read.
        /// </summary>
        public override long Size { get { try { return entry.UncompressedSize; } catch { } return 0; } }
    }
}

/*
 * Opens an archive file for reading when constructed, caches its entries and their paths, and
 * stores any failure message in Error instead of throwing, so callers check IsOk first. OpenEntry
 * finds an entry by exact path, copies it into an in-memory stream and returns null if any step
 * throws. ReleaseArchive closes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace WelviZa.Archives
{
    internal class PackageReader
    {
        private Archive Loader { get; set; }

        internal string Error { get; set; }

        internal bool IsOk { get { return Error == null; } }

        private List<string> pages;

        internal List<string> GetEntryNames()
        {
            return pages;
        }

        internal void SetEntryNames(List<string> value)
        {
            pages = value;
        }

        private List<Archive.ArchiveEntry> Entries { get; set; }

        internal PackageReader(string file)
        {
            try
            {
                Loader = Archive.Open(file, FileAccess.Read);
                Entries = Loader.EntryInfoFiles.ToList();
                SetEntryNames(Entries.Select(en => en.FilePath).ToList());
            }
            catch (Exception e)
            {
                // Only the message is kept. The names list is assigned by the last statement of
                // the try, so GetEntryNames returns null after any failure here.
                Error = e.Message;
            }
        }

        internal Stream OpenEntry(string file)
        {
            try
            {
                var en = Entries.FirstOrDefault(it => it.FilePath == file);

                var ms = new MemoryStream();
                Loader.WriteEntryToStream(en, ms);
                // Rewinds to the start, because the write leaves the position at the end and a
                // reader would otherwise see no data.
                ms.Position = 0;
                return ms;
            }
            catch
            {
                return null;
            }
        }

        internal void ReleaseArchive()
        {
            // Loader is set once the archive opened, even if listing its entries then failed.
            if (Loader != null)
                Loader.Close(false);
        }
    }
}

/*
 * Wraps a zip archive read through the DotNetZip library behind the ZipAlt interface. The
 * constructor decodes entry names as CP866 and indexes every entry by its corrected name. It then
 * sets either IsOk or HasError. The listing, size and stream methods answer from that dictionary
 * instead of rereading the archive. Dispose releases the archive unless it is cached.
 */
using Ionic.Crc;
using Ionic.Zip;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Base
{
    public class ZipIonic : ZipAlt
    {
        public ZipFile arc { get; set; }

        /// <summary>
        /// Keys compare ignoring case, so two entries whose corrected names differ only in case
        /// make Add throw in the constructor, which marks the archive as failed.
        /// </summary>
        Dictionary<string, ZipEntry> entries = new Dictionary<string, ZipEntry>(StringComparer.CurrentCultureIgnoreCase);

        public ZipIonic() { }

        public ZipIonic(string path) : base(path)
        {
            try
            {
                string pathTemp = path;
                // Names are decoded with code page 866. Any exception here or during indexing goes
                // to the catch and leaves IsOk false.
                arc = ZipFile.Read(pathTemp, new ReadOptions() { Encoding = System.Text.Encoding.GetEncoding("CP866") });
                foreach (var en in arc.Entries.ToList())
                    entries.Add(en.CorrectName(), en);
                EntriesCount = entries.Count;
            }
            catch (Exception e)
            {
                HasError = true;
                // The error text is kept for callers, and the early return skips setting IsOk.
                ErrorMessage = e.GetMessage();
                return;
            }
            IsOk = true;
        }



        public override IEnumerable<string> getByExt(string ext) => entries.Keys.Where(en => en.IsExt(ext, true));

        /// <summary>
        /// Directories whose name contains the configured index folder name are left out.
        /// </summary>
        public override IEnumerable<string> getFolders() => entries.Where(pair => pair.Value.IsDirectory && !(pair.Key.Contains(config.IndexDirName))).Select(pair => pair.Key);

        public override IEnumerable<string> getFiles(string folder = null)
        {
            return
                   folder == null ?
                       entries.Where(pair => !pair.Value.IsDirectory).Select(pair => pair.Key) :
                       entries.Where(pair => !pair.Value.IsDirectory && AppUtilities.GetDirectoryName(pair.Key).IsEqual(folder)).Select(pair => pair.Key);
        }

        public override System.IO.Stream getStream(string filename)
        {
            try
            {
                ZipEntry en = null;
                try
                {
                    // The lookup scans every key with IsEqual rather than using the dictionary's
                    // own index. With no match the default pair has a null Value, so the method
                    // returns null.
                    var pair = entries.FirstOrDefault(pair1 => pair1.Key.IsEqual(filename));
                    en = pair.Value;
                }
                catch
                { }
                var stream = en?.OpenReader() as CrcCalculatorStream;
                // The opened stream is recorded in openedStream before it is returned.
                openedStream = stream;
                return stream;

            }
            catch { }
            return null;
        }
        public override Int64 getEntrySize(string entryname)
        {
            ZipEntry en = null;
            try
            {
                var pair = entries.FirstOrDefault(pair1 => pair1.Key.IsEqual(entryname));
                en = pair.Value;
            }
            catch
            {
            }

            // An unknown name gives 0 rather than an error.
            if (en != null)
                return en.SizeFull();
            else
                return 0;

        }

        public override IEnumerable<ZipEntryInfo> getInfoList()
        {
            // Produces one ZipEntryInfo per indexed entry, directories included.
            return entries.Values.Select(en => new ZipEntryInfo { file = en.file(), fullsize = en.SizeFull(), arcsize = en.SizeArchive() });
        }

        public override void Dispose()
        {
            // A cached archive is kept alive across Dispose calls.
            if (IsCached)
                return;
            arc?.Dispose();
            base.Dispose();
        }

    }
}

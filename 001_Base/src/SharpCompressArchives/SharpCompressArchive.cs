/*
 * Exposes a zip archive through the ZipAlt interface using SharpCompress. The constructor opens it
 * with forced CP866 name decoding and header searching enabled, and sets IsOk only on success. A
 * failed open leaves arc null and, unlike the indexed reader, does not set HasError. Every query
 * walks arc.Entries again and matches names through CorrectName and IsEqual, so each lookup costs
 * a pass over all entries.
 */
using Base;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;


namespace SharpCompressArchives
{
    class SharpCompressArchive : ZipAlt
    {

        private IArchive arc { get; set; }
        public SharpCompressArchive(string path) : base(path)
        {
            try
            {
                string pathTemp = path; 
                // LookForHeader asks the reader to search for the zip header rather than expect it
                // at the very start of the file.
                arc = ZipArchive.Open(pathTemp, new ReaderOptions() { LookForHeader = true, ArchiveEncoding = new ArchiveEncoding() { Forced = System.Text.Encoding.GetEncoding("CP866") } });
            }
            catch
            {
                // The exception is swallowed, so callers see the failure only through IsOk staying
                // false.
                return;
            }
            IsOk = true;
        }

        public override IEnumerable<string> getByExt(string ext)
        {
            return arc.Entries.Where(en => en.CorrectName().IsExt(ext, true)).Select(en => en.CorrectName());
        }

        public override IEnumerable<string> getFolders()
        {
            // When the archive never opened, this returns null rather than an empty sequence, and
            // getFiles does the same.
            if (arc == null ) return null;
            var alist= arc.Entries;
            if (alist == null) return null;
            return alist.Where(en => en.IsDirectory && !(en.CorrectName().Contains(config.IndexDirName))).Select(en => en.CorrectName());
        }

        public override IEnumerable<string> getFiles(string folder = null)
        {
            if (folder == null)
                return arc?.Entries.Where(en => !en.IsDirectory)?.Select(en => en.CorrectName());
            else
                return arc?.Entries.Where(en => !en.IsDirectory && AppUtilities.GetDirectoryName(en.CorrectName()).IsEqual(folder)).Select(en => en.CorrectName());
        }

        public override System.IO.Stream getStream(string filename)
        {
            try
            {
                // A missing name gives a null entry and therefore a null stream. Any exception
                // while opening also ends in null.
                IArchiveEntry en = arc.Entries.FirstOrDefault(en1 => en1.CorrectName().IsEqual(filename));
                var stream = en?.OpenEntryStream() as System.IO.Stream;
                openedStream = stream;
                return stream;
            }
            catch
            {
            }

            return null;
        }
        public override Int64 getEntrySize(string entryname)
        {
            // Returns 0 when no entry matches the name.
            IArchiveEntry en = arc.Entries.FirstOrDefault(en1 => en1.CorrectName().IsEqual(entryname));

            if (en != null)
                return en.SizeFull();
            else
                return 0;

        }

        public override IEnumerable<ZipEntryInfo> getInfoList()
        {
            // Produces one ZipEntryInfo per archive entry, directories included.
            return arc.Entries.Select(en => new ZipEntryInfo { file = en.file(), fullsize = en.SizeFull(), arcsize = en.SizeArchive() });
        }

        public override void Dispose()
        {
            // A cached archive stays open and the base is not disposed.
            if (IsCached)
                return;
            arc?.Dispose();
            base.Dispose();
        }

    }
}

/*
 * Wraps a SharpCompress archive behind the ArchiveBase interface and hands out each member as an
 * EntrySharp holding the library entry. The archive is opened from a path or a stream, with CP866
 * as the default name encoding. A constructor that fails stores the exception message in Error,
 * leaves IsOk unset and calls Dispose. Lookups and entry reads catch library exceptions and answer
 * with null or a size of 0. Dispose leaves the archive open while IsCached is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpCompress.Common;
using SharpCompress.Readers;
using enc = System.Text.Encoding;

namespace Base
{
	public class ArchiveSharp : ArchiveBase
	{
		SharpCompress.Archives.IArchive _archive;

		public ArchiveSharp(string filename)
			: base(filename)
		{
			try
			{
				// LeaveStreamOpen keeps the underlying stream alive when the archive object is
				// disposed, and entry names are decoded with CP866 by default.
				_archive = SharpCompress.Archives.ArchiveFactory.Open(filename, new ReaderOptions { LeaveStreamOpen = true, ArchiveEncoding = new ArchiveEncoding { Default = enc.GetEncoding("CP866") } });
				IsOk = true;
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				Dispose(false);
			}
		}

		public ArchiveSharp(System.IO.Stream stream)
		{
			try
			{
				_archive = SharpCompress.Archives.ArchiveFactory.Open(stream, new ReaderOptions { LeaveStreamOpen = true, ArchiveEncoding = new ArchiveEncoding { Default = enc.GetEncoding("CP866") } });
				IsOk = true;
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				Dispose(false);
			}
		}

		public override EntryBase FindEntry(string name)
		{
			// The sought name and each entry name both pass through CorrectName, so both sides are
			// normalized the same way before the case-sensitive, culture-aware compare.
			name = Base.ZipExtensions.CorrectName(name);
			try
			{
				var en = _archive.Entries.FirstOrDefault(_ => String.Compare(Base.ZipExtensions.CorrectName(_), name) == 0);
				// An entry of size 0 counts as not found, and so does any exception thrown during
				// enumeration.
				if (en != null && en.Size > 0)
					return new EntrySharp { entry = en };
			}
			catch { }
			return null;
		}

		internal override EntryBase FindEntryByKey(string ext)
		{
			try
			{
				// The key suffix is matched ignoring case under the current culture, and the first
				// match wins, directories included.
				var en = _archive.Entries.FirstOrDefault(_ => _.Key.EndsWith(ext, true, null));
				if (en != null)
					return new EntrySharp { entry = en };
			}
			catch { }
			return null;
		}

		internal override IEnumerable<EntryBase> EnumerateEntriesExcept(string exceptExt)
		{
			// Entries are wrapped lazily as the sequence is enumerated, and entries with a null
			// key are skipped.
			return _archive.Entries.Where(_ => !_.IsDirectory && _.Key != null && !_.Key.EndsWith(exceptExt, StringComparison.OrdinalIgnoreCase)).Select(en => new EntrySharp { entry = en });
		}

		internal override List<FileRec> ListFiles(ref bool IsStopped)
		{
			List<FileRec> res = new List<FileRec>();
			foreach (var entry in _archive.Entries)
			{
				// Directories and everything under the index folder are skipped. IsStopped is
				// checked only after an entry is added, so stopping still returns what was
				// gathered so far.
				if (entry != null && !entry.IsDirectory && !entry.Key.StartsWith(config.IndexDirName, StringComparison.OrdinalIgnoreCase))
				{
					FileRec r = new FileRec(this, new EntrySharp { entry = entry });
					res.Add(r);
					if (IsStopped) break;
				}
			}
			return res;
		}


		public override List<EntryBase> getFiles(string folder)
		{
			if (folder == null)
				return (_archive.Entries.Where(_ => !_.IsDirectory).Select(en => new EntrySharp { entry = en })).ToList<EntryBase>();
			// The entry's normalized directory must equal folder exactly, so folder has to be in
			// the form GetDirectoryName yields. A null folder returns every file.
			return (_archive.Entries.Where(_ => !_.IsDirectory && String.Equals(AppUtilities.GetDirectoryName(ZipExtensions.CorrectName(_.Key)), folder)).Select(en => new EntrySharp { entry = en })).ToList<EntryBase>();
		}

		public override List<EntryBase> getFolders()
		{
			return (_archive.Entries.Where(_ => _.IsDirectory).Select(en => new EntrySharp { entry = en })).ToList<EntryBase>();
		}

		public override void Dispose(bool force = false)
		{
			// A cached archive stays open for reuse, and errors from disposing are swallowed.
			if (IsCached)
				return;
			try { _archive?.Dispose(); } catch { }
		}
	}

	public class EntrySharp : EntryBase
	{
		public SharpCompress.Archives.IArchiveEntry entry;

		public override string Key { get { return entry.Key; } }

		public override System.IO.MemoryStream GetMemStream()
		{
			// Any failure while reading the entry into memory yields null.
			try { return entry.GetMemStream(); } catch { }
			return null;
		}

		public override System.IO.Stream GetNativeStream()
		{
			System.IO.Stream res = null;
			try { res = entry.OpenEntryStream(); }
			catch { res = null; }
			return res;
		}

		public override long Size
		{
			get
			{
				try
				{
					return entry.Size;
				}
				catch { }
				// A size of 0 also stands for a failed read, which FindEntry then treats as
				// missing.
				return 0;
			}
		}
	}
}

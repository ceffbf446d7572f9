/*
 * Wraps a read-only System.IO.Compression ZipArchive and presents its entries as EntryBase objects
 * for lookup, listing and streaming. When IsCached is true, the file constructor fills a
 * dictionary keyed by corrected entry name, so FindEntry is a hash lookup. Otherwise FindEntry
 * scans Entries linearly. EntryZipNet opens an entry's stream only on request and reports failures
 * as null or zero rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using static Base.DotNutHelpers;
namespace Base
{
	public class ArchiveZipNet : ArchiveBase
	{
		private ZipArchive handle = null;
		private Dictionary<string, ZipArchiveEntry> ZipDictionary { get; set; } = new Dictionary<string, ZipArchiveEntry>();
		public ArchiveZipNet(string filename, bool iscached) : base(filename)
		{
			IsCached = iscached;
			Stream fs = null;
			try
			{
				fs = AppUtilities.File_OpenRead(filename);
				// Passing false for leaveOpen closes the file stream when the ZipArchive is
				// disposed. CP866 is used to decode entry names that are not flagged as UTF-8.
				handle = new ZipArchive(fs, ZipArchiveMode.Read, false, Encoding.GetEncoding("CP866"));
				Enumerate();
				IsOk = true;
			}
			catch (Exception e)
			{
				Error = e.PrintError();
				// An archive that failed to open is never cached, so it releases its file.
				IsCached = false;
				Dispose(false);
				fs?.Dispose();
			}
		}
		/// <summary>
		/// leaveOpen is true, so the caller still owns the stream. Enumerate is not called, so the
		/// dictionary is not filled.
		/// </summary>
		public ArchiveZipNet(Stream stream)
		{
			try
			{
				handle = new ZipArchive(stream, ZipArchiveMode.Read, true, Encoding.GetEncoding("CP866"));
				IsOk = true;
			}
			catch (Exception e)
			{
				Error = e.PrintError();
				Dispose(false);
			}
		}
		private void Enumerate()
		{
			var sw = StopWatch_StartNew();
			foreach (var en in handle.Entries)
			{
				var Key = en.FullName;
				if (IsCached)
				{
					// Add throws on two entries whose corrected names collide; the constructor's
					// catch then leaves the archive marked as failed.
					ZipDictionary.Add(Key.CorrectName(), en);
				}

				Key = null;
			}
			handle.Entries.FirstOrDefault()?.Open().logOutput();
			StopWatch_Stop(sw);
		}

		public override EntryBase FindEntry(string name)
		{
			string t = name.CorrectName();
			try
			{
				var en = null as ZipArchiveEntry;
				if (IsCached)
				{
					ZipDictionary.TryGetValue(t, out en);
				}
				else
				{
					en = handle.Entries.FirstOrDefault(x => x.CorrectName().CompareTo(t) == 0);
				}
				// Zero-length entries, such as directory entries or empty files, are reported as
				// not found.
				if (en != null && en.GetLength() > 0)
					return new EntryZipNet { entry = en };
			}
			catch
			{ }
			return null;
		}
		internal override EntryBase FindEntryByKey(string ext)
		{
			try
			{
				var en = handle.Entries.FirstOrDefault(x => x.Name.LooksLike(ext, true));
				if (en != null)
					return new EntryZipNet { entry = en };
			}
			catch
			{ }
			return null;
		}

		internal override List<FileRec> ListFiles(ref bool IsStopped)
		{
			List<FileRec> LIST = new List<FileRec>();
			foreach (ZipArchiveEntry en in handle.Entries)
			{
				// Skips empty entries and any whose path contains the index directory name.
				// IsStopped is checked only after an add, so the entry just matched is kept.
				if (en != null && en.GetLength() != 0 && en.FullName.IndexOf(config.IndexDirName, StringComparison.OrdinalIgnoreCase) < 0)
				{
					FileRec rec = new FileRec(this, new EntryZipNet { entry = en, Key = archiveFileName });
					LIST.Add(rec);
					if (IsStopped) break;
				}
			}
			return LIST;
		}

		internal override IEnumerable<EntryBase> EnumerateEntriesExcept(string exceptExt)
		{
			try
			{
				// The query is lazy, so this catch covers only building it; errors raised while
				// iterating reach the caller.
				return handle.Entries.Where(en => en.GetLength() > 0 && en.Name.IndexOf(exceptExt, StringComparison.OrdinalIgnoreCase) < 0).Select(en => new EntryZipNet { entry = en });
			}
			catch
			{ }
			return null;
		}
		public override List<EntryBase> getFiles(string folder)
		{
			// Directory entries have an empty Name. With a null folder, every file is returned;
			// otherwise only files whose directory equals folder exactly.
			if (folder == null)
				return handle.Entries.Where(en => en.Name != "").Select(en => new EntryZipNet { entry = en })
.ToList<EntryBase>();
			return handle.Entries.Where(en => en.Name != "" && AppUtilities.GetDirectoryName(en.FullName.CorrectName()) == folder).Select(en => new EntryZipNet { entry = en })
.ToList<EntryBase>();
		}
		public override List<EntryBase> getFolders()
		{
			return handle.Entries.Where(en => en.Name == "").Select(en => new EntryZipNet { entry = en })
.ToList<EntryBase>();
		}

		#region IDisposable Support
		public override void Dispose(bool force = false)
		{
			// A cached archive ignores Dispose, even when force is true, and keeps its handle and
			// file open.
			if (IsCached) return;
			try
			{
				ZipDictionary?.Clear();
				ZipDictionary = null;
				handle?.Dispose();
				handle = null;
			}
			catch { }
		}

		#endregion
	}
	public class EntryZipNet : EntryBase
	{
		public ZipArchiveEntry entry;

		public override string Key => entry.FullName.CorrectName();
		public override MemoryStream GetMemStream()
		{
			try
			{
				return entry.Open().copyFromStream();
			}
			catch (Exception)
			{ }
			return null;
		}
		public override Stream GetNativeStream()
		{
			Stream stream = null;
			try
			{
				stream = entry.Open();
			}
			catch
			{
				stream = null;
			}
			return stream;
		}
		/// <summary>
		/// Falls back to 0 when the length cannot be read.
		/// </summary>
		public override long Size { get { try { return entry.GetLength(); } catch { } return 0; } }
	}
}

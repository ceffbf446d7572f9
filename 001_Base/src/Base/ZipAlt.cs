using System;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace Base
{
	public class ZipAlt : IDisposable
	{
		public static bool IsCaching { get; set; }

		static System.Collections.Generic.List<ZipAlt> cache;

		public static void openCache()
		{
			// The previous cache is closed first, so its readers are disposed rather than left
			// open and unreachable.
			closeCache();
			cache = new System.Collections.Generic.List<ZipAlt>();
			IsCaching = true;
		}

		public static void closeCache()
		{
			// The flag is cleared before the disposal loop so that IsCached returns false and each
			// ZipNet.Dispose really closes its archive instead of returning early.
			IsCaching = false;
			if (cache != null)
			{
				foreach (var z in cache)
					z.Dispose();
			}
			cache = null;
		}

		/// <summary>Whether this reader is held in the cache, so that its Dispose leaves it open.</summary>
		protected bool IsCached => IsCaching && cache.Contains(this);

		static ZipAlt cacheZip(ZipAlt a)
		{
			// Readers are inserted at the front, so the lookup in getZipAlt finds the most
			// recently opened reader for a path first.
			if (IsCaching)
				cache.Insert(0, a);
			return a;
		}

		/// <summary>
		/// Returns a cached reader when one matches the path, compared case-insensitively after
		/// CorrectSlash. Otherwise it tries ZipNet, then ZipIonic, then SharpCompressArchive,
		/// disposing each reader whose IsOk is false. It returns null when all of them fail.
		/// </summary>
		public static ZipAlt getZipAlt(string path, bool IsIonic = false)
		{
			if (IsCaching)
			{
				foreach (var cz in cache)
				{
					if (string.Compare(cz.path.CorrectSlash(), path.CorrectSlash(), true) == 0)
					{
						// With IsIonic set, a cached ZipNet for the same path is skipped, so only
						// a ZipIonic or SharpCompress reader can be reused.
						if (IsIonic && cz is ZipNet)
							continue;
						return cz;
					}
				}
			}

			if (!IsIonic)
			{
				ZipAlt z = new ZipNet(path);
				if (z.IsOk)
					return cacheZip(z);
				z.Dispose();
			}

			ZipAlt zz = new ZipIonic(path);
			if (zz.IsOk)
				return cacheZip(zz);
			zz.Dispose();

			ZipAlt a = new SharpCompressArchives.SharpCompressArchive(path);
			if (a.IsOk)
				return cacheZip(a);
			a.Dispose();

			return null;
		}

		/// <summary>
		/// Opens one entry and hands its stream and uncompressed size back through the ref
		/// parameters. The returned reader wraps only the open archive, without an entry map, and
		/// is not added to the cache.
		/// </summary>
		public static ZipAlt getZip(string zipfile, string entryname, ref Stream stream, ref long size)
		{
			try
			{
				ZipArchive arc = ZipFile.Open(zipfile, ZipArchiveMode.Read, System.Text.Encoding.GetEncoding("CP866"));
				ZipArchiveEntry en = arc.GetEntry(entryname);
				if (en == null)
					en = arc.GetEntry(entryname.Replace(@"\", "/"));
				// If neither lookup finds the entry, the archive is closed and the DotNetZip attempt
				// follows.
				if (en == null) { arc.Dispose(); throw new FileNotFoundException(entryname); }
				size = en.Length;
				stream = en.Open();
				if(stream == null)
					throw new Exception();
				return new ZipNet { Archive = arc };
			}
			catch
			{
				// Any failure of the first attempt, including a missing entry or a null stream,
				// reaches this DotNetZip attempt. It compares names case-sensitively.
				try
				{
					Ionic.Zip.ZipFile arc = Ionic.Zip.ZipFile.Read(zipfile, new Ionic.Zip.ReadOptions { Encoding = System.Text.Encoding.GetEncoding("CP866") });
					Ionic.Zip.ZipEntry en = arc.Entries.FirstOrDefault(en1 => string.Compare(en1.CorrectName(), entryname) == 0);
					if (en == null)
						en = arc.Entries.FirstOrDefault(en2 => string.Compare(en2.CorrectName(), entryname.Replace(@"\", "/")) == 0);
					// An entry absent from this archive too gives null, after the archive is
					// closed.
					if (en == null) { arc.Dispose(); return null; }
					size = en.UncompressedSize;
					stream = en.OpenReader();
					if (stream == null)
						throw new Exception();
					return new ZipIonic { arc = arc };
				}
				catch
				{
					return null;
				}
			}
		}

		protected string path { 
			get;
			set;
		}
		public bool IsOk { get; set; }
		public int EntriesCount { get; set; }

		/// <summary>
		/// Поток из последнего запроса
		/// </summary>
		public System.IO.Stream openedStream { get; set; }

		/// <summary>
		/// Возникла ли ошибка при инициализации (не путать с ошибкй формата)
		/// </summary>
		public bool HasError { get; set; }
		/// <summary>
		/// Описание ошибки при инициализации
		/// </summary>
		public string ErrorMessage { get; set; }

		public ZipAlt()
		{

		}
		public ZipAlt(string path)
		{
			this.path = path;
		}
		public virtual System.Collections.Generic.IEnumerable<string> getEntries()
		{
			return null;
		}

		public virtual System.Collections.Generic.IEnumerable<string> getByExt(string ext) {
			return null;
		}

		public virtual System.Collections.Generic.IEnumerable<string> getFolders()
		{
			return null;
		}

		public virtual System.Collections.Generic.IEnumerable<string> getFiles(string folder)
		{
			return null;
		}

		public virtual System.IO.Stream getStream(string filename)
		{
			return null;
		}

		public virtual long getEntrySize(string entryname)
		{
			return 0;
		}

		public virtual ZipArchiveEntry getEntry(string folder) => null;

		public virtual System.Collections.Generic.IEnumerable<ZipEntryInfo> getInfoList()
		{
			return null;
		}

		/// <summary>
		/// освободить ресурсы (закрыть потоки и пр.)
		/// </summary>
		public virtual void Dispose()
		{

		}
	}
	public class ZipNet : ZipAlt
	{
		/// <summary>
		/// Replaces each invalid character with '~', for example "a/b" becomes "a~b" as a file
		/// name. IsDirectory selects the smaller path character set. Null or empty input is
		/// returned unchanged.
		/// </summary>
		public static string removeInvalidChars(string path, bool IsDirectory)
		{
			char[] InvalidPathChars;
			if (IsDirectory)
				InvalidPathChars = System.IO.Path.GetInvalidPathChars();
			else
				InvalidPathChars = System.IO.Path.GetInvalidFileNameChars();

			var res = path;

			if (!string.IsNullOrEmpty(path))
			{
				string PathCopy = res;

				for (int i = 0; i < PathCopy.Length; i++)
				{
					char c = PathCopy[i];
					if (InvalidPathChars.Contains(c))
					{
						path = path.Replace(c, '~');
					}
				}
			}

			return path;
		}

		public static string getInvalidChars(string path)
		{
			return null;
		}

		public System.IO.Compression.ZipArchive Archive { get; set; }

		/// <summary>
		/// Keys are the CorrectName forms of the entry names and are matched case-insensitively, so
		/// getStream and getEntrySize ignore case.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, ZipArchiveEntry> map = new System.Collections.Generic.Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
		public ZipNet() { }

		public ZipNet(string path) : base(path)
		{
			try
			{
				Archive = System.IO.Compression.ZipFile.Open(path, ZipArchiveMode.Read, System.Text.Encoding.GetEncoding("CP866"));

				var sw = System.Diagnostics.Stopwatch.StartNew();

				foreach (var en in Archive.Entries)
				{
					var name = en.CorrectName();
					// When two entries differ only in case, the first one is kept. EntriesCount
					// therefore counts distinct names, not raw entries.
					if (!map.ContainsKey(name))
						map.Add(name, en);
				}

				EntriesCount = map.Count;
				sw.Stop();
			}
			catch (Exception ex)
			{
				// On failure IsOk stays false, which makes getZipAlt dispose this reader and try
				// the next one.
				HasError = true;
				ErrorMessage = ex.Message;
				return;
			}

			IsOk = true;
		}

		public override System.Collections.Generic.IEnumerable<string> getEntries()
		{
			return map.Values.Select(en => en.CorrectName());
		}

		public override System.Collections.Generic.IEnumerable<string> getByExt(string ext) {
			return map.Where(pair => pair.Key.EndsWith(ext, true, null)).Select(pair => pair.Key);
		}

		public override System.Collections.Generic.IEnumerable<string> getFolders()
		{
			// Entries whose Name is empty are directory entries. Those whose key ends with
			// config.IndexDirName are left out.
			return map.Where(pair => pair.Value.Name == "" && !pair.Key.EndsWith(config.IndexDirName)).Select(pair => pair.Key);
		}

		public override System.Collections.Generic.IEnumerable<string> getFiles(string folder)
		{
			System.Collections.Generic.IEnumerable<string> res = null;

			if (folder == null)
			{
				res = map.Where(pair => pair.Value.Name != "").Select(pair => pair.Key);
			}
			else
			{
				var fo = folder == "" ? "" : folder + @"\";

				// The key must equal the prefix plus the entry's own Name, so only direct children
				// match. For folder "docs", the key "docs\a.txt" with Name "a.txt" qualifies.
				res = map.Where(pair => pair.Key == fo + pair.Value.Name && pair.Value.Name != "").Select(pair => pair.Key);
			}

			return res;
		}

		public override System.IO.Stream getStream(string filename)
		{
			ZipArchiveEntry val;
			map.TryGetValue(filename, out val);
			if (val != null)
			{
				try
				{
					// The stream is also kept in openedStream as the stream from the last request.
					openedStream = val.Open();
				}
				catch (Exception)
				{
					return null;
				}
				return openedStream;
			}
			return null;
		}

		public override long getEntrySize(string folder)
		{
			ZipArchiveEntry val;
			map.TryGetValue(folder, out val);
			// This is the uncompressed length. An unknown name gives 0.
			if (val != null)
				return val.Length;
			return 0;
		}

		public override ZipArchiveEntry getEntry(string folder)
		{
			// The scan is linear. When no key matches, the default pair's null Value is returned.
			return map.FirstOrDefault(pair => string.Compare(pair.Key, folder, true) == 0).Value;
		}

		public override System.Collections.Generic.IEnumerable<ZipEntryInfo> getInfoList()
		{
			// file holds only the last name segment, not the full key.
			return map.Values.Select(en => new ZipEntryInfo() { file = en.Name, fullsize = en.Length, arcsize = en.CompressedLength });
		}

		public override void Dispose()
		{
			// A cached archive stays open for reuse and is released by closeCache instead.
			if (IsCached)
				return;
			// map is cleared here, so the query methods cannot be used after a real dispose.
			map = null;
			Archive?.Dispose();
			base.Dispose();
		}
	}
}

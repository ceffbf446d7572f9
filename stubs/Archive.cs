// Stand-in for the ZipStorer-like zip reader and writer that the parts call as
// WelviZa.Archives.Archive (the Cleaner), ZipSimple (Base) and Zip.ZipArchive (FParser). No
// registry serves it; it hands the work on to System.IO.Compression and has only the members
// that its callers call.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace WelviZa.Archives;

public class Archive : IDisposable
{
	readonly ZipArchive zip;
	readonly Stream target;
	readonly bool leaveOpen;
	readonly List<(string name, byte[] data, DateTime time)> added = new();

	Archive(ZipArchive zip) => this.zip = zip;

	Archive(Stream target, bool leaveOpen)
	{
		this.target = target;
		this.leaveOpen = leaveOpen;
	}

	/// <summary>One entry of the archive, named by its path inside it, with backslashes.</summary>
	public class ArchiveEntry
	{
		internal ZipArchiveEntry entry;
		public string FilePath => entry.FullName.Replace('/', '\\');
	}

	public enum ZipCompression { Deflate }

	/// <summary>Opens a zip file to read it; names not flagged as UTF-8 are read as CP866.</summary>
	public static Archive Open(string path, FileAccess access)
	{
		var stream = new FileStream(path, FileMode.Open, access);
		try
		{
			return new Archive(new ZipArchive(stream, ZipArchiveMode.Read, false, Encoding.GetEncoding("CP866")));
		}
		catch
		{
			stream.Dispose();
			throw;
		}
	}

	/// <summary>Starts a new archive that is written into the stream when it is disposed.</summary>
	public static Archive Create(Stream stream, string comment, bool leaveOpen) => new(stream, leaveOpen);

	/// <summary>Names are written in UTF-8, flagged as such where they are not plain ASCII.</summary>
	public bool EncodeUTF8 { get; set; }

	/// <summary>The file entries, without the folder entries.</summary>
	public IEnumerable<ArchiveEntry> EntryInfoFiles =>
		zip.Entries.Where(e => !e.FullName.EndsWith("/")).Select(e => new ArchiveEntry { entry = e });

	/// <summary>
	/// The file names of the entries by their folder inside the archive, both with backslashes;
	/// the root is "". The values are left empty.
	/// </summary>
	public Dictionary<string, Dictionary<string, int?>> CreateCatalog()
	{
		var catalog = new Dictionary<string, Dictionary<string, int?>>(StringComparer.OrdinalIgnoreCase);
		foreach (var entry in EntryInfoFiles)
		{
			string path = entry.FilePath;
			int slash = path.LastIndexOf('\\');
			string folder = slash < 0 ? "" : path.Substring(0, slash);
			if (!catalog.TryGetValue(folder, out var files))
				catalog.Add(folder, files = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase));
			files[path.Substring(slash + 1)] = null;
		}
		return catalog;
	}

	/// <summary>Writes the entry's unpacked bytes into the stream.</summary>
	public void WriteEntryToStream(ArchiveEntry entry, Stream target)
	{
		using var source = entry.entry.Open();
		source.CopyTo(target);
	}

	/// <summary>Adds the rest of the stream as an entry of a created archive.</summary>
	public void AddStream(ZipCompression method, string name, Stream source, DateTime modified, string comment)
	{
		var data = new MemoryStream();
		source.CopyTo(data);
		added.Add((name, data.ToArray(), modified));
	}

	/// <summary>Writes a created archive, with the entries added so far, to a file.</summary>
	public void Save(string path)
	{
		using var file = File.Create(path);
		Write(file, false);
	}

	void Write(Stream stream, bool leaveStreamOpen)
	{
		using var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveStreamOpen);
		foreach (var (name, data, time) in added)
		{
			var entry = archive.CreateEntry(name, CompressionLevel.Optimal);
			entry.LastWriteTime = time;
			using var output = entry.Open();
			output.Write(data, 0, data.Length);
		}
	}

	/// <summary>Closes the archive as Dispose does; its one caller closes a read archive with false.</summary>
	public void Close(bool flush) => Dispose();

	/// <summary>Closes a read archive and its file, or writes a created one into its stream.</summary>
	public void Dispose()
	{
		zip?.Dispose();
		if (target != null)
			Write(target, leaveOpen);
	}
}

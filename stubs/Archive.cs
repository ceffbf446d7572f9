// Stand-in for the ZipStorer-like zip reader that the parts call as WelviZa.Archives.Archive
// (the Cleaner), ZipSimple (Base) and Zip.ZipArchive (FParser). No registry serves it; it hands
// the work on to System.IO.Compression and has only the members that its callers call.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace WelviZa.Archives;

public class Archive
{
	readonly ZipArchive zip;

	Archive(ZipArchive zip) => this.zip = zip;

	/// <summary>One entry of the archive, named by its path inside it.</summary>
	public class ArchiveEntry
	{
		internal ZipArchiveEntry entry;
		public string FilePath => entry.FullName;
	}

	/// <summary>Opens a zip file to read it.</summary>
	public static Archive Open(string path, FileAccess access)
	{
		var stream = new FileStream(path, FileMode.Open, access);
		try
		{
			return new Archive(new ZipArchive(stream, ZipArchiveMode.Read));
		}
		catch
		{
			stream.Dispose();
			throw;
		}
	}

	/// <summary>The file entries, without the folder entries.</summary>
	public IEnumerable<ArchiveEntry> EntryInfoFiles =>
		zip.Entries.Where(e => !e.FullName.EndsWith("/")).Select(e => new ArchiveEntry { entry = e });

	/// <summary>Writes the entry's unpacked bytes into the stream.</summary>
	public void WriteEntryToStream(ArchiveEntry entry, Stream target)
	{
		using var source = entry.entry.Open();
		source.CopyTo(target);
	}

	/// <summary>Closes the archive and its file. It is only read, so there are no changes to keep.</summary>
	public void Close(bool keepChanges) => zip.Dispose();
}

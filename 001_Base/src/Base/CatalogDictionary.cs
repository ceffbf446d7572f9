using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
namespace Base
{
	///<summary>Class of the reading and parsing catalogs</summary>
	public class CatalogDictionary
	{
		/// <summary>Parse each catalog and create structure for search by file name and catalog</summary>
		public List<Dictionary<string,Dictionary<string,int?>>> dictList =
			                                        new List<Dictionary<string,Dictionary<string,int?>>>();
		/// <summary>Count of entries added while parsing</summary>
		internal int TotalEntries;
		internal string rootPath;
		/// <summary>parse time in seconds</summary>
		internal double ElapsedSeconds;
		internal bool isFinished;
		/// <summary>Current count of loaded entries</summary>
		internal int CountAllEntries()
		{
			// Counts folder keys, not files, so it differs from TotalEntries.
			return dictList.Sum(d=>d.Count);
		}
		/// <summary>
		/// True if any catalog has folder key "entry" holding file "fname", both case-insensitive.
		/// </summary>
		public bool Contain(string entry, string fname)
		{
			foreach(var d in dictList)
			{
				Dictionary<string,int?> d1;
				if(d.TryGetValue(entry, out d1))
					if(d1.ContainsKey(fname))
						return true;
			}
			return false;
		}
		/// <summary>Contains a list of bad zip-archives by catalog</summary>
		public List<string> badZip = new List<string>();
		/// <summary>indicates that the parsing should be stopped now</summary>
		public bool IsStopped;
		/// <summary>the number of loaded catalogs</summary>
		int countCatalog;
		/// <summary>thread reference</summary>
		public Task task;
		/// <summary>runs in the background the catalogs parsing</summary>
		/// <param name="pathCatalogs">list of catalog names to parse</param>
		/// <returns>reference to the thread</returns>
		public Task run(List<string> pathCatalogs)
		{
			// Builds one dictionary per catalog, appended to dictList in the order of
			// pathCatalogs.
			task = new Task(()=>
			                {
			                	Stopwatch timer = Stopwatch.StartNew();
			                	foreach(string catalog in pathCatalogs)
			                	{
			                		// The root length is kept for every nested folder so Substring
			                		// gives a root-relative path, e.g. root "D:\lib" (6 chars) and
			                		// "D:\lib\a\b" give "\a\b", then "a\b" after trimming; the
			                		// root itself gives "".
			                		int depth = catalog.Length;
			                		Dictionary<string,Dictionary<string,int?>> d =
			                			new Dictionary<string,Dictionary<string,int?>>(StringComparer.OrdinalIgnoreCase);
			                		dictList.Add(d);
			                		readCatalog(catalog, depth, ref d);
			                	}
			                	// Set only after every catalog is read, also when stopped early.
			                	countCatalog = dictList.Count;
			                	timer.Stop();
			                	// E.g. 2500 ms gives 2.5.
			                	ElapsedSeconds = timer.ElapsedMilliseconds / 1000.0;
			                });
			task.Start();
			return task;
		}
		public void Stop()
		{
			// Only a flag: readCatalog checks it between folders and files, so an archive already
			// being read finishes first.
			IsStopped = true;
		}
		/// <summary>parse each catalog recursive, save parse result into "dictList"</summary>
		void readCatalog(string catalog, int depth, ref Dictionary<string,Dictionary<string,int?>> Dict)
		{
			if(IsStopped)
				return;
			string code = AppUtilities.GetFileName(catalog);
			// A skipped folder's whole subtree is skipped too.
			if(string.Compare(code, "_indexes", true) == 0)//exclude useless indexes
				return;
			if(string.Compare(code, "_inpx_", true) == 0)//exclude useless indexes
				return;
			string path =
				AppUtilities.TrimSeparator(catalog.Substring(depth));
			var d = new Dictionary<string,int?>(StringComparer.OrdinalIgnoreCase);
			string[] ffs = null;
			try
			{
				// An unreadable folder is skipped together with its subfolders.
				ffs = Directory.GetFiles(catalog, "*.*");
			}
			catch
			{
				return;
			}
			foreach(string f in ffs)
			{
				if(IsStopped)
					break;
				var fileName = AppUtilities.GetFileName(f);
				// A zip with a book extension inside its name, e.g. "x.fb2.zip", stays a single
				// file; other zips are opened and each inner folder becomes a key.
				if(fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
				   && !isBook(fileName))//some zips is not books
				{
					d.Add(fileName, null);
					try
					{
						Dictionary<string,Dictionary<string,int?>> dz =
							WelviZa.Archives.Archive.Open(f, FileAccess.Read).CreateCatalog();
						foreach(var dd in dz)
						{
							// Empty inner folders get no key.
							if(dd.Value.Count > 0)
							{
								// E.g. "a\b" + "lib.zip" + "sub" gives "a\b\lib.zip\sub".
								string entry = AppUtilities.TrimSeparator($"{path}\\{fileName}\\{dd.Key}");
								Dict.Add(entry, dd.Value);
								TotalEntries += dd.Value.Count;
							}
						}
					}
					catch
					{
						// Any exception here, including a duplicate key from Dict.Add, lists the
						// zip as bad.
						badZip.Add(f);
					}
				}
				else
					d.Add(fileName, null);
			}
			// A folder without files adds no key, and an existing key keeps its first value.
			if(d.Count > 0 && !Dict.ContainsKey(path))
				Dict.Add(path, d);
			TotalEntries += d.Count;
			string[] cats = null;
			try
			{
				cats = Directory.GetDirectories(catalog);
			}
			catch
			{
				return;
			}
			foreach(string c in cats)
				readCatalog(c, depth, ref Dict);
		}
		/// <summary>
		///  visible if file is 'ready' book:
		///  fb2, epub, pdf, djvu, mobi, doc
		/// </summary>
		bool isBook(string fileName)
		{
			// Takes the extension before the last one: "book.fb2.zip" gives ".fb2", "lib.zip"
			// gives "" and false.
			string ext = AppUtilities.GetExtension(Path.GetFileNameWithoutExtension(fileName));
			if(!string.IsNullOrEmpty(ext))
			{
				if(string.Equals(ext, ".fb2", StringComparison.OrdinalIgnoreCase))
					return true;
				if(string.Equals(ext, ".epub", StringComparison.OrdinalIgnoreCase))
					return true;
				if(string.Equals(ext, ".pdf", StringComparison.OrdinalIgnoreCase))
					return true;
				if(string.Equals(ext, ".djvu", StringComparison.OrdinalIgnoreCase))
					return true;
				if(string.Equals(ext, ".mobi", StringComparison.OrdinalIgnoreCase))
					return true;
				if(string.Equals(ext, ".doc", StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
namespace Base
{
	public class ZipSimpleCache : IDisposable
   {
		/// <summary>
		/// Archive path to its entry names, compared case-insensitively; each archive's directory
		/// is read once per instance.
		/// </summary>
		Dictionary<string,List<string>> dzips = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		List<string> getNames(string ZipName)
		{
	      //return catalog of zip
			List<string> names;
			if(dzips.TryGetValue(ZipName, out names))
	         return names;
			try
			{
		      using var z = WelviZa.Archives.Archive.Open(ZipName, FileAccess.Read);
		      names = z.EntryInfoFiles.Select(en=>en.FilePath).ToList();
				// Only successful reads are cached, so an unreadable archive is reopened on every
				// lookup and always yields an empty list.
				dzips.Add(ZipName, names);
		      return names;
			}
			catch
			{
				return new List<string>();
			}
		}
 		/// <summary>
 		/// <para>Проверка на существование файла в архиве или в папке: полное имя файла со всеми типами слэшей</para>
 		/// </summary>
 		/// <param name="fullname">полное имя файла</param>
 		/// <returns>true, если файл существует и false, если файл не существует</returns>
		public bool CheckExists(string fullname)
		{
			FileRec f = new FileRec(fullname);
			if(!f.Exists)
				return false;
			if(f.IsSingle)
				return true;
	      // Entry names are compared case-insensitively.
	      return getNames(f.ExistsFile).Contains(f.EntryName, StringComparer.OrdinalIgnoreCase);
		}
		public void Dispose()
		{
			// Archives are closed in getNames already, so only the cached names are dropped.
			dzips.Clear();
		}
	}
}

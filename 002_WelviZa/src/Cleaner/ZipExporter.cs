using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelviZa.Cleaner
{
	/// <summary>
	/// Copies the named entries of a library zip into the zip of the same name in a target folder,
	/// adding to it when it is there already. The folder is made when it is missing.
	/// </summary>
	public class ZipExporter
	{
		readonly string srcZip;
		readonly string targetDir;
		readonly List<string> names;

		/// <summary>Hears every save step; setting Cancel on it stops the save.</summary>
		public event Action<SaveProgressEventArgs> SaveProgress;

		public ZipExporter(string srcZip, string targetDir, List<string> names)
		{
			this.srcZip = srcZip;
			this.targetDir = targetDir;
			this.names = names;
		}

		/// <summary>Returns null, or the error's text.</summary>
		public string run()
		{
			try
			{
				Directory.CreateDirectory(targetDir);
				string target = Path.Combine(targetDir, Path.GetFileName(srcZip));
				using var source = ZipFile.Read(srcZip);
				using var zip = File.Exists(target) ? ZipFile.Read(target) : new ZipFile(target);
				foreach (var name in names)
				{
					var data = new MemoryStream();
					(source[name] ?? throw new FileNotFoundException(name, name)).Extract(data);
					zip.UpdateEntry(name, data.ToArray());
				}
				zip.SaveProgress += (s, e) => SaveProgress?.Invoke(e);
				zip.Save();
				return null;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}
	}
}

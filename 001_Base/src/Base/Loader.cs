/*
 * Lets the user pick books either as several files or as one folder, then hands them to the shared
 * loading process of BaseLoader. Each Load opens the History for the inpx path and creates
 * loadinfo before it calls processFiles, because processFiles reads both. processFiles calls the
 * extractFiles override on a background task, and each candidate file goes through addOneFile.
 * FolderLoader walks the chosen folder recursively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Readers;
using Ionic.Zip;
namespace Base
{
	public class FileLoader : BaseLoader
	{
		string[] inpfiles;
		public FileLoader(string inpXmlPath, string initDirectory, bool isfitreader)
		{
			inpfile = inpXmlPath;
			inidir = initDirectory;
			IsFitReader = isfitreader;
		}
		/// <summary>
		/// Load using standard WIndows dialog
		/// </summary>
		/// <param name="dialogCaption">name of the target folder shown in the dialog title</param>
		public override LoaderInfo Load(string dialogCaption)
		{
			var ofd = new System.Windows.Forms.OpenFileDialog();
			// Without IsFitReader no filter is set, so every file type can be chosen.
			if(IsFitReader)
				ofd.Filter = "|*.fb2;*.epub;*.rtf;*.txt;*.zip;*.rar;*.7z|All files (*.*)|*.*";
			ofd.Multiselect = true;
			if(!string.IsNullOrEmpty(dialogCaption))
				ofd.Title = "Добавить файлы в папку \"" + dialogCaption + "\"";
			ofd.InitialDirectory = inidir;
			if(ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return null;
			if(ofd.FileName == null)
				return null;
			timer = Stopwatch.StartNew();
			history = new History(inpfile);
			if(!history.IsOk)
				return null;
			loadinfo = new LoaderInfo();
			// FileName is the first selected file, so its directory becomes the next start folder.
			loadinfo.inidir = Path.GetDirectoryName(ofd.FileName);
			// This must be set before processFiles, whose background task reads it through
			// extractFiles.
			inpfiles = ofd.FileNames;
			return processFiles();
		}
		protected override void extractFiles()
		{
			foreach(string f in inpfiles)
			{
				// The stop flag is checked only between files, so an archive already being listed
				// finishes first.
				if(IsStopped)
					return;
				addOneFile(f);
			}
		}
	}
	public class FolderLoader : BaseLoader
	{
		public FolderLoader(string inpXmlPath, string initDirectory, bool isfitreader)
		{
			inpfile = inpXmlPath;
			inidir = initDirectory;
			IsFitReader = isfitreader;
		}
		/// <summary>
		/// Load using external folder dialog
		/// </summary>
		public override LoaderInfo Load(string dialogCaption)
		{
			var dialog = new CommonOpenFileDialog();
			dialog.IsFolderPicker = true;
			dialog.EnsureFileExists = true;
			dialog.Multiselect = false;
			dialog.Title = "Выбрать папку";
			dialog.InitialDirectory = inidir;
			if(dialog.ShowDialog() == CommonFileDialogResult.Ok)
			{
				timer = Stopwatch.StartNew();
				history = new History(inpfile);
				if(!history.IsOk)
					return null;
				loadinfo = new LoaderInfo();
				loadinfo.inidir = dialog.FileName;
				return processFiles();
			}
			return null;
		}
		protected override void extractFiles()
		{
			addFiles(loadinfo.inidir);
		}
		void addFiles(string dname)
		{
			// A folder named like config.IndexDirName is skipped with all its subfolders; case and
			// trailing separators are ignored.
			if(string.Equals(AppUtilities.TrimSeparator(AppUtilities.GetFileName(dname)),
			                 AppUtilities.TrimSeparator(config.IndexDirName), StringComparison.OrdinalIgnoreCase))
				return;
			List<string> l = null;
			try
			{
				l = Directory.GetFiles(dname, "*.*", SearchOption.TopDirectoryOnly).ToList();
			}
			catch
			{
				// An unreadable folder adds nothing and is not descended into.
				return;
			}
			if(l != null)
				foreach(string f in l)
				{
					// After a stop this call returns without visiting its subfolders.
					if(progressWin.IsStopped)
						return;
					addOneFile(f);
				}
			List<string> ld = null;
			try
			{
				ld = Directory.GetDirectories(dname, "*.*", SearchOption.TopDirectoryOnly).ToList();
			}
			catch
			{
				// Files of this folder stay added even when its subfolders cannot be listed.
				return;
			}
			if(ld != null)
				foreach(string x in ld)
					addFiles(x);
		}
	}
}

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Readers;
using Ionic.Zip;
namespace Base
{
	/// <summary>
	/// A subclass sets inpfile and inidir, overrides Load and extractFiles, and calls processFiles.
	/// </summary>
	public class BaseLoader
	{
		ArcCacheHandle _cache;
		public ArcCacheHandle cache
		{
			get{return _cache;}
			set{_cache = value;}
		}
		#region extract
		/// <summary>to add all of contain files</summary>
		protected virtual void extractFiles()
		{
		}
		/// <summary>generate one entry for file 'file'</summary>
		/// <param name="file">source file</param>
		protected void addOneFile(string file)
		{
			// Normalized here so fullName matches the normalized history paths in processFiles.
			file = ZipExtensions.CorrectSlash(file);
			var frec = new FileRec(file, cache);
			if(AppUtilities.IsAnyArchiveExt(file))
			{
				frec.Init(RecOpt.exists | RecOpt.trynested);
				if(frec.IsNested)
				{
					// A nested archive is added as one record without the cache handle; its
					// contents are not listed.
					frec.cache = null; //a nested archive not open
					tryadd(frec);
					return;
				}
				var a = ArchiveBase.OpenArchive(file, cache);
				if(null != a)
				{
					// The stop flag is passed by ref so listing can end early.
					foreach(var f in a.ListFiles(ref progressWin.IsStopped))
					{
						f.cache = cache;
						tryadd(f);
						if(progressWin.IsStopped)
							break;
					}
					a.Dispose(false);
				}
			}
			else
				tryadd(frec);
		}
		#endregion

		#region generic properties and var
		/// <summary>struct for filename generation</summary>
		List<FileRec> _frecList = new List<FileRec>();
		protected List<FileRec> frecList
		{
			get{return _frecList;}
			set{_frecList = value;}
		}
		/// <summary>path to source inpx file</summary>
		string _inpfile;
		protected string inpfile
		{
			get{return _inpfile;}
			set{_inpfile = value;}
		}
		/// <summary>path to current directory</summary>
		string _inidir;
		protected string inidir
		{
			get{return _inidir;}
			set{_inidir = value;}
		}
		/// <summary>screen of HomeWindow o FitReaderWindow?</summary>
		bool _IsFitReader;
		protected bool IsFitReader
		{
			get{return _IsFitReader;}
			set{_IsFitReader = value;}
		}
		/// <summary>stopwatch for calculation of full time of process</summary>
		System.Diagnostics.Stopwatch _timer;
		protected System.Diagnostics.Stopwatch timer
		{
			get{return _timer;}
			set{_timer = value;}
		}
		/// <summary>Is file extracting (for loops on catalogs) stopped now?</summary>
		bool _IsStopped;
		protected bool IsStopped
		{
			get{return _IsStopped;}
			set{_IsStopped = value;}
		}
		/// <summary>object inpXmlPath</summary>
		History _history;
		protected History history
		{
			get{return _history;}
			set{_history = value;}
		}
		/// <summary>dialog window for show Load process</summary>
		LoadProgress _progressWin;
		protected LoadProgress progressWin
		{
			get{return _progressWin;}
			set{_progressWin = value;}
		}
		LoaderInfo _loadinfo;
		protected LoaderInfo loadinfo
		{
			get{return _loadinfo;}
			set{_loadinfo = value;}
		}		
		#endregion
		/// <summary>scan all of filenames, extract books, create and show progress window</summary>
		/// <returns>information of new end selected books for HomeWindow new books</returns>
		protected LoaderInfo processFiles()
		{
			// Uses the same case rule and slash normalization as the lookup below.
			var processedPaths = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
			Window window = Application.Current.MainWindow;
			progressWin = new LoadProgress();
			progressWin.Owner = window;
			// Work runs on a worker while ShowDialog blocks the UI thread; the worker closes the
			// dialog when done, which ends ShowDialog.
			Task extracttask = Task.Factory.StartNew(()=>
			{
				cache = new ArcCacheHandle();
				try
				{
					// History paths are gathered alongside extractFiles; hth.Wait ensures the set is
					// complete before lookups.
					Task hth = Task.Factory.StartNew(()=>
					{
						foreach(var h in history.Items)
							processedPaths.Add(ZipExtensions.CorrectSlash(h.filePath));
					});
					extractFiles();
					hth.Wait();
					int _cnt = 0;
					for(int i = 0; i < frecList.Count; i++)
					{
						// Releases the previous record so the list holds only the current one.
						if(i > 0)
							frecList[i-1] = null;//uncache prev item
						var frec = frecList[i];
						if(IsStopped || progressWin.IsStopped)
							break;
						if(!processedPaths.Contains(ZipExtensions.CorrectSlash(frec.fullName)))
						{
							RecordInfo rinfo = Adapter.getRecord(frec);
							if(!rinfo.HasError && rinfo.record != null)
							{
								// The first record added wins; if none is added, Load returns null.
								if(loadinfo.firstSelected == null)
									loadinfo.firstSelected = rinfo.record;
								history.xml.addinp(rinfo.record.bookLine);
								progressWin.ProgressCount = ++_cnt;
							}
							// Released whether or not the record was added.
							rinfo.Dispose();
						}
					}
				}
				finally
				{
					// Runs also after a stop or an error, otherwise ShowDialog would never return.
					window.Dispatcher.Invoke((Action)(()=>
					                                  {
					                                  	progressWin.Close();
					                                  }));
					frecList.Clear();
					cache.Dispose();
				}
			});
			progressWin.ShowDialog();
			extracttask.Wait();
			// Saved also after a stop, so records added before it are kept.
			history.Save();
			if(loadinfo.firstSelected != null)
				return loadinfo;
			return null;
		}
		public virtual LoaderInfo Load(string dialogCaption)
		{
			return null;
		}
		protected void tryadd(FileRec frec)
		{
			try
			{
				frecList.Add(frec);
				frec.RefreshSize();
			}
			catch{}
			// Updated even when Add or RefreshSize threw; a record whose RefreshSize threw stays
			// in the list.
			progressWin.ExtractCount = frecList.Count;
		}
	}
}

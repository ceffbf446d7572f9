/*
 * Prepares and runs a per-catalog zip export for a Sync. prepare turns each entry of
 * sync.catalogsDict into an ExportCatalog row that counts its books and the archive entries picked
 * for export, and puts a bold totals row at index 0. The target folder comes from settings or a
 * folder dialog, and each change re-runs ApplyTargetCatalog on every non-total row to refresh the
 * target file size and a time estimate. exportRun starts runner on a worker task, which passes
 * each unfinished row to process; process zips the row's files into the target with ZipExporter,
 * reports progress, and stops early once IsBreak is set. processEvent is called before each row
 * and with null when the run ends.
 */
using AppConfigStore;
using Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ionic.Zip;
using System.Windows;

namespace WelviZa.Cleaner
{
	/// <summary>
	/// Holds a row's counters and progress flags; the five flag setters raise PropertyChanged on
	/// every assignment, even when the value does not change.
	/// </summary>
	public class RunBase : INotifyPropertyChanged
	{
		private int _Progress;
		private string _ProgressMsg;
		private bool _IsOk;
		private bool _IsRunning;
		private bool _IsCompleted;

		public string entryname { get; set; }
		public int total { get; set; }
		/// <summary>
		/// Text form of delete, e.g. 0 gives "0" and 7 gives "7".
		/// </summary>
		public string deleteStr => delete != 0 ? delete.ToString() : "0";
		public int delete { get; set; }
		public bool IsBold { get; set; }
		public int Progress { get { return _Progress; } set { _Progress = value; SetProperty(nameof(Progress)); } }
		public string ProgressMsg { get { return _ProgressMsg; } set { _ProgressMsg = value; SetProperty(nameof(ProgressMsg)); } }
		public bool IsOk { get { return _IsOk; } set { _IsOk = value; SetProperty(nameof(IsOk)); } }
		public bool IsRunning { get { return _IsRunning; } set { _IsRunning = value; SetProperty(nameof(IsRunning)); } }
		public bool IsCompleted { get { return _IsCompleted; } set { _IsCompleted = value; SetProperty(nameof(IsCompleted)); } }

		public RunBase() { }
		public RunBase(string entryname)
		{
			this.entryname = entryname;
		}
		
		public virtual event PropertyChangedEventHandler PropertyChanged;
			
		/// <summary>
		/// Exceptions thrown by any handler are swallowed, so a failing binding cannot break the
		/// code that set a property.
		/// </summary>
		protected void SetProperty(string name)
		{
			try
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
			catch { }
		}
	}
	
	public class RunExport : INotifyPropertyChanged
	{
		public Sync sync { get; set; }
		/// <summary>
		/// Invoked without a null check by process and runner, so it must be set before exportRun.
		/// </summary>
		public Action<ExportCatalog> processEvent { get; set; }

		private List<ExportCatalog> _catalogsList = new List<ExportCatalog>();
		public List<ExportCatalog> catalogsList { get { return _catalogsList; } set { _catalogsList = value; } }

		public string defaultTargetCatalog { get; set; }

		private bool _IsDefaultTarget;
		public bool IsDefaultTarget { get { return _IsDefaultTarget; } set { _IsDefaultTarget = value; OnChanged(nameof(IsDefaultTarget)); } }
		
		private string _targetCatalog;
		public string targetCatalog

		{
			get
			{
				if (string.IsNullOrWhiteSpace(_targetCatalog)) return defaultTargetCatalog;
				else return _targetCatalog;
			}
			set
			{
				// A target equal to the source catalog, compared case-insensitively after
				// TrimSeparator, is refused: the setter calls itself with null, which clears the
				// field, notifies and recalculates, then returns.
				if (string.Compare(AppUtilities.TrimSeparator(sync.Catalog), AppUtilities.TrimSeparator(value), true) == 0)
				{
					targetCatalog = null;
					return;
				}
				if (string.IsNullOrWhiteSpace(value)) _targetCatalog = null;
				else
				{
					try
					{
						// The setting is blanked first, so if storing the new value throws, no
						// stale folder stays saved; the catch then clears the target through the
						// setter.
						AppSettings.SetValue("lastTargetCatalog", "");
						_targetCatalog = value;
						AppSettings.SetValue("lastTargetCatalog", value);
					}
					catch
					{
						targetCatalog = null;
					}
				}
				OnChanged(nameof(targetCatalog));
				// Every set, clearing included, refreshes each row's target info and the total
				// estimate.
				recalcTargetSize();
			}
		}

		/// <summary>
		/// The totals row built by prepare; recalcTargetSize keeps its exportTime as the sum of the
		/// other rows.
		/// </summary>
		private ExportCatalog outPut;

		private void recalcTargetSize()
		{
			double exportTime = 0;
			// Starts at 1 because index 0 holds the totals row, which only receives sums. Before
			// prepare the list is empty and the loop does nothing.
			for (int i = 1;  i < catalogsList.Count; i++)
			{
				catalogsList[i].ApplyTargetCatalog(targetCatalog);
				exportTime += catalogsList[i].exportTime;
			}
			if (outPut != null) outPut.exportTime = exportTime;
		}

		private bool _IsBreak;
		public bool IsBreak { get { return _IsBreak; } set { _IsBreak = value; OnChanged(nameof(IsBreak)); } }

		private long _exportedSizeZip;
		public long exportedSizeZip { get { return _exportedSizeZip; } set { _exportedSizeZip = value; OnChanged(nameof(exportedSizeZip)); } }
		private string _totalExportSizeStr;
		public string totalExportSizeStr { get { return _totalExportSizeStr; } set { _totalExportSizeStr = value; } }
		public string exportSizeStr => AppUtilities.sizeToStringConvert(exportedSizeZip, true);

		private ProcessStatus _status;
		public ProcessStatus status { get { return _status; } set { _status = value; OnChanged(nameof(status)); } }

		public RelayCommand selectTargetComm { get; set; }

		public RunExport(Sync sync)
		{
			this.sync = sync;
			selectTargetComm = new RelayCommand(selectTarget, commFilter);

			// The targetCatalog getter falls back to this path whenever no target is stored.
			defaultTargetCatalog = Path.Combine(sync.Catalog, "cleaner.bat");
		}

		private void selectTarget()
		{
			// Falls back to the source catalog when no folder was saved or it no longer exists.
			string defpath = AppSettings.GetValue("lastTargetCatalog");
			if (!Directory.Exists(defpath)) defpath = sync.Catalog;

			FolderBrowserDialog dlg = new FolderBrowserDialog
			{
				SelectedPath = defpath,
				Description = "Выберите каталог для формирования выходного файла",
			};

			if (dlg.ShowDialog() == DialogResult.OK && Directory.Exists(dlg.SelectedPath))
			{
				// Picking the source catalog itself stores an empty setting and clears the target,
				// so the getter returns the default path.
				if (string.Compare(AppUtilities.TrimSeparator(sync.Catalog), AppUtilities.TrimSeparator(dlg.SelectedPath), true) == 0)
				{
					AppSettings.SetValue("lastTargetCatalog", "");
					this.targetCatalog = null;
				}
				else
				{
					AppSettings.SetValue("lastTargetCatalog", dlg.SelectedPath);
					this.targetCatalog = dlg.SelectedPath;
				}
			}
		}

		public bool prepare()
		{
			// Runs while catalogsList is still empty, so the recalculation inside the setter
			// touches no rows; the explicit recalcTargetSize below applies the target to the new
			// rows.
			this.targetCatalog = AppSettings.GetValue("lastTargetCatalog");

			int total = 0;
			int exportCount = 0;
			long totalSize = 0;
			long totalSyncSize = 0;
			double exportTime = 0;
			foreach (var p in sync.catalogsDict)
			{
				var cat = new ExportCatalog(p.Key);
				// init returns true in every case as written, so each catalog gets a row.
				if (cat.init(p.Value))
				{
					catalogsList.Add(cat);
					total += cat.total;
					exportCount += cat.exportCount;
					totalSize += cat.zipSize;
					totalSyncSize += cat.zipExportSize;
					exportTime += cat.exportTime;
				}
			}
			// IsCompleted = true makes runner skip this totals row.
			outPut = new ExportCatalog("Всего")
			{
				total = total, exportCount = exportCount, targetFileSize = AppUtilities.sizeToStringConvert(totalSyncSize, true),
				zipSize = totalSize, zipExportSize = totalSyncSize, exportTime = exportTime,
				IsBold = true , IsCompleted = true, IsTargetExists = true
			};
			catalogsList.Insert(0, outPut);

			totalExportSizeStr = AppUtilities.sizeToStringConvert(totalSyncSize, true);
			recalcTargetSize();
			return true;
		}

		public void exportRun()
		{
			// A finished run is not repeated; a stopped run can be restarted, and rows already
			// completed are skipped.
			if (status == ProcessStatus.completed)
			{
				System.Windows.MessageBox.Show("Обмен вполне успешно завершен.\nБольше работы не предвидится.\nв списке отчетов, заново читываем", "");
				return;
			}

			this.status = ProcessStatus.run;
			// The worker runs off the UI thread, so property change handlers and processEvent are
			// called from it.
			Task.Factory.StartNew(runner);
		}

		private bool process(ExportCatalog cat)
		{
			// Called for every row handed over, even those with nothing to export, which then
			// count as success.
			processEvent(cat);
			if (cat.zipExportSize == 0) return true;

			cat.IsRunning = true;
			cat.HasError = false;
			Stopwatch sw = Stopwatch.StartNew();
			try
			{
				ZipExporter ziper = new ZipExporter(
					Path.Combine(sync.Catalog, cat.entryname),
					targetCatalog,
					cat.exportEntryList.Select(en => en.file).ToList());

				if (ziper == null) throw new Exception("Отказ создания класса экспорта");

				ziper.SaveProgress += (e) =>
				{
					// Progress is the percent of entries written, e.g. 3 of 12 entries gives 25.
					if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
						cat.Progress = (int)(100.0 * e.EntriesSaved / e.EntriesTotal);

					// Setting Cancel asks the zip library to stop saving.
					if (IsBreak)
						e.Cancel = true;
				};
				// run returns an error text, or null on success; reinit follows either way so the
				// shown target size matches the disk.
				string exc = ziper.run();
				cat.reinit();
				if (exc != null) throw new Exception(exc);
				// A cancelled row is left incomplete so a later run processes it again.
				if (IsBreak) return true;

				// Whole seconds by integer division, e.g. 2500 ms shows as 2.
				cat.ProgressMsg = "завершено за " + (sw.ElapsedMilliseconds / 1000).ToString() + "сек.";

				exportedSizeZip += cat.zipExportSize;
				cat.IsOk = true;
				cat.IsCompleted = true;
				return true;
			}
			catch (Exception exc)
			{
				cat.Error = exc.Message;
				cat.IsOk = false;
				cat.HasError = true;
			}
			finally
			{
				// Runs on every exit path, including the early return after a break.
				cat.Progress = 0;
				cat.IsRunning = false;
			}
			return false;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		
		private void OnChanged(string name)
		{
			try
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
			catch { }
		}
		private bool commFilter()
		{
			// Enables the folder command only while no export is running.
			return (status != ProcessStatus.run);
		}
		#region private methods
		private void runner()
		{
			int errs = 0;
			foreach (var cat in catalogsList)
			{
				// Skips the totals row, rows with nothing to export and rows finished in an
				// earlier run.
				if (cat.IsCompleted) continue;
				if (IsBreak) break;
				// A failed row stays incomplete with HasError set, and the loop goes on to the
				// next row.
				if (!process(cat) && !IsBreak) errs++;
				Thread.Sleep(33);
			}
			if (IsBreak)
			{
				// IsBreak is reset so the next exportRun is not stopped at once. Without a break
				// the status becomes completed even if rows failed.
				IsBreak = false;
				errs = 0;
				this.status = ProcessStatus.stopped;
			}
			else this.status = ProcessStatus.completed;
			
			// null tells the listener that the run has ended.
			processEvent(null);
		}
		#endregion
	}

	public class ExportCatalog : ExportBase
	{
		public int exportCount { get; set; }
		public long totalSize { get; set; }
		public long zipSize { get; set; }
		public string booksStr { get { return total.ToString() + " / " + exportCount.ToString(); } }
		public string zipSizeStr { get { return AppUtilities.sizeToStringConvert(zipSize, false); } }
		public long zipExportSize { get; set; }
		public string zipExportSizeStr { get { return AppUtilities.sizeToStringConvert(zipExportSize, true); } }

		private bool _IsTargetExists;
		public bool IsTargetExists { get { return _IsTargetExists; } set { _IsTargetExists = value; OnChanged(nameof(IsTargetExists)); } }
		public string targetCatalog { get; set; }
		public string targetFile { get; set; }
		private string _targetFileSize;
		public string targetFileSize { get { return _targetFileSize; } set { _targetFileSize = value; OnChanged(nameof(targetFileSize)); } }

		private double _exportTime;
		/// <summary>
		/// Passes null as the name rather than one property name.
		/// </summary>
		public double exportTime { get { return _exportTime; } set { _exportTime = value; OnChanged(null); } }
		public string exportTimeStr
		{
			get
			{
				// Zero shows blank, under a minute shows rounded seconds, otherwise e.g. 125 gives
				// "2мин.05сек.".
				if (exportTime == 0) return "";
				else if (exportTime < 60) return exportTime.ToString("0.") + "сек.";
				else
				{
					int min = (int)exportTime / 60;
					int sec = (int)exportTime - (min * 60);
					return min.ToString("0") + "мин." + sec.ToString("00") + "сек.";
				}
			}
		}

		private List<ZipEntryInfo> _exportEntryList = new List<ZipEntryInfo>();
		public List<ZipEntryInfo> exportEntryList { get { return _exportEntryList; } set { _exportEntryList = value; } }

		private List<ZipEntryInfo> jarchiveEntries;

		public ExportCatalog(string entry) : base(entry) { }

		/// <summary>
		/// Does nothing before init; it reapplies the same target, so the time estimate is kept and
		/// only file existence and size refresh.
		/// </summary>
		public void reinit()
		{
			if (jarchiveEntries != null)
			{
				ApplyTargetCatalog(targetCatalog);
				OnChanged(null);
			}
		}

		public string Catalog { get; set; }

		public bool init(List<ZipEntryInfo> list)
		{
			this.jarchiveEntries = list;
			this.total = 0;
			this.exportCount = 0;
			this.totalSize = this.zipSize = this.zipExportSize = 0;
			// Objects in extList that are not InpItem, or have no book, are ignored.
			foreach (ZipEntryInfo en in list)
			{
				bool counted = false, listed = false;
				foreach (object bk in en.extList)
				{
					// Each book is counted, but an entry's size is added, and the entry listed
					// for export, only once, however many of its books there are.
					if (bk is InpItem ity && ity.HasBook)
					{
						total++;
						if (!counted) this.zipSize += en.arcsize;
						counted = true;
						if (ity.IsSelected && !ity.IsExclude)
						{
							exportCount++;
							if (!listed)
							{
								this.zipExportSize += en.arcsize;
								this.exportEntryList.Add(en);
							}
							listed = true;
						}
					}
				}
			}
			// A catalog with nothing to export is marked completed so runner skips it.
			if (zipExportSize <= 0) IsCompleted = true;
			return true;
		}

		internal void ApplyTargetCatalog(string newTarget)
		{
			targetFileSize = "";
			// Rows with nothing to export keep an empty targetFileSize and their earlier target
			// and estimate.
			if (exportCount == 0)
			{
				return;
			}

			// c is true when the target actually changes; only then is the estimate recomputed, so
			// a call with the same target keeps it.
			bool c = string.Compare(AppUtilities.TrimSeparator(targetCatalog), AppUtilities.TrimSeparator(newTarget), true) != 0;

			targetCatalog = newTarget;
			targetFile = Path.Combine(targetCatalog, entryname);
			try
			{
				if (IO.Exists(targetFile))
				{
					FileInfo fi = new FileInfo(targetFile);
					IsTargetExists = true;
					targetFileSize = AppUtilities.sizeToStringConvert(fi.Length, true);
					// 20 seconds per GiB of the existing target plus the data to add, e.g. 512 MiB
					// existing and 512 MiB to export give 20 s.
					if (c) exportTime = (fi.Length + zipExportSize) / 1.073741824e9 * 20;
				}
				else
				{
					IsTargetExists = false;
					// Marks a target file that does not exist yet.
					targetFileSize = "****";
					if (c) exportTime = zipExportSize / 1.073741824e9 * 20;
				}
				// The 6-second floor applies on every call that gets here, whether or not c is
				// true.
				if (exportTime < 6) exportTime = 6;

				ProgressMsg = "";
			}
			catch
			{
				// On an error the row is shown as having no target file, and ProgressMsg is left
				// unchanged.
				IsTargetExists = false;
				return;
			}
		}
	}
}

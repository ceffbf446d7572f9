/*
 * Manages one cached SQL dump: it downloads the dump from Url into a part file, moves that file
 * onto the dump path once it is complete, watches the dump path to keep HasSql and HasPart
 * current, and parses the dump into records. RunUpdate blocks in a polling loop while a WebClient
 * downloads in the background. The download event handlers and StopUpdate end or restart that loop
 * through the shared IsUpdating and downloadFailed flags. ParseFile fills a fresh ParseResultList
 * through a SqlDumpReader, and ApplyParseResults hands each record's lines to the overridable
 * ProcessRecord. Each property setter that raises a notification does so through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

namespace Tabs
{
	internal class SqlDumpTab : FParser.BaseNotify
	{
		/// <summary>
		/// The part file has the same file name as the dump but sits in a subfolder of the cache
		/// folder, so an unfinished download never occupies the dump's path.
		/// </summary>
		internal string GetPartPath()
		{
			return Path.Combine(GetCacheFolder(), Resources.StringResolver.Get(~1586189402 ^ -1586185049), Path.GetFileName(Url));
		}

		/// <summary>
		/// Path.GetFileName takes the text after the last slash of Url, so a Url ending in /lib.sql
		/// gives &lt;cache folder&gt;\lib.sql. An empty Url gives the cache folder itself.
		/// </summary>
		internal string GetSqlPath()
		{
			return Path.Combine(GetCacheFolder(), Path.GetFileName(Url));
		}

		internal string GetCacheFolder()
		{
			return cacheFolder;
		}

		internal void SetCacheFolder(string folder)
		{
			cacheFolder = folder;
		}

		public IEnumerable<object> Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
				SetProperty(Resources.StringResolver.Get(-1554557313 ^ -1554562705));
			}
		}

		private SqlDumpParsing.SqlDumpReader GetReader()
		{
			return reader;
		}

		private void SetReader(SqlDumpParsing.SqlDumpReader value)
		{
			reader = value;
		}

		private FileSystemWatcher GetWatcher()
		{
			return watcher;
		}

		private void SetWatcher(FileSystemWatcher value)
		{
			watcher = value;
		}

		/// <summary>
		/// Leaves the cache info null, so Url reads as "" and the Url and LastModified setters
		/// throw a NullReferenceException.
		/// </summary>
		public SqlDumpTab()
		{
		}

		/// <summary>
		/// Sets up the cache info from the tab's settings element, and the watcher that keeps
		/// HasSql and HasPart current, unless SettingsStore is initialized.
		/// </summary>
		internal SqlDumpTab(string folder, XElement element)
		{
			SetCacheFolder(folder);
			// The parse state is set before the early return, so ParseFile has a builder on both
			// paths.
			SetParseState(new SqlTableModel.SqlTableBuilder());
			// On this path the cache info and watcher stay null, and no status refresh runs.
			if (FlibustaConfig.SettingsStore.initialized)
			{
				return;
			}
			SetCacheInfo(new CacheInfo.CacheInfoItem(element));
			RefreshStatus();
			// The watcher filters on the single dump file name; every event just reruns
			// RefreshStatus, on the UI context.
			SetWatcher(new FileSystemWatcher(Path.GetDirectoryName(GetSqlPath())));
			GetWatcher().Filter = Path.GetFileName(GetSqlPath());
			GetWatcher().NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime);
			GetWatcher().EnableRaisingEvents = true;
			GetWatcher().Deleted += OnSqlFileDeleted;
			GetWatcher().Created += OnSqlFileCreated;
			GetWatcher().Renamed += OnSqlFileRenamed;
			GetWatcher().Changed += OnSqlFileChanged;
		}

		internal void CancelDownload()
		{
			// The field is copied to a local first, so a null written by OnDownloadCompleted
			// between the check and the call cannot cause a null dereference.
			WebClient webClient = this.webClient;
			if (webClient == null)
			{
				return;
			}
			webClient.CancelAsync();
		}

		/// <summary>
		/// Clearing LastModified when the dump is missing stops RunUpdate from matching the remote
		/// date and skipping the download. An error from the file checks, such as a bad path, goes
		/// to Error instead of propagating.
		/// </summary>
		internal void RefreshStatus()
		{
			try
			{
				HasSql = File.Exists(GetSqlPath());
				HasPart = File.Exists(GetPartPath());
				if (!HasSql)
				{
					LastModified = "";
				}
			}
			catch (Exception ex)
			{
				Error = ex.Message;
			}
		}

		internal void ApplyUpdateFlag(bool updated)
		{
		}

		/// <summary>
		/// Blocks the calling thread until the dump is current, the download succeeds or is
		/// cancelled, an HTTP error with a response arrives, or StopUpdate runs. Other failures
		/// start a new attempt for as long as IsUpdating stays true.
		/// </summary>
		internal void RunUpdate()
		{
			IsUpdating = true;
			updateMessage = Resources.StringResolver.Get(1622201535 ^ 1622197153) + Url;
			while (IsUpdating)
			{
				try
				{
					downloadFailed = false;
					HasUpdated = false;
					updateProgress = 0;
					// A default HttpWebRequest is a GET request. Only the headers are read, and
					// the response is then closed.
					request = ((HttpWebRequest)WebRequest.Create(Url));
					response = ((HttpWebResponse)request.GetResponse());
					remoteLastModified = response.LastModified.ToString(Resources.StringResolver.Get(-1092706259 ^ -1092700399));
					long contentLength = response.ContentLength;
					response.Close();
					// The download is skipped only if the dates match and the local size equals
					// Content-Length. When the server sends no length, ContentLength is -1, which
					// never equals a file length, so the download proceeds.
					if (remoteLastModified == LastModified)
					{
						FileInfo fileInfo = new FileInfo(GetSqlPath());
						if (fileInfo.Exists && fileInfo.Length == contentLength)
						{
							HasUpdated = true;
							break;
						}
					}
					// StopUpdate may have cleared the flag while the request was in progress.
					if (!IsUpdating)
					{
						break;
					}
					updateMessage = Resources.StringResolver.Get(-1451142878 ^ -1451145610) + TabHeader;
					try
					{
						// A failure while preparing the folder or deleting a stale part is
						// ignored. File.Delete does not throw for a missing file, and any real
						// problem surfaces later from the download.
						string directoryName = Path.GetDirectoryName(GetPartPath());
						if (!Directory.Exists(directoryName))
						{
							Directory.CreateDirectory(directoryName);
						}
						File.Delete(GetPartPath());
					}
					catch
					{
					}
					// The client of a failed try is released before the next one is made.
					this.webClient?.Dispose();
					this.webClient = new WebClient();
					this.webClient.DownloadFileCompleted += OnDownloadCompleted;
					this.webClient.DownloadProgressChanged += OnDownloadProgressChanged;
					this.webClient.DownloadFileAsync(new Uri(Url), GetPartPath());
					// Polls every 100 ms. The wait ends when the completion handler clears
					// IsUpdating, when StopUpdate clears it, or when an error sets downloadFailed;
					// in the last case the outer loop starts another try.
					while (IsUpdating && !downloadFailed)
					{
						Thread.Sleep(100);
					}
				}
				catch (WebException ex)
				{
					// An error that carries an HTTP response, such as a 404, is shown in a message
					// box and ends the loop. An error without one, such as a timeout, only updates
					// the message and leads to a retry.
					HttpWebResponse httpWebResponse = ex.Response as HttpWebResponse;
					if (httpWebResponse != null)
					{
						MessageBox.Show(Resources.StringResolver.Get(unchecked(473107326 - -1900415067) ^ -1921448799) + ex.Message + Resources.StringResolver.Get(-305131421 ^ -305133607) + httpWebResponse.StatusCode.ToString() + Resources.StringResolver.Get(unchecked(1914129034 - -242203289) ^ -2138631437) + httpWebResponse.StatusDescription + Resources.StringResolver.Get(-1660883658 ^ -1660880174), Resources.StringResolver.Get(-1660883658 ^ -1660881580));
						break;
					}
					updateMessage = Resources.StringResolver.Get(1393255992 ^ 1393262150) + ex.Message;
				}
				catch (Exception ex2)
				{
					updateMessage = Resources.StringResolver.Get(-271643239 ^ -271641343) + ex2.Message;
				}
			}
			// Also clears the flag on the break paths, such as the up-to-date case, where it was
			// still true.
			IsUpdating = false;
		}

		private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// On error the client is left for RunUpdate to release and IsUpdating stays true, so
			// RunUpdate's outer loop starts a new attempt.
			if (e.Error != null)
			{
				updateMessage = Resources.StringResolver.Get(-1554557313 ^ -1554559275) + e.Error.Message;
				downloadFailed = true;
				return;
			}
			// Both success and cancellation end RunUpdate's wait loop from here.
			IsUpdating = false;
			updateMessage = "";
			this.webClient.Dispose();
			this.webClient = null;
			// A cancelled download leaves the dump and LastModified untouched and discards the
			// part.
			if (e.Cancelled)
			{
				try
				{
					File.Delete(GetPartPath());
				}
				catch
				{
				}
				return;
			}
			try
			{
				try
				{
					// The old dump is deleted first because File.Move throws when the destination
					// exists.
					File.Delete(GetSqlPath());
				}
				catch
				{
				}
				// The move runs on the UI context and is done before the date is stored below, so
				// the watcher's refresh, run on the same context, finds the dump in place; an
				// exception from File.Move is caught here.
				FlibustaConfig.SettingsStore.UiSyncContext.Send(MovePartToSql, null);
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resources.StringResolver.Get(1003208473 ^ 1003202527) + ex.Message, Resources.StringResolver.Get(unchecked(-1681701091 + -741599224) ^ 1871660545));
				return;
			}
			// The remote date is stored only after a successful move, so the next RunUpdate
			// compares against a dump that is actually in place.
			LastModified = remoteLastModified;
			HasUpdated = true;
		}

		private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			updateProgress = e.ProgressPercentage;
		}

		/// <summary>
		/// Clears IsUpdating first so both loops in RunUpdate exit. It then cancels the client and
		/// closes any response held from the header request, using local copies for the same reason
		/// as CancelDownload.
		/// </summary>
		internal void StopUpdate()
		{
			IsUpdating = false;
			WebClient webClient = this.webClient;
			if (webClient != null)
			{
				webClient.CancelAsync();
			}
			HttpWebResponse response = this.response;
			if (response == null)
			{
				return;
			}
			response.Close();
		}

		/// <summary>
		/// Runs synchronously. Items and Error are reset first, so bound views show an empty state
		/// during the parse. The result is the reader's Parse result; on failure, the reader's
		/// Error is copied over.
		/// </summary>
		internal virtual bool ParseFile()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			IsParsing = true;
			Error = null;
			Items = null;
			parseTime = 0.0;
			SetReader(new SqlDumpParsing.SqlDumpReader(GetSqlPath(), GetParseState()));
			SetParseResults(new ParseResults.ParseResultList(this));
			bool parsed = GetReader().Parse(GetParseResults());
			if (parsed)
			{
				ApplyParseResults();
			}
			else
			{
				Error = GetReader().Error;
			}
			stopwatch.Stop();
			// Converts the long millisecond count to seconds as a double, so 2500 ms becomes 2.5.
			parseTime = stopwatch.ElapsedMilliseconds / 1000.0;
			IsParsing = false;
			return parsed;
		}

		internal virtual void ApplyParseResults()
		{
			// An exception from one record is swallowed, so the remaining records still get
			// processed in list order.
			using (List<ParseRecords.ParseRecord>.Enumerator enumerator = GetParseResults().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ParseRecords.ParseRecord record = enumerator.Current;
					try
					{
						ProcessRecord(record.GetLines());
					}
					catch (Exception)
					{
					}
				}
			}
			// The list is cleared and its reference dropped so the records can be collected before
			// OnParsed runs.
			GetParseResults().Clear();
			SetParseResults(null);
			OnParsed();
		}

		/// <summary>
		/// Receives one record's lines at a time; it does nothing here unless overridden.
		/// </summary>
		internal virtual void ProcessRecord(List<string> lines)
		{
		}

		internal virtual void OnParsed()
		{
		}

		internal virtual void OnUpdated()
		{
		}

		internal virtual void OnReset()
		{
		}

		public string Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
				SetProperty(Resources.StringResolver.Get(unchecked(-844457424 << 2) ^ 917139954));
				SetProperty(Resources.StringResolver.Get(-906278421 ^ -906276693));
			}
		}

		/// <summary>
		/// Derived from Error and has no setter, so it changes only through Error's setter.
		/// </summary>
		public bool HasError
		{
			get
			{
				return Error != null;
			}
		}

		public bool HasSql
		{
			get
			{
				return hasSql;
			}
			set
			{
				hasSql = value;
				SetProperty(Resources.StringResolver.Get(1083122843 ^ 1083129295));
			}
		}

		public bool IsUpdating
		{
			get
			{
				return isUpdating;
			}
			set
			{
				isUpdating = value;
				SetProperty(Resources.StringResolver.Get(384766514 ^ 384763772));
			}
		}

		public bool HasPart
		{
			get
			{
				return hasPart;
			}
			set
			{
				hasPart = value;
				SetProperty(Resources.StringResolver.Get(-339412935 ^ -339418787));
			}
		}

		public bool IsOld
		{
			get
			{
				return isOld;
			}
			set
			{
				isOld = value;
				SetProperty(Resources.StringResolver.Get(-1923085049 ^ 383313167 ^ -1682378370));
			}
		}

		public bool IsParsing
		{
			get
			{
				return isParsing;
			}
			set
			{
				isParsing = value;
				SetProperty(Resources.StringResolver.Get(unchecked(-(219085825)) ^ -219080069));
			}
		}

		public int updateProgress
		{
			get
			{
				return progressValue;
			}
			set
			{
				progressValue = value;
				SetProperty(Resources.StringResolver.Get(unchecked(1003208473 ^ 1003202179)));
			}
		}

		public string updateMessage
		{
			get
			{
				return messageValue;
			}
			set
			{
				messageValue = value;
				SetProperty(Resources.StringResolver.Get(unchecked(1644458604 << 1) ^ -1006043806));
			}
		}

		public bool HasUpdated
		{
			get
			{
				return hasUpdated;
			}
			set
			{
				hasUpdated = value;
				SetProperty(Resources.StringResolver.Get(unchecked(-1149996492 + -2134954203) ^ 1010022529));
			}
		}

		public double parseTime
		{
			get
			{
				return parseSeconds;
			}
			set
			{
				parseSeconds = value;
				SetProperty(Resources.StringResolver.Get(unchecked(-803091096 ^ -1016452450 ^ 323747334)));
			}
		}

		private void OnSqlFileDeleted(object sender, FileSystemEventArgs e)
		{
			// FileSystemWatcher raises events on a thread-pool thread, so Post queues
			// RefreshStatus on the UI context without waiting for it.
			FlibustaConfig.SettingsStore.UiSyncContext.Post(state => RefreshStatus(), null);
		}

		private void OnSqlFileCreated(object sender, FileSystemEventArgs e)
		{
			FlibustaConfig.SettingsStore.UiSyncContext.Post(state => RefreshStatus(), null);
		}

		private void OnSqlFileRenamed(object sender, RenamedEventArgs e)
		{
			FlibustaConfig.SettingsStore.UiSyncContext.Post(state => RefreshStatus(), null);
		}

		private void OnSqlFileChanged(object sender, FileSystemEventArgs e)
		{
			FlibustaConfig.SettingsStore.UiSyncContext.Post(state => RefreshStatus(), null);
		}

		private void MovePartToSql(object state)
		{
			// Throws if the part is missing or the dump path already exists; the caller in
			// OnDownloadCompleted catches and shows the error.
			File.Move(GetPartPath(), GetSqlPath());
		}

		internal CacheInfo.CacheInfoItem GetCacheInfo()
		{
			return cacheInfo;
		}

		internal void SetCacheInfo(CacheInfo.CacheInfoItem value)
		{
			cacheInfo = value;
		}

		public virtual string TabHeader
		{
			get
			{
				return tabHeader;
			}
			set
			{
				tabHeader = value;
			}
		}

		public string Url
		{
			get
			{
				// Returns "" when there is no cache info or no stored Url, so the path helpers
				// always receive a non-null string.
				string url = GetCacheInfo()?.Url;
				if (url == null)
				{
					url = "";
				}
				return url;
			}
			set
			{
				// Requires cache info. The status is refreshed because both file paths derive from
				// Url.
				GetCacheInfo().Url = value;
				RefreshStatus();
				SetProperty(Resources.StringResolver.Get(~-387959970 ^ 387959077));
			}
		}

		public string LastModified
		{
			get
			{
				// Reads the stored value while SettingsStore is not initialized, as from the
				// program's start.
				if (!FlibustaConfig.SettingsStore.initialized)
				{
					return GetCacheInfo()?.LastModified;
				}
				// While SettingsStore is initialized, a fixed resolved string is returned instead
				// of the stored date, and RunUpdate's comparison uses that value.
				return Resources.StringResolver.Get(970593979 ^ 1856431837 ^ 1467803276);
			}
			set
			{
				GetCacheInfo().LastModified = value;
				SetProperty(Resources.StringResolver.Get(1054649153 ^ 1054650063));
			}
		}

		internal SqlTableModel.SqlTableBuilder GetParseState()
		{
			return parseState;
		}

		internal void SetParseState(SqlTableModel.SqlTableBuilder value)
		{
			parseState = value;
		}

		internal ParseResults.ParseResultList GetParseResults()
		{
			return parseResults;
		}

		internal void SetParseResults(ParseResults.ParseResultList value)
		{
			parseResults = value;
		}

		private CacheInfo.CacheInfoItem cacheInfo;

		private string tabHeader;

		private string cacheFolder;

		private SqlTableModel.SqlTableBuilder parseState;

		private ParseResults.ParseResultList parseResults;

		private IEnumerable<object> items;

		private SqlDumpParsing.SqlDumpReader reader;

		private FileSystemWatcher watcher;

		/// <summary>
		/// The request and response are kept in fields so that StopUpdate can close the response
		/// from another thread.
		/// </summary>
		private HttpWebResponse response;

		private HttpWebRequest request;

		private WebClient webClient;

		/// <summary>
		/// Set by RunUpdate and read by OnDownloadCompleted once the move has succeeded.
		/// </summary>
		private string remoteLastModified;

		/// <summary>
		/// Set by the completion handler on error and reset by RunUpdate at the start of each try;
		/// the wait loop polls it.
		/// </summary>
		private bool downloadFailed;

		private string error;

		private bool hasSql;

		private bool isUpdating;

		private bool hasPart;

		private bool isOld;

		private bool isParsing;

		private int progressValue;

		private string messageValue;

		private bool hasUpdated;

		private double parseSeconds;
	}
}

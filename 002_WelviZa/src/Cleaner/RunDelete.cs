/*
 * Builds summary rows from the Sync's entry and catalog dictionaries, then removes marked entries
 * from each archive on a background task. prepare must run first: it fills entriesList and
 * catalogsList and inserts a bold "Delete" totals row at index 0 of each, marked completed so the
 * run skips it. processRun sets status to run and starts processRun_, which visits the archives in
 * list order, reports each to processEvent, deletes the listed entries and updates the row.
 * IsBreak, set from outside, stops the loop between archives and cancels a save in progress.
 */
namespace WelviZa.Cleaner
{
using Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;

// ----------------
// RunDelete ------

public class RunDelete : INotifyPropertyChanged {

  private List<RunBase> entriesList_ = new List<RunBase>();
  private List<RunBase> catalogsList_ = new List<RunBase>();
  private Sync sync_;
  /// <summary>
  /// Invoked without a null check, with each archive before its work and with null when the run
  /// ends, so it must be assigned before processRun.
  /// </summary>
  private Action<RunCatalog> processEvent_;
  public  Sync sync
  {
    get {return sync_;}
    set {sync_ = value;}
  }
  public  Action<RunCatalog> processEvent
  {
    get {return processEvent_;}
    set {processEvent_ = value;}
  }
  public  List<RunBase> entriesList
  {
    get {return entriesList_;}
    set {entriesList_ = value;}
  }
  public  List<RunBase> catalogsList
  {
    get {return catalogsList_;}
    set {catalogsList_ = value;}
  }
  private bool isBreak_;
  private long deletedSizeZip_;
  private string totalDeleteSizeStr_;
  private ProcessStatus status_;
  public  bool IsBreak
  {
    get 
    {return isBreak_;}
    set {
          isBreak_ = value;
          OnPropertyChanged ("IsBreak");
        }
  }
  public  long deletedSizeZip
  {
    get 
    {return deletedSizeZip_;}
    set {deletedSizeZip_ = value;
         OnPropertyChanged ("deletedSizeZip");
        }
  }
  public  string totalDeleteSizeStr
  {
    get 
    {return totalDeleteSizeStr_;}
    set {totalDeleteSizeStr_ = value;}
  }
  public  string deletedSizeStr
  {
    get 
    {return AppUtilities.sizeToStringConvert(deletedSizeZip, true);}
  }
  public   ProcessStatus status
  {
    get {return status_;}
    set { status_ = value;
          OnPropertyChanged ("status");
        }
  }

  // ------------

  public RunDelete(Sync sync) 
  {this.sync = sync; }

  public bool prepare()
  {
    int total = 0;
    int delete = 0; 
    // Only groups whose init returns true (at least one book) are listed and added to the totals.
    foreach (string key in sync.entriesDict.Keys) 
    {
      RunEntry re = new RunEntry(key);
      if (re.init(sync.entriesDict[key])) 
      {
        entriesList.Add(re);
        total += re.total;
        delete += re.delete;
      }
    }
    entriesList.Insert(0, new RunEntry("Delete") {total=total, delete=delete, IsBold=true, IsCompleted=true});

    int total1 = 0;
    int delete1 = 0;
    long zipSize1 = 0; 
    long zipDeleteSize1 = 0;
    double deleteTime1 = 0;
    // Archive rows are summed the same way; an archive with no books still gets a row, because
    // RunCatalog.init always returns true.
    foreach (KeyValuePair<string,List<ZipEntryInfo>> kv in sync.catalogsDict) 
    {
      RunCatalog rc = new RunCatalog(kv.Key);
      if (rc.init(kv.Value)) 
      {
        catalogsList.Add(rc);
        total1 += rc.total;
        delete1 += rc.delete;
        zipSize1 += rc.zipSize;
        zipDeleteSize1 += rc.zipDeleteSize;
        deleteTime1 += rc.deleteTime;
      }
    }
    catalogsList.Insert(0, new RunCatalog("Delete") {
           total = total1, delete = delete1, 
           zipSize = zipSize1, zipDeleteSize = zipDeleteSize1, deleteTime = deleteTime1, 
           IsBold=true, IsCompleted=true});

    // Fixed at prepare time; it does not shrink as archives are processed.
    totalDeleteSizeStr = AppUtilities.sizeToStringConvert(zipDeleteSize1, true);

    return true;
  }

  // --------------

  public event PropertyChangedEventHandler PropertyChanged;
  private void OnPropertyChanged(string value) {
    try { 
      if (PropertyChanged != null) PropertyChanged(this, 
                             new PropertyChangedEventArgs(value)); 
    } catch(Exception e) {}
  }  

  // ---------------------

  public void processRun() 
  {
    status = ProcessStatus.run;
    // The work runs on a thread-pool task, so property changes during the run are raised from that
    // thread.
    Task.Factory.StartNew(() => processRun_());
  }

  // ------------------

  private void processRun_()
  {
    int erroCounte = 0;
    foreach (RunCatalog rc in catalogsList) 
    {
      // Skips the totals row and any archive already done or with nothing to delete.
      if (rc.IsCompleted) continue;
      if (IsBreak) break;
      // A failure is counted only when it was not caused by a break.
      if (!processRunCatalog(rc) && !IsBreak) erroCounte++;
      Thread.Sleep(33);
    }
    // IsBreak is reset so a later processRun is not stopped at once.
    if (IsBreak) { 
      IsBreak=false; 
      erroCounte=0;
      status = ProcessStatus.stopped;
    } else 
    { status = ProcessStatus.completed; }
    processEvent(null);
    if (erroCounte > 0) erroCounte = 0;
  }

  // -----------

  private bool processRunCatalog(RunCatalog rc) 
  {
    processEvent(rc);
    // Nothing to delete counts as success without opening the archive.
    if (rc.zipDeleteSize == 0) return true;
    rc.IsRunning = true;
    Stopwatch watch = Stopwatch.StartNew();
    // The archive path is the Sync's Catalog folder joined with the row's entry name.
    string filepath = Path.Combine(sync.Catalog, rc.entryname);

    try 
    {
      List<string> ar = rc.deleteEntryList.Select((en)=> { return en.file; }).ToList();
      Delete delete = new Delete(filepath, ar);
      // Update Progress
      delete.processEvent += (e)=> {
              // Percent of entries written, e.g. 50 of 200 saved gives 25.
              if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry) 
               {rc.Progress = (int)((100.0*e.EntriesSaved)/e.EntriesTotal);}
              // Setting Cancel asks the zip library to stop the save in progress.
              if (IsBreak) e.Cancel = true;
      };

      delete.delete();
      // A cancelled archive returns without being marked done, so the row stays pending and is not
      // counted as an error.
      if (IsBreak) return true;
      // ElapsedMilliseconds / 1000 is integer division, so 2500 ms shows as "from 2.00 sec".
      rc.ProgressMsg = ("from " + (watch.ElapsedMilliseconds/1000).ToString("F2") + " sec");
      // Update View
      deletedSizeZip += rc.zipDeleteSize;
      // Books in the removed entries are cleared so that reinit recounts the archive with nothing
      // left to delete.
      rc.deleteEntryList.ForEach((ze) =>  { 
        foreach (InpItem it in ze.extList) { it.HasBook = false; } 
        });
      rc.reinit();
      rc.IsOk = true;
      rc.IsCompleted = true;
      return true;
    } catch (Exception e)
    {
      // The row shows why its archive was not changed.
      rc.ProgressMsg = e.Message;
      rc.IsOk = false;
    } finally 
    {
      // Runs on success, cancel and error alike, leaving the row idle.
      rc.Progress = 0;
      rc.IsRunning = false;
    }
    return false;
  }

}
}

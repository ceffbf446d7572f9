/*
 * Tallies, for one archive, how many books its entries hold and how many are marked for deletion,
 * along with the archive bytes behind each count, and keeps the entries to delete. init walks the
 * given entries once to fill the counts, sizes, deletion list and a time estimate. reinit repeats
 * init on the stored list and then calls SetProperty(null). The string properties are all derived
 * from these values when read.
 */
namespace WelviZa.Cleaner
{
using Base;
using System.Collections.Generic;

// -----------------
// RunCatalog -------

public class RunCatalog : RunBase {

  private long totalSize_;
  private long zipSize_;
  private long zipDeleteSize_;
  private double deleteTime_;
  private List<ZipEntryInfo> entryList_;

  public   long totalSize
  {
    get {return totalSize_; }
    set {totalSize_ = value; }
  }
  public  long zipSize
  {
    get {return zipSize_; }
    set {zipSize_ = value; 
    }
  }
  public string booksStr 
  {
    get { return total.ToString() + "/" + delete.ToString(); }
  }
  public string zipSizeStr 
  {
    get { return AppUtilities.sizeToStringConvert(zipSize); }
  }
  public  long zipDeleteSize
  {
    get {return zipDeleteSize_; }
    set {zipDeleteSize_ = value; 
    }
  }
  public string zipDeleteSizeStr 
  {
    get { return AppUtilities.sizeToStringConvert(zipDeleteSize, true); }
  }
  public  double deleteTime 
  {
    get {return deleteTime_; }
    set {deleteTime_ = value ; }
  }
  public  string deleteTimeStr
  {
     get { 
       // A zero time is shown as empty text.
       if (deleteTime == 0) return "";
       if (deleteTime < 60)
       { 
         return deleteTime.ToString("F2") + " sec";
       } else 
       {
         // Example: 135.7 gives mins 2 and sec 135 - 120 = 15, shown as "2 m 15 s"; fractions of a
         // second are dropped in this branch.
         int mins = (int)(deleteTime / 60);
         int sec = (int)deleteTime - mins*60;
         return mins.ToString("F0") + " m " + sec.ToString("F0") + " s";
       }
     }
  }
 
  private List<ZipEntryInfo> deleteEntryList_ = new List<ZipEntryInfo>();
  public  List<ZipEntryInfo> deleteEntryList
  {
    get { return deleteEntryList_; }
    set { deleteEntryList_ = value; }
  }

  // --------------------

  public RunCatalog() : base() {}
  public RunCatalog(string archive) : base(archive) { }

  // ----------------

  // For Refresh
  public void reinit() {
    // Does nothing until init has stored a list.
    if (entryList_ != null) {
      init(entryList_);
      SetProperty(null);
    }
  }

  // Init
  public bool init(List<ZipEntryInfo> list) 
  {
    entryList_ = list;
    // A refresh lists the entries to delete anew.
    deleteEntryList.Clear();
    total = 0;
    delete = 0;
    // Counts and sizes restart from zero, so a repeated init does not add onto the previous
    // totals.
    zipSize = totalSize = zipDeleteSize = 0;

    foreach (ZipEntryInfo zi in list) 
    {
      // An entry's size is added, and the entry listed, once, however many of its books there are.
      bool counted = false, listed = false;
      // extList holds plain objects; anything that is not an InpItem, or has no book, is skipped.
      foreach (object x in zi.extList) 
      { InpItem item = x as InpItem;
        if (item != null && item.HasBook) 
        {
          total += 1; if (!counted) zipSize += zi.arcsize;
          counted = true;
          if (item.IsSelected && !item.IsExclude) 
          { 
            delete += 1; if (!listed) { zipDeleteSize += zi.arcsize; deleteEntryList.Add(zi); }
            listed = true;
          }
        }
      }
    }

    // An archive with nothing to delete is marked completed, so the run loop in RunDelete skips
    // it.
    if (zipDeleteSize == 0) 
    {
      IsCompleted = true;
    } else 
    {
      // Estimate is 20 per GiB of bytes left in the archive; e.g. zipSize 3 GiB and zipDeleteSize
      // 1 GiB give 2 × 20 = 40, shown as "40.00 sec".
      deleteTime = (zipSize-zipDeleteSize)/(1024 * 1024 * 1024.0) * 20;
    }
    return true;
  }
}

}

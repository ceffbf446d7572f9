/*
 * Holds one summary row's values (a book count, an archive size and a full size) plus display
 * strings formatted from the two sizes. Only the books, ZipSize and FullSize setters raise change
 * notifications; Header and IsBold are plain stored values.
 */
namespace WelviZa.Cleaner
{
using Base;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

public class InfoItem : INotifyPropertyChanged {

  private int books_;
  private long zipsize_;
  private long fullsize_;
  private string header_;
  private bool isBold_;

  public int books
  {
    get {return books_;}
    set { books_= value; OnPropertyChanged("books");}
  }
  public  string ZipSizeStr
  {
    // Computed on each read from the stored byte count, so it never holds a stale formatted value.
    get {return AppUtilities.sizeToStringConvert(zipsize_);}
  }
  public long ZipSize
  {
    get {return zipsize_;}
    set { zipsize_= value; OnPropertyChanged("ZipSize");}
  }
  public  string FullSizeStr
  {
    get {return AppUtilities.sizeToStringConvert(fullsize_);}
  }
  public long FullSize
  {
    get {return fullsize_;}
    set { fullsize_ = value; OnPropertyChanged("FullSize");}
  }
    public  string Header
  {
    get {return header_;}
    set {header_ = value;}
  }
  public bool IsBold
  {
    get {return isBold_;}
    set {isBold_ = value;}
  }

  // ------------

  public event PropertyChangedEventHandler PropertyChanged;
  /// <summary>
  /// Raises PropertyChanged with the given name only when a handler is attached; any exception from
  /// a handler is caught and dropped, so a setter never throws because of a listener.
  /// </summary>
  private void OnPropertyChanged(string value) {
    try { 
      if (PropertyChanged != null) PropertyChanged(this, 
                             new PropertyChangedEventArgs(value)); 
    } catch(Exception e) {}
  }  

}
}

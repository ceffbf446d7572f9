/*
 * Represents one selectable row over a list of items, with a caption, ID, group flag and per-row
 * counts of items to delete and of selected items excluded. updateDelete recounts both from the
 * items' flags and raises notifications for them, while NotifyItemsChanged only re-raises them.
 * IsSelected is held at false while IsNotSelected is set.
 */
namespace WelviZa.Cleaner
{
using Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;

public class ViewItem : INotifyPropertyChanged {
  private RecordProperty myDesc_;
  private string caption_;

  /// <summary>
  /// Starts with room for 10000 items to limit regrowth when large lists are filled.
  /// </summary>
  private List<InpItem> items_ = new List<InpItem>(10000);
  private bool isGroup_;
  private bool isNotSelected_;
  private string original_;
  private int id_;
  public  RecordProperty myDesc
  {
    get {return myDesc_;}
    set {myDesc_ = value;}
  }
  public  string Caption
  {
    get {return caption_;}
    set {caption_ = value;}
  }
  public  bool IsGroup
  {
    get {return isGroup_;}
    set {isGroup_ = value;}
  }
  public  bool IsNotSelected
  {
    get {return isNotSelected_;}
    set {isNotSelected_ = value;}
  }
  public  string original
  {
    get {return original_;}
    set {original_ = value;}
  }

  public  int ID
  {
    get {return id_;}
    set {id_ = value;}
  }
  public  bool _isselected;
  public  bool IsSelected
  {
    get {
          return _isselected;
        }
    set {
          // While IsNotSelected is set, any assignment stores false and raises no notification.
          if (IsNotSelected) {
          _isselected = false;
          return;
          } 
          _isselected = value;
          OnPropertyChanged ("IsSelected");
        }
  }
  public  int Total
  {
    // Counts every item, whatever its selection or exclusion.
    get {return Items.Count;}
  }
  private int exclude_;
  public   int Exclude
  {
    get {return exclude_;}
    set {exclude_ = value;}
  }
  private int del_;
  public  int Delete
  {
    get {return del_;}
    set {del_ = value;}
  }
  public  List<InpItem> Items
  {
    get {return items_;}
    set {items_ = value;}
  }

  // ----------------

  public void updateDelete()
  { 
    int ex = 0;
    int t = 0;
    foreach (InpItem it in Items) 
    {
      // Unselected items count toward neither figure; e.g. 5 selected with 2 excluded gives Delete
      // 3 and Exclude 2.
      if (it.IsSelected) 
      {
        t++;
        if (it.IsExclude) {
          ex++;
        }
      }
    }
    Delete = (t - ex);
    Exclude = ex;
    OnPropertyChanged("Exclude");
    OnPropertyChanged("Delete");
    // Rows whose myDesc is RecordProperty.insno also re-raise IsSelected.
    if (myDesc == RecordProperty.insno) 
    {OnPropertyChanged("IsSelected");}
  }

  // ------------

  internal void NotifyItemsChanged()
  {
    // Delete and the Exclude count that reCalc set are re-raised here.
    OnPropertyChanged("Exclude");
    OnPropertyChanged("Delete");
  }

  // -------------------

  public event PropertyChangedEventHandler PropertyChanged;
  private void OnPropertyChanged(string value) {
    try { 
      if (PropertyChanged != null) PropertyChanged(this, 
                             new PropertyChangedEventArgs(value)); 
    } catch(Exception e) {}
  }  

}
}

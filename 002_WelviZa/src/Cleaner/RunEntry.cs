/*
 * Counts a named group's items that have a book and, of those, the ones selected and not excluded;
 * init returns false when no item has a book, and prepare then leaves the group out.
 */
namespace WelviZa.Cleaner
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// -----------------
// RunEntry -------
public class RunEntry : RunBase {

  // -----------

  public RunEntry(string entryname) : base(entryname) {}

  // -------------

  public bool init(IEnumerable<InpItem> items) 
  {
    total = items.Count((it) => {return it.HasBook; }); 
    if (total == 0) return false;

    foreach (InpItem item in items) 
    { if (item.HasBook && item.IsSelected && !item.IsExclude) delete += 1; }

    return true;
  }
}
}

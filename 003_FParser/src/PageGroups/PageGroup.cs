/*
 * Pairs a name with a list of archive items. The constructor keeps the given list reference rather
 * than copying it, so later changes to that list show here.
 */
using System.Collections.Generic;

namespace PageGroups
{
    #nullable disable
    internal class PageGroup
    {
      internal string Name;
      internal List<Archive.ArchiveItem> Items;
      internal PageGroup(string name, List<Archive.ArchiveItem> items)
      {
        this.Name = name;
        this.Items = items;
      }
    }
}

/*
 * Keeps an ordered list of series that is stored in a text file of series names, one per line,
 * where line order is priority. The constructor loads the matching series with 1-based priorities;
 * First promotes one series to the top and Save writes the list back in priority order. BuildRows
 * makes display rows and reads Counts, which must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookListing;
using ItemRows;
using SeriesModels;

namespace Priorities
{
    class PriorityList
    {
        internal BookListViewModel Counts;

        string file;
        internal PriorityList(string path, IEnumerable<Series> seriesList)
        {
            file = path + Resources.StringResolver.Get(738563782 ^ 738560594);

            try
            {
                if (System.IO.File.Exists(file))
                {
                    var blackList = System.IO.File.ReadAllLines(file).ToList();
                    foreach (var item in seriesList)
                    {
                        if (blackList.Contains(item.SeqName))
                        {
                            // Priority is the line index plus one, so a name on the third line
                            // gets 3; series that are absent from the file are left out.
                            item.Priority = blackList.IndexOf(item.SeqName) + 1;
                            Entries.Add(item);
                        }
                    }
                    SortEntries();
                }
                else
                {
                    // A missing file is created empty; any error while loading is swallowed,
                    // keeping whatever entries were added so far.
                    System.IO.File.Create(file).Close();
                }
            }
            catch {}
        }

        internal List<Series> Entries = new List<Series>();

        internal void First(Series firstItem)
        {
            Entries.Remove(firstItem);
            // With priorities 1, 2 and 3, promoting the third gives it 1 and the others 2 and 3;
            // an item that is not yet listed is simply added on top.
            ShiftPriorities();
            firstItem.Priority = 1;
            Entries.Insert(0, firstItem);
            Save();
        }

        void ShiftPriorities()
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                Entries[i].Priority++;
            }
        }

        internal void FlushAndClear()
        {
            Save();
            Entries.Clear();
        }

        internal void Save()
        {
            try
            {
                SortEntries();
                System.IO.File.WriteAllLines(file, Entries.Select(n => n.SeqName));
            }
            catch (Exception) {}
        }

        void SortEntries()
        {
            Entries.Sort((item1, item2) => item1.Priority - item2.Priority);
        }

        #region bookmark
        internal IEnumerable<ItemRow> BuildRows()
        {
            var rows = new List<ItemRow>();

            SortEntries();
            foreach (var item in Entries)
            {
                var book = new ItemRow();
                book.nameitem = item;

                int count;
                if (Counts.ItemCounts.TryGetValue(item.SeqId, out count))
                {
                    book.books = count;
                }

                book.index = Entries.IndexOf(item) + 1;

                rows.Add(book);
            }

            return rows;
        }
        #endregion
    }
}

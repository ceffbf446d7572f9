/*
 * Collects book-to-series links, but only for series already present in SeriesById. Each
 * ProcessRecord call builds a BookEntry that points back to this tab and drops it if its series is
 * unknown. Otherwise it adds one to BookCounts for that series and files the entry under its
 * BookId. Items is set in OnUpdated rather than OnParsed, as a lazy walk over the books in
 * ascending id order.
 */
namespace BookSeries
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SeriesBooks;
    using SeriesModels;
    using Tabs;

    internal class BookSeriesTab : SqlDumpTab
    {
        internal SortedDictionary<int, Series> SeriesById;
        internal SortedDictionary<int, int> BookCounts;
        private SortedDictionary<int, List<BookEntry>> bookLists;

        internal BookSeriesTab(string name, XElement element)
            : base(name, element)
        {
            // BookEntry takes values 0, 1, 2 and 4 from each record; value 3 is not read.
            _ = GetParseState()
            .AddDescending("BookA", 11, true)
            .AddDescending("BookW", 11, true)
            .AddDescending("BookG", 11, true)
            .AddDescending("SeqShow", 4, false)
            .AddDescending("HideX", 1, true);
            TabHeader = "Алтарь\t";
        }

        internal override void OnReset()
        {
            SetBookLists(new ());
            BookCounts = new ();
        }

        internal SortedDictionary<int, List<BookEntry>> GetBookLists() => bookLists;

        internal void SetBookLists(SortedDictionary<int, List<BookEntry>> lists) => bookLists = lists;

        internal override void ProcessRecord(List<string> values)
        {
            BookEntry entry = new (values) { Tab = this };
            // SeriesById is not created in this class and must be assigned before records are
            // processed. Entries whose series is absent are neither counted nor listed.
            if (!SeriesById.ContainsKey(entry.SeqId))
            {
                return;
            }

            if (BookCounts.ContainsKey(entry.SeqId))
            {
                BookCounts[entry.SeqId]++;
            }
            else
            {
                BookCounts[entry.SeqId] = 1;
            }

            if (GetBookLists().TryGetValue(entry.BookId, out List<BookEntry> list))
            {
                // An entry with Rank 0 joins an existing list at the front, and any other entry
                // joins at the back. The first entry for a book starts the list whatever its rank.
                if (entry.Rank == 0)
                {
                    list.Insert(0, entry);
                }
                else
                {
                    list.Add(entry);
                }
            }
            else
            {
                GetBookLists().Add(entry.BookId, new List<BookEntry> { entry });
            }
        }

        internal override void OnParsed()
        {
        }

        internal override void OnUpdated()
        {
            Items = EnumerateBooks();
        }

        private IEnumerable<object> EnumerateBooks()
        {
            foreach (List<BookEntry> item in GetBookLists().Values)
            {
                foreach (BookEntry entry in item)
                {
                    yield return entry;
                }
            }
        }
    }
}

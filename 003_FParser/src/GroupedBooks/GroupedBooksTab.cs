/*
 * Reads book-to-genre rows from a SQL dump and groups them by book id, then publishes every row
 * flattened back into one sequence. The groups sit in a map sorted by book id, so the output is
 * ordered by book, and rows for the same book keep the order they arrived in. OnReset creates the
 * map and must come before ProcessRecord.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using BookGenres;
using Tabs;

namespace GroupedBooks
{
    class GroupedBooksTab : SqlDumpTab
    {
        SortedDictionary<int, List<BookGenre>> groups;

        internal GroupedBooksTab(string name, XElement element)
            : base(name, element)
        {
            GetParseState()
                .AddDescending(Resources.StringResolver.Get(685477708 ^ 685478826), 10, false)
                .AddDescending(Resources.StringResolver.Get(139141425 >> 2 ^ 34783810), 10, true)
                .AddDescending(Resources.StringResolver.Get(unchecked(-(219085825)) ^ -219078895), 10, true);
            TabHeader = Resources.StringResolver.Get(-1790698311 ^ -1790705223);
        }

        internal override void OnReset()
        {
            SetGroups(new SortedDictionary<int, List<BookGenre>>());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal SortedDictionary<int, List<BookGenre>> GetGroups()
        {
            return this.groups;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetGroups(SortedDictionary<int, List<BookGenre>> value)
        {
            this.groups = value;
        }

        internal override void ProcessRecord(List<string> item)
        {
            var rate = new BookGenre(item);
            List<BookGenre> list;
            // The first row for a book starts a new list and later rows are appended, so duplicate
            // rows are kept.
            if (GetGroups().TryGetValue(rate.BookId, out list))
            {
                list.Add(rate);
            }
            else
            {
                GetGroups().Add(rate.BookId, new List<BookGenre>() { rate });
            }
        }

        internal override void OnParsed()
        {
            // EnumerateAll is lazy: the map is walked each time Items is enumerated, reading
            // whatever map GetGroups returns at that moment.
            Items = EnumerateAll();
        }

        IEnumerable<object> EnumerateAll()
        {
            foreach (var item in GetGroups().Values)
            {
                foreach (var sec in item)
                {
                    yield return sec;
                }
            }
        }
    }
}

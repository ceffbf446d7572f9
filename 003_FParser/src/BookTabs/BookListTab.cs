/*
 * Loads book rows from a SQL dump into a map keyed by book id and publishes them as the tab's
 * items. OnReset creates the map and must run before ProcessRecord, which would otherwise hit a
 * null map; OnParsed then hands over the values in ascending id order.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Xml.Linq;
using BookModels;
using Tabs;

namespace BookTabs
{
    class BookListTab : SqlDumpTab
    {
        SortedDictionary<int, BookRecord> records;

        internal BookListTab(string name, XElement element)
            : base(name, element)
        {
            GetParseState()
                .AddDescending(Resources.StringResolver.Get(-1700523862 ^ -1700521308), 11, true)
                .AddAscending(Resources.StringResolver.Get(-305131421 ^ -305133973), 255, true);

            TabHeader = Resources.StringResolver.Get(unchecked(780844707 + -521360781) ^ 259489566);
        }

        internal override void OnReset()
        {
            SetBookRecords(new SortedDictionary<int, BookRecord>());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal SortedDictionary<int, BookModels.BookRecord> GetBookRecords()
        {
            return this.records;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetBookRecords(SortedDictionary<int, BookRecord> value)
        {
            this.records = value;
        }

        internal override void ProcessRecord(List<string> item)
        {
            var data = new BookRecord(item);

            BookRecord source;
            // A repeated book id keeps the first row seen, and later duplicates are dropped
            // instead of making Add throw.
            if (!GetBookRecords().TryGetValue(data.BookId, out source))
            {
                GetBookRecords().Add(data.BookId, data);
            }
        }

        internal override void OnParsed()
        {
            // Items gets the live value collection, not a copy, so later changes to this map show
            // through.
            Items = GetBookRecords().Values;
        }
    }
}

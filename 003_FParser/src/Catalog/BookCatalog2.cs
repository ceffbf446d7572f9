/*
 * Turns parsed dump records into BookEntry rows for a tab. The constructor registers the column
 * layout and header. OnReset must run before ProcessRecord, which adds one entry per record.
 * OnParsed then sorts the entries by id and publishes them as Items. An author lookup function is
 * stored for outside callers but is not used by this class.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Authors;
using Books;
using FParser.Model;
using Resources;
using Tabs;

namespace Catalog
{
    internal class BookCatalog2 : SqlDumpTab
    {
        /// <summary>
        /// Null until OnReset creates it.
        /// </summary>
        internal List<BookEntry> books;

        internal Func<int, List<Author>> GetAuthorLookup() { return authorLookup; }
        /// <summary>
        /// Maps an int to a list of authors. It is null until SetAuthorLookup is called.
        /// </summary>
        private Func<int, List<Author>> authorLookup;
        internal void SetAuthorLookup(Func<int, List<Author>> lookup) { authorLookup = lookup; }

        /// <summary>
        /// Skips the base registration, so this constructor sets no column layout or header.
        /// </summary>
        public BookCatalog2() { }

        internal BookCatalog2(string name, XElement element) : base(name, element)
        {
            // Registers 22 column entries in this order, each with a resolved name, a number and a
            // flag. Every call returns the parse state, so the calls chain.
            GetParseState()
                .AddDescending(StringResolver.Get(2574), 10, true)
                .AddDescending(StringResolver.Get(7876), 10, true)
                .AddAscending(StringResolver.Get(4052), 25, true)
                .AddAscending(StringResolver.Get(7896), 254, true)
                .AddAscending(StringResolver.Get(7910), 254, false)
                .AddAscending(StringResolver.Get(4140), 3, true)
                .AddDescending(StringResolver.Get(7926), 6, false)
                .AddAscending(StringResolver.Get(7942), 3, true)
                .AddAscending(StringResolver.Get(4084), 4, true)
                .AddAscending(StringResolver.Get(7960), 32, false)
                .AddDescending(StringResolver.Get(7980), 6, false)
                .AddAscending(StringResolver.Get(4184), 1, true)
                .AddAscending(StringResolver.Get(7992), 8, false)
                .AddAscending(StringResolver.Get(8002), 64, false)
                .AddDescending(StringResolver.Get(8026), 10, false)
                .AddAscending(StringResolver.Get(8032), 255, true)
                .AddAscending(StringResolver.Get(8052), 32, false)
                .AddAscending(StringResolver.Get(8062), 25, false)
                .AddAscending(StringResolver.Get(8082), 32, false)
                .AddDescending(StringResolver.Get(8094), 3, false)
                .AddDescending(StringResolver.Get(8114), 10, false)
                .AddDescending(StringResolver.Get(8128), 10, false);

            TabHeader = StringResolver.Get(8142);
        }

        internal override void OnReset()
        {
            // A fresh list drops rows from an earlier parse. The large initial capacity avoids
            // repeated growth during big dumps.
            books = new List<BookEntry>(800000);
        }

        internal override void ProcessRecord(List<string> values)
        {
            var book = new BookEntry(values) { Owner = this };
            books.Add(book);
        }

        internal override void OnParsed()
        {
            // Uses BookEntry.CompareTo, so ids 8 and 5 become 5, 8. Items receives this same list,
            // not a copy.
            books.Sort();
            Items = books;
        }
    }
}

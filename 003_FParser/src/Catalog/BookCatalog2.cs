using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Authors;
using Books;
using FParser.Model;
using Resources;
using TuCM5EEfvoEhv1V7QI6;

namespace Catalog
{
    internal class BookCatalog2 : LrfG7ZEAU8e0OucoTul
    {
        internal List<BookEntry> books;

        /// <summary>
        /// Lets callers resolve a book's authors by id once the lookup has been set; until then it
        /// returns null.
        /// </summary>
        internal Func<int, List<Author>> GetAuthorLookup() { return authorLookup; }
        private Func<int, List<Author>> authorLookup;
        internal void SetAuthorLookup(Func<int, List<Author>> lookup) { authorLookup = lookup; }

        public BookCatalog2() { }

        internal BookCatalog2(string name, XElement element) : base(name, element)
        {
            // Declares the export columns in record order; ProcessRecord reads values by position,
            // so reordering these entries shifts every field BookEntry picks out.
            GetParseState()
                .Y2stRZ4huL(StringResolver.MffXXl85AT(2574), 10, true)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(7876), 10, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(4052), 25, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(7896), 254, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(7910), 254, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(4140), 3, true)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(7926), 6, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(7942), 3, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(4084), 4, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(7960), 32, false)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(7980), 6, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(4184), 1, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(7992), 8, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(8002), 64, false)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(8026), 10, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(8032), 255, true)
                .j4btc2PbO7(StringResolver.MffXXl85AT(8052), 32, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(8062), 25, false)
                .j4btc2PbO7(StringResolver.MffXXl85AT(8082), 32, false)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(8094), 3, false)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(8114), 10, false)
                .Y2stRZ4huL(StringResolver.MffXXl85AT(8128), 10, false);

            // Caption of the tab that shows this catalogue.
            TabHeader = StringResolver.MffXXl85AT(8142);
        }

        internal override void Av5RxpadTN()
        {
            // Preallocates for a large export so the list grows less often while rows are added.
            books = new List<BookEntry>(800000);
        }

        /// <summary>
        /// Called for each parsed row; every entry keeps a reference back to this catalogue.
        /// </summary>
        internal override void ProcessRecord(List<string> values)
        {
            var book = new BookEntry(values) { Owner = this };
            books.Add(book);
        }

        /// <summary>
        /// Sorts by book id before publishing, so Items is only set once all rows have been read.
        /// </summary>
        internal override void OnParsed()
        {
            books.Sort();
            Items = books;
        }
    }
}

/*
 * Groups book-author-position records by book id and exposes them as the tab's Items, book by book
 * and position by position. Each record passed to ProcessRecord becomes a BookPosition that is
 * appended to its book's list. OnParsed then sorts every list by position and installs a lazy
 * enumerator over the dictionary. OnReset must run before any records arrive, because it creates
 * the dictionary.
 */
namespace AuthorBooks
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using BookPositions;
    using Resources;
    using Tabs;

    internal class AuthorBooksTab : SqlDumpTab
    {
        private SortedDictionary<int, List<BookPosition>> bookPositions;

        internal AuthorBooksTab(string name, XElement element)
            : base(name, element)
        {
            // BookPosition reads values 0, 1 and 2 as book id, author id and position, which is
            // the order these three columns are listed here.
            _ = GetParseState().AddDescending("BookId", 10, true)
            .AddDescending("AvtorId", 10, true).AddDescending("PosId", 4, true);
            TabHeader = StringResolver.GetString(-1307488731 >> 3 ^ -163433426);
        }

        internal override void OnReset() => SetBookPositions(new ());

        internal SortedDictionary<int, List<BookPosition>> GetBookPositions() => bookPositions;

        internal void SetBookPositions(SortedDictionary<int, List<BookPosition>> positions) => bookPositions = positions;

        internal override void ProcessRecord(List<string> values)
        {
            BookPosition position = new (values);

            if (GetBookPositions().TryGetValue(position.BookId, out List<BookPosition> list))
            {
                list.Add(position);
            }
            else
            {
                GetBookPositions().Add(position.BookId, new List<BookPosition> { position });
            }
        }

        internal override void OnParsed()
        {
            foreach (List<BookPosition> list in GetBookPositions().Values)
            {
                // List.Sort uses BookPosition.CompareTo, so each book's entries end up in
                // ascending Pos order. The sort is not stable, so entries with equal positions may
                // swap places.
                list?.Sort();
            }

            // Nothing is copied here. The iterator reads whatever dictionary GetBookPositions
            // returns when enumeration starts, and walks it in ascending BookId order.
            Items = EnumeratePositions();
        }

        private IEnumerable<object> EnumeratePositions()
        {
            foreach (List<BookPosition> list in GetBookPositions().Values)
            {
                foreach (BookPosition item in list)
                {
                    yield return item;
                }
            }
        }
    }
}

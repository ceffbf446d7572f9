/*
 * Aggregates rating rows from a SQL dump into one BookRating per book, keyed and sorted by the
 * book id in column 1. OnReset creates the map and must run before ProcessRecord; OnParsed
 * publishes the per-book ratings in ascending id order.
 */
using FParser.Model;
using RatingModels;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Xml.Linq;
using Converters;
using Tabs;

namespace RatingTabs
{
    class RatingTab : SqlDumpTab
    {
        SortedDictionary<int, BookRating> ratings;

        internal RatingTab(string name, XElement element)
            : base(name, element)
        {
            GetParseState()
                .AddDescending(Resources.StringResolver.Get(9815970 ^ 9820996), 11, false)
                .AddDescending(Resources.StringResolver.Get(-26460559 ^ -26463105), 11, true)
                .AddDescending(Resources.StringResolver.Get(unchecked(-(1351861061)) ^ -1351867939), 11, false)
                .AddAscending(Resources.StringResolver.Get(1393255992 ^ 1393261390), 1, true);
            TabHeader = Resources.StringResolver.Get(1054649153 ^ 1054651959);
        }

        internal override void OnReset()
        {
            SetRatings(new SortedDictionary<int, BookRating>());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal SortedDictionary<int, BookRating> GetRatings()
        {
            return this.ratings;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetRatings(SortedDictionary<int, BookRating> value)
        {
            this.ratings = value;
        }

        internal override void ProcessRecord(List<string> item)
        {
            var bookId = DateConverter.ParseInt(item[1]);

            BookRating source;
            // A known book gets another vote; the first row for a book creates its rating, and
            // that rating already counts the row's vote, so the row is not counted twice.
            if (GetRatings().TryGetValue(bookId, out source))
            {
                source.AddVote(item);
            }
            else
            {
                // The key is the same parsed id that is stored in the rating, so BookId and the
                // map key always agree.
                var rate = new BookRating(bookId, item);

                GetRatings().Add(rate.BookId, rate);
            }
        }

        internal override void OnParsed()
        {
            Items = GetRatings().Values;
        }
    }
}

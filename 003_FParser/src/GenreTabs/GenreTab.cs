/*
 * Loads genre rows from a SQL dump into a map sorted by genre id and publishes them as the tab's
 * items. OnReset creates the map and must run before ProcessRecord; OnParsed hands over the values
 * in ascending id order.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Xml.Linq;
using GenreModels;
using Tabs;

namespace GenreTabs
{
    class GenreTab : SqlDumpTab
    {
        internal SortedDictionary<int, GenreRecord> genres;

        /// <summary>
        /// The header is resolved again on every read rather than stored.
        /// </summary>
        public override string TabHeader { get { return Resources.StringResolver.Get(-1319453279 ^ -1319460689); } }

        internal GenreTab(string name, XElement element)
            : base(name, element)
        {
            GetParseState()
                .AddDescending(Resources.StringResolver.Get(unchecked(-341338970 + 382003004) ^ 40658700), 10, true)
                .AddAscending(Resources.StringResolver.Get(-803091096 ^ -1016452450 ^ 323746514), 45, true)
                .AddAscending(Resources.StringResolver.Get(1815714567 ^ 1815709245), 99, true)
                .AddAscending(Resources.StringResolver.Get(-431572721 ^ -431578017), 45, true);
        }

        internal override void OnReset()
        {
            genres = new SortedDictionary<int, GenreRecord>();
        }

        internal override void ProcessRecord(List<string> item)
        {
            var meta = new GenreRecord(item);
            // Unlike the book list, a duplicate genre id makes Add throw an ArgumentException.
            genres.Add(meta.GenreId, meta);
        }

        internal override void OnParsed()
        {
            Items = genres.Values;
        }
    }
}

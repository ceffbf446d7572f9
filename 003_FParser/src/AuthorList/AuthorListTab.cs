/*
 * Builds an author table keyed by AvtorId from parsed records and shows its values as the tab's
 * Items, in ascending id order.
 */
namespace AuthorList
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Authors;
    using Tabs;

    internal class AuthorListTab : SqlDumpTab
    {
        internal SortedDictionary<int, Author> AuthorsById;

        internal AuthorListTab(string name, XElement element)
            : base(name, element)
        {
            _ = GetParseState()
                .AddDescending("AvtorId", 10, true)
                .AddAscending("Com", 99, true)
                .AddAscending("Item", 99, true)
                .AddAscending("Rights", 99, true)
                .AddAscending("Hide", 33, false)
                .AddDescending("Val", 11, false)
                .AddAscending("CityV", 255, false)
                .AddAscending("WasAssoc", 255, false)
                .AddAscending("Geroy", 1, false)
                .AddDescending("Museum", 10, false);
            TabHeader = "Авторы\t";
        }

        /// <summary>
        /// Runs before parsing so that ProcessRecord has a fresh dictionary to fill; authors from
        /// an earlier parse are discarded.
        /// </summary>
        internal override void OnReset() => AuthorsById = new ();

        internal override void ProcessRecord(List<string> values)
        {
            Author author = new (values);
            // SortedDictionary.Add throws on a repeated AvtorId, so each author id may appear only
            // once per parse.
            AuthorsById.Add(author.AvtorId, author);
        }

        /// <summary>
        /// Items is the Values view of the dictionary itself, so later changes to AuthorsById show
        /// up in it.
        /// </summary>
        internal override void OnParsed() => Items = AuthorsById.Values;
    }
}

namespace AuthorList
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Authors;
    using TuCM5EEfvoEhv1V7QI6;

    /// <summary>
    /// Tab for the author table, keyed by author id.
    /// </summary>
    internal class AuthorListTab : TabPage
    {
        internal SortedDictionary<int, Author> AuthorsById;

        internal AuthorListTab(string name, XElement element)
            : base(name, element)
        {
            // Only the first column, the author id, is read here; the rest are handed to Author.
            _ = GetParseState()
                .AddIntColumn("AvtorId", 10, true)
                .AddStringColumn("Com", 99, true)
                .AddStringColumn("Item", 99, true)
                .AddStringColumn("Rights", 99, true)
                .AddStringColumn("Hide", 33, false)
                .AddIntColumn("Val", 11, false)
                .AddStringColumn("CityV", 255, false)
                .AddStringColumn("WasAssoc", 255, false)
                .AddStringColumn("Geroy", 1, false)
                .AddIntColumn("Museum", 10, false);
            TabHeader = "Авторы\t";
        }

        internal override void InitializeData() => AuthorsById = new ();

        /// <summary>
        /// Dictionary.Add throws when the same author id appears twice, stopping the parse of this
        /// table.
        /// </summary>
        internal override void ProcessRecord(List<string> values)
        {
            Author author = new (values);
            AuthorsById.Add(author.AvtorId, author);
        }

        /// <summary>
        /// Authors are listed in ascending id order because AuthorsById is sorted.
        /// </summary>
        internal override void OnParsed() => Items = AuthorsById.Values;
    }
}

/*
 * Loads series records into a dictionary keyed by SeqId and shows them as the tab's Items, in
 * ascending id order.
 */
namespace SeriesList
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SeriesModels;
    using Tabs;

    internal class SeriesListTab : SqlDumpTab
    {
        internal SortedDictionary<int, Series> SeriesById;

        /// <summary>
        /// The header comes from a fixed override rather than from a value set in the constructor.
        /// </summary>
        public override string TabHeader => "Последовательности";

        internal SeriesListTab(string name, XElement element)
            : base(name, element)
        {
            _ = GetParseState()
            .AddDescending("SeqId", 10, true)
            .AddAscending("SeqName", 254, true);
        }

        internal override void OnReset() => SeriesById = new ();

        internal override void ProcessRecord(List<string> values)
        {
            Series series = new (values);
            // A repeated SeqId makes Add throw.
            SeriesById.Add(series.SeqId, series);
        }

        internal override void OnParsed() => Items = SeriesById.Values;
    }
}

namespace SeriesList
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using SeriesModels;
    using TuCM5EEfvoEhv1V7QI6;

    /// <summary>
    /// Tab for the series table, keyed by series id.
    /// </summary>
    internal class SeriesListTab : TabPage
    {
        internal SortedDictionary<int, Series> SeriesById;

        public override string TabHeader => "Последовательности";

        internal SeriesListTab(string name, XElement element)
            : base(name, element)
        {
            _ = GetParseState()
            .AddIntColumn("SeqId", 10, true)
            .AddStringColumn("SeqName", 254, true);
        }

        internal override void InitializeData() => SeriesById = new ();

        /// <summary>
        /// Dictionary.Add throws on a repeated series id, so each id may appear only once in the
        /// dump.
        /// </summary>
        internal override void ProcessRecord(List<string> values)
        {
            Series series = new (values);
            SeriesById.Add(series.SeqId, series);
        }

        /// <summary>
        /// Items shows series in ascending id order because SeriesById is sorted.
        /// </summary>
        internal override void OnParsed() => Items = SeriesById.Values;
    }
}

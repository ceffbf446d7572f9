/*
 * Represents one book-series link read from a record. Its Series and Name are looked up through
 * the owning tab's SeriesById each time they are read.
 */
namespace SeriesBooks
{
    using System;
    using System.Collections.Generic;
    using BookSeries;
    using Converters;
    using SeriesModels;

    internal class BookEntry : IComparable
    {
        internal BookSeriesTab Tab;
        private readonly int bookId;
        private readonly int seqId;
        private readonly int seqNumber;
        private readonly int rank;

        internal BookEntry(List<string> values)
        {
            // With null values every number stays 0, so the entry has BookId 0 and SeqId 0.
            if (values == null)
            {
                return;
            }

            bookId = DateConverter.ParseInt(values[0]);
            seqId = DateConverter.ParseInt(values[1]);
            seqNumber = DateConverter.ParseInt(values[2]);
            rank = DateConverter.ParseInt(values[4]);
        }

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int BookId => bookId;

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int SeqId => seqId;

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int SeqNumb => seqNumber;

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Center)]
        public int Rank => rank;

        public string Name => Series?.SeqName;

        [FParser.Model.DisplayStyle(IsHidden = true)]
        public Series Series
        {
            get
            {
                Series series = null;
                // If Tab or SeriesById is null, or SeqId is not a key, series stays null, and Name
                // then returns null as well.
                _ = Tab?.SeriesById?.TryGetValue(SeqId, out series);

                return series;
            }
        }

        public int CompareTo(object other)
        {
            BookEntry entry = other as BookEntry;
            // Only numbered versus unnumbered matters here: SeqNumb 0 against 3 gives 1, which
            // places the unnumbered entry after the numbered one. Two numbered entries, or two
            // unnumbered ones, compare equal. The argument must be a BookEntry, because the result
            // of the as cast is dereferenced.
            return SeqNumb == 0 && entry.SeqNumb > 0 ? 1 : SeqNumb > 0 && entry.SeqNumb == 0 ? -1 : 0;
        }
    }
}

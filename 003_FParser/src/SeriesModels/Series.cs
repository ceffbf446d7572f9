/*
 * Holds a series id and name parsed from a record, plus a mutable Priority that the record does
 * not supply.
 */
namespace SeriesModels
{
    using System.Collections.Generic;
    using Converters;

    internal class Series
    {
        private readonly int seqId;
        private readonly string seqName;
        private int priority;

        /// <summary>
        /// Leaves SeqId at 0 and SeqName null.
        /// </summary>
        public Series()
        {
        }

        public Series(List<string> values)
        {
            seqId = DateConverter.ParseInt(values[0]);
            seqName = values[1];
        }

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int SeqId => seqId;

        public string SeqName => seqName;

        /// <summary>
        /// Priority is the only settable member and is hidden from display.
        /// </summary>
        [FParser.Model.DisplayStyle(IsHidden = true)]
        public int Priority
        {
            get => priority;
            set => priority = value;
        }
    }
}

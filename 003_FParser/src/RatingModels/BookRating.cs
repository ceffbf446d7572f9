/*
 * Accumulates votes for one book and reports their average. Each row passed to AddVote adds the
 * integer in column 3; rows whose value does not parse are ignored and do not count as votes.
 */
using FParser.Model;
using System.Collections.Generic;
using System.Windows;

namespace RatingModels
{
    class BookRating
    {
        readonly int bookId;
        int total;
        int votes;

        internal BookRating(int bookId, List<string> values)
        {
            this.bookId = bookId;

            this.AddVote(values);
        }

        internal void AddVote(List<string> values)
        {
            int vote;
            if (int.TryParse(values[3], out vote))
            {
                votes++;
                this.SetTotal(this.GetTotal() + vote);
            }
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int BookId
        {
            get { return bookId; }
        }

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Rate
        {
            get
            {
                // A book with no vote that counts rates 0.
                double nR = votes == 0 ? 0 : (double)GetTotal() / votes;
                // Rounds to one decimal: a total of 14 over 3 votes gives 4.666…, ×10 rounds to
                // 47, so 4.7; the text then shows this average and the vote count between resolved
                // separators.
                nR = System.Math.Round(nR * 10) / 10;
                return (nR.ToString()) + Resources.StringResolver.Get(-659176211 ^ -659169557) + votes.ToString() + Resources.StringResolver.Get(unchecked(-(427587050)) ^ -427585512);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int RoundedAverage()
        {
            // Rounds the plain average to a whole number with Math.Round's default to-even rule,
            // so 2.5 becomes 2.
            return votes == 0 ? 0 : (int)System.Math.Round((double)GetTotal() / votes);
        }

        [System.Runtime.CompilerServices.SpecialName]
        private int GetTotal()
        {
            return this.total;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetTotal(int value)
        {
            this.total = value;
        }
    }
}

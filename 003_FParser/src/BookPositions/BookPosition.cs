/*
 * Holds one book-author-position record as three integers parsed from the first three fields, and
 * orders records by their position.
 */
namespace BookPositions
{
    using System;
    using System.Collections.Generic;
    using Converters;

    internal class BookPosition : IComparable
    {
        private readonly int bookId;
        private readonly int authorId;
        private readonly int position;

        internal BookPosition(List<string> values)
        {
            bookId = DateConverter.ParseInt(values[0]);
            authorId = DateConverter.ParseInt(values[1]);
            position = DateConverter.ParseInt(values[2]);
        }

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int BookId => bookId;

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int AvtorId => authorId;

        [FParser.Model.DisplayStyle(Align = System.Windows.HorizontalAlignment.Right)]
        public int Pos => position;

        /// <summary>
        /// Orders records by the sign of the difference: Pos 2 against Pos 5 gives -3, so the first
        /// record sorts earlier. The argument must be a BookPosition, or the cast throws.
        /// </summary>
        public int CompareTo(object other) => Pos - ((BookPosition)other).Pos;
    }
}

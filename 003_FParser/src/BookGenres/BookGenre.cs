/*
 * Wraps one parsed dump row that links a book to a genre, and exposes both ids as right-aligned
 * integer columns.
 */
using FParser.Model;
using System.Collections.Generic;
using System.Windows;
using Converters;

namespace BookGenres
{
    class BookGenre
    {
        readonly int bookId;
        readonly int genreId;

        /// <summary>
        /// Reads columns 1 and 2 and ignores column 0, so the list must hold at least three
        /// entries.
        /// </summary>
        internal BookGenre(List<string> item)
        {
            this.bookId = DateConverter.ParseInt(item[1]);
            this.genreId = DateConverter.ParseInt(item[2]);
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int BookId
        {
            get { return bookId; }
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int GenreId
        {
            get { return genreId; }
        }
    }
}

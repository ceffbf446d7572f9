/*
 * Wraps one parsed dump row as a book id and a file name, with the id shown right-aligned.
 */
using FParser.Model;
using System.Collections.Generic;
using System.Windows;
using Converters;

namespace BookModels
{
    class BookRecord
    {
        readonly int bookId;
        readonly string fileName;

        /// <summary>
        /// Takes the id from column 0 and the file name from column 1 unchanged.
        /// </summary>
        internal BookRecord(List<string> item)
        {
            this.bookId = DateConverter.ParseInt(item[0]);
            this.fileName = item[1];
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int BookId
        {
            get { return bookId; }
        }

        public string FileName
        {
            get { return fileName; }
        }
    }
}

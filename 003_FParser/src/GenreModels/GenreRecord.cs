/*
 * Wraps one parsed genre row as an id and three text fields, with grid hints that right-align the
 * id and widen the description.
 */
using FParser.Model;
using System.Collections.Generic;
using System.Windows;
using Converters;

namespace GenreModels
{
    class GenreRecord
    {
        readonly int genreId;
        readonly string genreCode;
        readonly string genreDesc;
        readonly string genreMeta;

        /// <summary>
        /// Needs at least four columns: the id from column 0, then the code, description and meta
        /// text from columns 1 to 3, stored unchanged.
        /// </summary>
        public GenreRecord(List<string> item)
        {
            this.genreId = DateConverter.ParseInt(item[0]);
            this.genreCode = item[1];
            this.genreDesc = item[2];
            this.genreMeta = item[3];
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int GenreId
        {
            get { return genreId; }
        }

        public string GenreCode
        {
            get { return genreCode; }
        }

        [DisplayStyle(Width = 250)]
        public string GenreDesc
        {
            get { return genreDesc; }
        }

        public string GenreMeta
        {
            get { return genreMeta; }
        }
    }
}

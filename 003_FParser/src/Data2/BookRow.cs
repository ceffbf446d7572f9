using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BookListing;
using FileOptions;
using FParser;
using FParser.Model;
using FParser.Model.Flibusta;
using InpxFormats;
using SeriesModels;

namespace Data2
{
    /// <summary>
    /// One book of the common list: the book's own columns joined with its authors, genres, series,
    /// rating and file name from the other tables that the list holds. It builds the book's INP line.
    /// </summary>
    internal class BookRow : BaseNotify
    {
        readonly Books.BookEntry book;
        bool isFit = true;
        string customFileName;
        string customFileType;
        int? customSeqNum;

        internal BookRow(BookListViewModel context, Books.BookEntry book)
        {
            Context = context;
            this.book = book;
        }

        internal BookListViewModel Context { get; }

        /// <summary>Whether the book is chosen: it fits the filter or was marked.</summary>
        public bool IsFit
        {
            get => isFit;
            set { isFit = value; SetProperty(nameof(IsFit)); }
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int BookId => book.BookId;

        [DisplayStyle(Width = 150)]
        public string Authors => string.Join(", ", GetAuthors().Select(a => a.GetFullName()));

        [DisplayStyle(Width = 200)]
        public string Title => book.Title;

        /// <summary>The book's first series by priority; choosing another one puts it first.</summary>
        [DisplayStyle(Width = 150, IsComboBox = true, SortPath = "SeriesName")]
        public Series Series
        {
            get => SeqPriorList.FirstOrDefault()?.Series;
            set { if (value != null) Context.PromoteBook(value); }
        }

        [DisplayStyle(IsHidden = true)]
        public string SeriesName => Series?.SeqName;

        [DisplayStyle(Width = 150)]
        public string Genres => string.Join(", ", GetGenres().Select(g => g.GenreDesc));

        [DisplayStyle(Align = HorizontalAlignment.Right, IsFormatInt = true)]
        public long FileSize => book.FileSize;

        [DisplayStyle(Align = HorizontalAlignment.Center, SortPath = "TimeInt")]
        public string Time => book.Time;

        [DisplayStyle(IsHidden = true)]
        public int TimeInt => book.TimeInt;

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Lang => book.Lang;

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string FileType => customFileType ?? book.FileType;

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public char Deleted => book.Deleted;

        /// <summary>The book's file name by the chosen file naming: its stored name, or its id.</summary>
        public string FileName =>
            Context.mark.File.State == FileState.FileName && Context.SizeGroups != null && Context.SizeGroups.TryGetValue(BookId, out var record) && !string.IsNullOrWhiteSpace(record.FileName)
                ? record.FileName
                : BookId + "." + book.FileType;

        /// <summary>
        /// The name that the book's file is looked up by in a folder or an archive: its file name, or
        /// its id alone for zipped books, whose names are looked up without their extensions.
        /// </summary>
        [DisplayStyle(IsHidden = true)]
        public string InpFileName => Context.mark.File.State == FileState.Zipped ? BookId.ToString() : FileName;

        /// <summary>The archive, and folder in it, that a sync found the book in.</summary>
        [DisplayStyle(IsHidden = true)]
        public string CustomFolder { get; set; }

        [DisplayStyle(IsHidden = true)]
        public InpVersion viewMode { get; set; }

        [DisplayStyle(IsHidden = true)]
        public InpxStatus Status { get; set; }

        /// <summary>The book's series links, those with a priority first in priority order.</summary>
        [DisplayStyle(IsHidden = true)]
        public List<SeriesBooks.BookEntry> SeqPriorList
        {
            get
            {
                if (Context.LanguageItems == null || !Context.LanguageItems.TryGetValue(BookId, out var list))
                    return new List<SeriesBooks.BookEntry>();
                return list.Where(s => s.Series != null).OrderBy(s => s.Series.Priority > 0 ? s.Series.Priority : int.MaxValue).ToList();
            }
        }

        /// <summary>The file's name as it was found on disk; null goes back to FileName.</summary>
        internal void SetCustomFileName(string name) => customFileName = name;

        /// <summary>The book's number inside the archive that it was found in.</summary>
        internal void SetCustomSeqNum(int? number) => customSeqNum = number;

        internal void SetCustomFileType(string type) => customFileType = type;

        IEnumerable<Authors.Author> GetAuthors()
        {
            if (Context.IndexedBooksById == null || Context.AuthorGroups == null || !Context.IndexedBooksById.TryGetValue(BookId, out var positions))
                return Enumerable.Empty<Authors.Author>();
            return positions.Select(p => Context.AuthorGroups.TryGetValue(p.AvtorId, out var author) ? author : null).Where(a => a != null);
        }

        IEnumerable<GenreModels.GenreRecord> GetGenres()
        {
            if (Context.TitleItems == null || Context.SeriesGroups == null || !Context.TitleItems.TryGetValue(BookId, out var genres))
                return Enumerable.Empty<GenreModels.GenreRecord>();
            return genres.Select(g => Context.SeriesGroups.TryGetValue(g.GenreId, out var genre) ? genre : null).Where(g => g != null);
        }

        /// <summary>
        /// The book's INP line, its fields separated by '\u0004': AUTHOR, GENRE, TITLE, SERIES, SERNO,
        /// FILE, SIZE, LIBID, DEL, EXT, DATE, then for Inp17 INSNO and FOLDER, then LANG, LIBRATE and
        /// KEYWORDS. The folder is the one a sync found, else the one given.
        /// </summary>
        internal string BuildInpLine(string folder)
        {
            string file = customFileName ?? FileName;
            int dot = file.LastIndexOf('.');
            string name = dot > 0 ? file.Substring(0, dot) : file;
            string ext = customFileName != null && dot > 0 ? file.Substring(dot + 1) : FileType;
            var series = SeqPriorList.FirstOrDefault();
            int rating = Context.DateGroups != null && Context.DateGroups.TryGetValue(BookId, out var rate) ? rate.RoundedAverage() : 0;
            var fields = new List<string>
            {
                string.Concat(GetAuthors().Select(a => $"{a.LastName},{a.FirstName},{a.MiddleName}:")),
                string.Concat(GetGenres().Select(g => g.GenreCode + ":")),
                Title,
                series?.Name ?? "",
                series == null || series.SeqNumb == 0 ? "" : series.SeqNumb.ToString(),
                name,
                FileSize.ToString(),
                BookId.ToString(),
                Deleted >= '1' ? "1" : "",
                ext,
                Time,
            };
            if (viewMode == InpVersion.Inp17)
                fields.AddRange(new[] { customSeqNum?.ToString() ?? "", CustomFolder ?? folder });
            fields.AddRange(new[] { Lang, rating == 0 ? "" : rating.ToString(), "" });
            return string.Join("\u0004", fields) + "\u0004";
        }
    }
}

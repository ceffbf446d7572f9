/*
 * Holds the rows of a book list for a view. It wraps each entry of SourceBooks in a BookRow, and
 * filters or explicit calls mark rows as fit. It keeps a count, a total size and an estimated
 * compressed size of the fit rows. LoadSourceBooks must run first, after SourceBooks and
 * GenreGroups are assigned; it also creates the PriorityList result set that PromoteBook reorders.
 * Each method that changes fit flags ends in RecalculateTotals, and BuildNumberedBooks turns the
 * fit rows into numbered ArchiveItem entries.
 */
using FParser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace BookListing
{
    using BookPositions;
    using SeriesBooks;
    using Books;
    using SeriesModels;
    using Data2;
    using Authors;
    using GenreModels;
    using BookGenres;
    using RatingModels;
    using BookModels;
    using BookSearch;
    using Priorities;
    using FileNaming;
    using FParser.Model;
    using FParser.Model.Flibusta;
    using InpxFormats;
    using Archive;
    class BookListViewModel : BaseNotify
    {
        public string TabHeader => Resources.StringResolver.Get(-1837367692 ^ -1837374458);

        IEnumerable<BookRow> items;
        /// <summary>
        /// Setting Items only raises a change notification; the fit totals change only in
        /// RecalculateTotals.
        /// </summary>
        public IEnumerable<BookRow> Items
        {
            get => items;
            set
            {
                items = value;
                SetProperty(Resources.StringResolver.Get(593261972 ^ 593257092));
            }
        }

        string sourceKey;
        BookFilterSet filterSet;
        public BookFilterSet filter
        {
            get { return filterSet; }
            set { filterSet = value; }
        }

        FileNamer namer;
        public FileNamer mark
        {
            get { return namer; }
            set { namer = value; }
        }

        /// <summary>
        /// Invoked by PromoteBook after the result set is reordered; the null-conditional call
        /// means no subscriber is required.
        /// </summary>
        internal Action Refreshed;

        /// <summary>
        /// Read by LoadSourceBooks, which builds one BookRow per entry in this list's order, so it
        /// must be assigned before that call.
        /// </summary>
        internal List<Books.BookEntry> SourceBooks;
        internal SortedDictionary<int, List<BookPosition>> IndexedBooksById;
        internal SortedDictionary<int, Author> AuthorGroups;
        /// <summary>
        /// Its values seed the PriorityList created in LoadSourceBooks, so it must be assigned
        /// before that call.
        /// </summary>
        internal SortedDictionary<int, Series> GenreGroups;
        internal SortedDictionary<int, List<SeriesBooks.BookEntry>> LanguageItems;
        internal SortedDictionary<int, int> ItemCounts;
        internal SortedDictionary<int, GenreRecord> SeriesGroups;
        internal SortedDictionary<int, List<BookGenre>> TitleItems;
        internal SortedDictionary<int, BookRating> DateGroups;
        internal SortedDictionary<int, BookRecord> SizeGroups;

        PriorityList resultSet;
        internal PriorityList GetResultSet()
        {
            return this.resultSet;
        }

        internal void SetResultSet(PriorityList value)
        {
            this.resultSet = value;
        }

        /// <summary>
        /// The same key goes to the filter set, the file namer and the PriorityList that
        /// LoadSourceBooks creates later.
        /// </summary>
        public BookListViewModel(string key, XElement element)
        {
            sourceKey = key;
            filter = new BookFilterSet(key);
            mark = new FileNamer(key);
        }

        /// <summary>
        /// Leaves filter and mark null; they must be set through their properties before
        /// ApplyFilter, ResetFilter or FormatTimeFilter run.
        /// </summary>
        internal BookListViewModel()
        {
        }

        /// <summary>
        /// Flushes and clears the current result set but keeps it, unlike Reset; does nothing when
        /// there is none.
        /// </summary>
        internal void RefreshResultSet()
        {
            GetResultSet()?.FlushAndClear();
        }

        /// <summary>
        /// Flushes the result set before dropping it, then leaves the view model with no rows and
        /// no result set until LoadSourceBooks runs again.
        /// </summary>
        internal void Reset()
        {
            Items = null;
            GetResultSet()?.FlushAndClear();
            this.SetResultSet(null);
        }

        internal void LoadSourceBooks()
        {
            // Counts = this gives the new result set a reference back to this view model.
            this.SetResultSet(new PriorityList(sourceKey, this.GenreGroups.Values) { Counts = this });
            // Capacity matches SourceBooks.Count, since exactly one row is added per entry.
            var list = new List<BookRow>(this.SourceBooks.Count);
            foreach (var it in this.SourceBooks)
            {
                var row = new BookRow(this, it);
                list.Add(row);
            }

            this.Items = list;
            RecalculateTotals();
        }

        internal void ApplyFilter()
        {
            // The filter set updates each row's fit flag; the totals are then recounted from the
            // rows.
            filter.ApplyFilters(Items);
            RecalculateTotals();
        }

        internal void ResetFilter()
        {
            filter.MarkAllFit(Items);
            RecalculateTotals();
        }

        /// <summary>
        /// A null fit toggles each given row, while true or false sets all of them to that value.
        /// Only rows that are also in Items count toward the recomputed totals.
        /// </summary>
        internal void SetFitState(IEnumerable<BookRow> books, bool? fit)
        {
            foreach (var it in books)
            {
                if (fit == null) it.IsFit = !it.IsFit;
                else it.IsFit = fit.Value;
            }

            RecalculateTotals();
        }

        void RecalculateTotals()
        {
            var sw = Stopwatch.StartNew();
            // The chained assignment zeroes all three totals through their setters, so
            // notifications fire even when Items is null and the method returns next.
            FitSize = FitSizeZip = IsFit = 0;
            if (Items == null) return;
            foreach (var book in Items)
            {
                if (book.IsFit)
                {
                    // The loop adds to the backing fields directly, so no notification fires per
                    // row.
                    fitCount++;
                    long fileSize = book.FileSize;
                    this.fitSize += fileSize;
                    // Estimated compressed size as a percentage of the file size, chosen by file
                    // type; a null or unlisted type keeps 100, meaning no reduction.
                    int compressedPercent = 100;
                    string fileType = book.FileType;
                    if (fileType != null)
                    {
                        if (fileType == Resources.StringResolver.Get(643803039 ^ 643807165))
                        {
                            compressedPercent = 48;
                        }
                        else if (fileType == Resources.StringResolver.Get(-328789945 ^ -328791353))
                        {
                            compressedPercent = 90;
                        }
                        else if (fileType == Resources.StringResolver.Get(-981185855 ^ -981184437)
                                 || fileType == Resources.StringResolver.Get(952924774 << 5 ^ 428824178))
                        {
                            compressedPercent = 40;
                        }
                        else if (fileType == Resources.StringResolver.Get(-1990970975 ^ -1990972619))
                        {
                            compressedPercent = 21;
                        }
                        else if (fileType == Resources.StringResolver.Get(-1923085049 ^ 383313167 ^ -1682378090))
                        {
                            compressedPercent = 42;
                        }
                        else if (fileType == Resources.StringResolver.Get(-1302419857 ^ -1302414137))
                        {
                            compressedPercent = 32;
                        }
                    }

                    // Integer arithmetic truncates: a 1001-byte file at 48 percent gives 1001 * 48
                    // / 100 = 48048 / 100 = 480. Multiplying before dividing keeps precision, and
                    // the long operand keeps large sizes from overflowing.
                    this.fitSizeZip += fileSize * compressedPercent / 100L;
                }
            }

            // These three notifications publish the totals accumulated in the loop, which bypassed
            // the setters.
            this.SetProperty(Resources.StringResolver.Get(unchecked(-341338970 + 382003004) ^ 40661542));
            this.SetProperty(Resources.StringResolver.Get(-1030440893 ^ -1216218651 ^ 1964333848));
            this.SetProperty(Resources.StringResolver.Get(-1578481713 ^ -1578476257));
            sw.Stop();
        }

        /// <summary>
        /// Moves the given series to the front of the result set and notifies Refreshed listeners.
        /// The result set is used without a null check, so LoadSourceBooks must have run since the
        /// last Reset.
        /// </summary>
        internal void PromoteBook(Series series)
        {
            GetResultSet().First(series);
            Refreshed?.Invoke();
        }

        internal IEnumerable<ArchiveItem> BuildNumberedBooks(InpVersion version, InpxStatus status)
        {
            // The predicate stamps version and status onto each fit row as a side effect. ToList
            // runs it once per row, so each fit row is stamped exactly once and other rows are
            // untouched.
            var fitBooks = Items.Where(it =>
                {
                    if (it.IsFit)
                    {
                        it.viewMode = version;
                        it.Status = status;
                    }

                    return it.IsFit;
                })
                .ToList();
            // Sorting by BookId ascending fixes the numbering order regardless of the order of
            // Items.
            fitBooks.Sort((x, y) => x.BookId - y.BookId);
            var ret = new List<ArchiveItem>(fitBooks.Count);
            for (int x = 0; x < fitBooks.Count; x++)
            {
                var it = fitBooks[x];
                // Indexes are 1-based: fit rows with BookId 7, 3 and 5 sort to 3, 5, 7 and get
                // index 1, 2 and 3.
                var archiveItem = new ArchiveItem { Item = it, index = x + 1 };
                ret.Add(archiveItem);
            }

            return ret;
        }

        internal string FormatTimeFilter()
        {
            return mark.BuildName(filter.timeFilter);
        }

        int fitCount;
        /// <summary>
        /// Holds the number of fit rows counted by RecalculateTotals, not a flag.
        /// </summary>
        public int IsFit
        {
            get { return fitCount; }
            set
            {
                fitCount = value;
                SetProperty(Resources.StringResolver.Get(-1790698311 ^ -1790700163));
            }
        }

        long fitSize;
        public long FitSize
        {
            get { return fitSize; }
            set
            {
                fitSize = value;
                SetProperty(Resources.StringResolver.Get(519608075 ^ 519605685));
            }
        }

        long fitSizeZip;
        /// <summary>
        /// Sum of the estimated compressed sizes of fit rows, never above FitSize since every
        /// percentage is at most 100.
        /// </summary>
        public long FitSizeZip
        {
            get { return fitSizeZip; }
            set
            {
                fitSizeZip = value;
                SetProperty(Resources.StringResolver.Get(643803039 ^ 643808591));
            }
        }
    }
}

/*
 * Decides which book rows pass a user-configured set of filters whose settings live in an XML
 * document. BookFilterSet opens the store under a base path and gives each of five filters its own
 * element. ApplyFilters collects the marked filters, tests each row against them in turn, writes
 * the outcome to the row's IsFit flag and tracks the lowest and highest ID among fitting rows.
 * Each filter derives from FilterBase, which reads and writes its settings through a wrapped XML
 * element and passes every row by default; subclasses override Matches with a range or set test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BookSearch
{
    /// <summary>
    /// Owns the five filter instances and the ID range found by the last ApplyFilters call.
    /// </summary>
    class BookFilterSet : FParser.BaseNotify
    {
        private string basePath;

        /// <summary>
        /// Backing XML document; every filter's element is taken from it, so it must exist before
        /// any filter is built.
        /// </summary>
        private XmlSettingsStore.XmlDocumentStore store;
        private XmlSettingsStore.XmlDocumentStore Store
        {
            get { return store; }
            set { store = value; }
        }

        private DeletedFiltering.DeletedFilter deleteFilterValue;
        public DeletedFiltering.DeletedFilter deleteFilter
        {
            get { return deleteFilterValue; }
            set { deleteFilterValue = value; }
        }
        private TimeFiltering.TimeFilter timeFilterValue;
        public TimeFiltering.TimeFilter timeFilter
        {
            get { return timeFilterValue; }
            set { timeFilterValue = value; }
        }
        private BookIdFiltering.BookIdFilter bookidFilterValue;
        public BookIdFiltering.BookIdFilter bookidFilter
        {
            get { return bookidFilterValue; }
            set { bookidFilterValue = value; }
        }
        private FileTypeFiltering.FileTypeFilter filetypeFilterValue;
        public FileTypeFiltering.FileTypeFilter filetypeFilter
        {
            get { return filetypeFilterValue; }
            set { filetypeFilterValue = value; }
        }
        private LanguageFiltering.LanguageFilter langFilterValue;
        public LanguageFiltering.LanguageFilter langFilter
        {
            get { return langFilterValue; }
            set { langFilterValue = value; }
        }
        /// <summary>
        /// Rebuilt on each ApplyFilters call, so it only holds the filters that were marked at that
        /// moment.
        /// </summary>
        private List<Filtering.FilterBase> allfilters;
        private List<Filtering.FilterBase> AllFilters
        {
            get { return allfilters; }
            set { allfilters = value; }
        }

        /// <summary>
        /// The store is created first because each following line asks it for an element, creating
        /// the element if absent, and wraps that element in one filter.
        /// </summary>
        internal BookFilterSet(string path)
        {
            basePath = path;
            // The store file location is the base path joined directly to a resolved name, with no
            // separator added here.
            Store = new XmlSettingsStore.XmlDocumentStore(basePath + Resources.StringResolver.Get(-115834844 ^ -115831052));
            deleteFilter = new DeletedFiltering.DeletedFilter(Store.GetOrCreateElement(Resources.StringResolver.Get(-80150780 ^ -80154130)));
            timeFilter = new TimeFiltering.TimeFilter(Store.GetOrCreateElement(Resources.StringResolver.Get(unchecked(-341338970 + 382003004) ^ 40662250)));
            bookidFilter = new BookIdFiltering.BookIdFilter(Store.GetOrCreateElement(Resources.StringResolver.Get(1348379555 ^ 1348381827)));
            filetypeFilter = new FileTypeFiltering.FileTypeFilter(Store.GetOrCreateElement(Resources.StringResolver.Get(1815714567 ^ 1815712827)));
            langFilter = new LanguageFiltering.LanguageFilter(Store.GetOrCreateElement(Resources.StringResolver.Get(~-387959970 ^ 387957757)));
        }

        /// <summary>
        /// Filters are combined with AND: a row fits only if every marked filter matches it. When
        /// no filter is marked, every row fits and the range spans all IDs.
        /// </summary>
        internal void ApplyFilters(IEnumerable<Data2.BookRow> books)
        {
            // Marked filters are added in a fixed order (deleted, time, ID, file type, language);
            // that order decides which Matches runs first for each row.
            AllFilters = new List<Filtering.FilterBase>();
            if (deleteFilter.IsMarked)
                AllFilters.Add(deleteFilter);
            if (timeFilter.IsMarked)
                AllFilters.Add(timeFilter);
            if (bookidFilter.IsMarked)
                AllFilters.Add(bookidFilter);
            if (filetypeFilter.IsMarked)
                AllFilters.Add(filetypeFilter);
            if (langFilter.IsMarked)
                AllFilters.Add(langFilter);

            // Start values let the first fitting row set both bounds. Example: fitting IDs 5, 12
            // and 9 give min 5 and max 12. If no row fits, min stays int.MaxValue and max stays
            // int.MinValue.
            minBookId = int.MaxValue;
            maxBookId = int.MinValue;
            foreach (Data2.BookRow book in books)
            {
                bool fits = true;
                // Stops at the first failing filter, so later filters are not evaluated for that
                // row.
                foreach (Filtering.FilterBase filter in AllFilters)
                {
                    if (!filter.Matches(book))
                    {
                        fits = false;
                        break;
                    }
                }
                // Only fitting rows widen the range; rejected rows leave it unchanged.
                if (fits)
                {
                    int id = book.BookId;
                    if (id > maxBookId)
                        maxBookId = id;
                    if (id < minBookId)
                        minBookId = id;
                }
                // Every row's flag is overwritten, so results from an earlier call never linger.
                book.IsFit = fits;
            }

            if (bookidFilter.IsMarked)
            {
                // When the ID filter is marked, a positive From replaces the lowest ID computed
                // from the fitting books, and a positive To the highest.
                if (bookidFilter.From.HasValue && bookidFilter.From > 0)
                    MinBookId = bookidFilter.From;
                if (bookidFilter.To.HasValue && bookidFilter.To > 0)
                    MaxBookId = bookidFilter.To;
            }
            // Runs after the range is final, passing two resolved names to SetProperty.
            SetProperty(Resources.StringResolver.Get(-137980168 << 1 ^ -275963252));
            SetProperty(Resources.StringResolver.Get(-505134369 << 4 ^ 507781730));
        }

        /// <summary>
        /// Sets every row as fitting without evaluating filters and without touching MinBookId or
        /// MaxBookId.
        /// </summary>
        internal void MarkAllFit(IEnumerable<Data2.BookRow> books)
        {
            foreach (Data2.BookRow book in books)
            {
                book.IsFit = true;
            }
        }

        /// <summary>
        /// Null until the first ApplyFilters call assigns it.
        /// </summary>
        private int? minBookId = null;
        public int? MinBookId
        {
            get { return minBookId; }
            set { minBookId = value; }
        }
        private int? maxBookId = null;
        public int? MaxBookId
        {
            get { return maxBookId; }
            set { maxBookId = value; }
        }
    }
}

namespace Filtering
{
    /// <summary>
    /// Shared base: holds a sort ordinal and a wrapped XML element through which all persisted
    /// settings are read and written.
    /// </summary>
    abstract class FilterBase : FParser.BaseNotify
    {
        /// <summary>
        /// Read and written only through GetSortOrder and SetSortOrder.
        /// </summary>
        private int ordinal;
        internal int GetSortOrder()
        {
            return ordinal;
        }
        internal void SetSortOrder(int order)
        {
            ordinal = order;
        }

        /// <summary>
        /// Set once by the constructor; the getters and setters of IsMarked and of the subclass
        /// options all go through it.
        /// </summary>
        private XmlElementModel.XmlElementBase settings;
        protected XmlElementModel.XmlElementBase GetStore()
        {
            return settings;
        }
        protected void SetStore(XmlElementModel.XmlElementBase element)
        {
            settings = element;
        }
        public virtual string Header
        {
            get { return Resources.StringResolver.Get(643803039 ^ 643803191); }
        }
        /// <summary>
        /// Whether BookFilterSet includes this filter; the setter writes the flag to XML first,
        /// then calls SetProperty.
        /// </summary>
        public bool IsMarked
        {
            get { return GetStore().GetBool(Resources.StringResolver.Get(-981185855 ^ -981187327)); }
            set
            {
                GetStore().Set(Resources.StringResolver.Get(1083122843 ^ 1083124571), value);
                SetProperty(Resources.StringResolver.Get(1919172036 ^ 1919169028));
            }
        }
        /// <summary>
        /// Wraps the given XElement, so the filter edits that element of the shared store in place.
        /// </summary>
        internal FilterBase(System.Xml.Linq.XElement element)
        {
            SetStore(new XmlElementModel.XmlElementBase(element));
        }
        /// <summary>
        /// Default accepts every row; subclasses that call it after their own checks inherit this
        /// pass.
        /// </summary>
        internal virtual bool Matches(Data2.BookRow book)
        {
            return true;
        }
    }
}

namespace TimeFiltering
{
    class TimeFilter : Filtering.FilterBase
    {
        public override string Header
        {
            get { return Resources.StringResolver.Get(-115834844 ^ -115830800); }
        }
        public int? From
        {
            get
            {
                // A stored zero is mapped to null, so zero means no lower bound.
                int value = GetStore().GetInt(Resources.StringResolver.Get(unchecked(780844707 + -521360781) ^ 259483382), default(int?));
                if (value == 0)
                    return null;
                return value;
            }
            set { GetStore().Set(Resources.StringResolver.Get(-543106891 ^ -543107243), value); }
        }
        public int? To
        {
            get
            {
                // Same mapping: zero or missing gives null, meaning no upper bound.
                int value = GetStore().GetInt(Resources.StringResolver.Get(-1490563979 ^ -1490566247), default(int?));
                if (value == 0)
                    return null;
                return value;
            }
            set { GetStore().Set(Resources.StringResolver.Get(-887788436 ^ -887790720), value); }
        }
        internal TimeFilter(System.Xml.Linq.XElement element) : base(element)
        {
        }
        /// <summary>
        /// Both bounds are inclusive and each is applied only when positive; a null bound compares
        /// false and is skipped. Example: From 10, To 20 rejects TimeInt 25 and accepts 10 and 20.
        /// </summary>
        internal override bool Matches(Data2.BookRow book)
        {
            if (From > 0 && book.TimeInt < From)
                return false;
            if (To > 0 && book.TimeInt > To)
                return false;
            return true;
        }
    }
}

namespace BookIdFiltering
{
    class BookIdFilter : Filtering.FilterBase
    {
        public override string Header
        {
            get { return Resources.StringResolver.Get(-1700523862 ^ -1700521308); }
        }
        public int? From
        {
            get
            {
                // Zero is returned as null, so it imposes no lower ID bound.
                int value = GetStore().GetInt(Resources.StringResolver.Get(-1990970975 ^ -1990967743), default(int?));
                if (value == 0)
                    return null;
                return value;
            }
            set { GetStore().Set(Resources.StringResolver.Get(-1186726761 ^ -1186729097), value); }
        }
        public int? To
        {
            get
            {
                int value = GetStore().GetInt(Resources.StringResolver.Get(-1490563979 ^ -1490566247), default(int?));
                if (value == 0)
                    return null;
                return value;
            }
            set { GetStore().Set(Resources.StringResolver.Get(-1578481713 ^ -1578481629), value); }
        }
        internal BookIdFilter(System.Xml.Linq.XElement element) : base(element)
        {
        }
        /// <summary>
        /// Inclusive ID range. Example: From 100 with To null accepts ID 100 and above and rejects
        /// 99.
        /// </summary>
        internal override bool Matches(Data2.BookRow book)
        {
            if (From > 0 && book.BookId < From)
                return false;
            if (To > 0 && book.BookId > To)
                return false;
            return true;
        }
    }
}

namespace FileTypeFiltering
{
    class FileTypeFilter : Filtering.FilterBase
    {
        public override string Header
        {
            get { return Resources.StringResolver.Get(1622201535 ^ 1622203211); }
        }
        public bool Fb2
        {
            get { return GetStore().GetBool(Resources.StringResolver.Get(-1343186096 ^ -1343190184)); }
            set { GetStore().Set(Resources.StringResolver.Get(384766514 ^ 384762426), value); }
        }
        public bool NonFb2
        {
            get { return GetStore().GetBool(Resources.StringResolver.Get(970593979 ^ 1856431837 ^ 1467801716)); }
            set { GetStore().Set(Resources.StringResolver.Get(unchecked(1180761737 - -250284586) ^ 1431050401), value); }
        }
        internal FileTypeFilter(System.Xml.Linq.XElement element) : base(element)
        {
        }
        /// <summary>
        /// A row passes only through a checked option; with neither Fb2 nor NonFb2 checked, every
        /// row is rejected while the filter is marked.
        /// </summary>
        internal override bool Matches(Data2.BookRow book)
        {
            if (Fb2 && book.FileType == Resources.StringResolver.Get(unchecked(-1149996492 + -2134954203) ^ 1010020731))
                return true;
            // NonFb2 accepts any file type other than the resolved value, including an empty or
            // unrecognized one.
            if (NonFb2 && book.FileType != Resources.StringResolver.Get(1186553962 ^ 1186558024))
                return true;
            return false;
        }
    }
}

namespace LanguageFiltering
{
    class LanguageFilter : Filtering.FilterBase
    {
        public override string Header
        {
            get { return Resources.StringResolver.Get(unchecked(659667109 + -225805492) ^ 433857501); }
        }
        public bool Russian
        {
            get { return GetStore().GetBool(Resources.StringResolver.Get(-1351861061 ^ -1351865213)); }
            set { GetStore().Set(Resources.StringResolver.Get(901137643 ^ 901141715), value); }
        }
        public bool English
        {
            get { return GetStore().GetBool(Resources.StringResolver.Get(unchecked(-341338970 + 382003004) ^ 40659874)); }
            set { GetStore().Set(Resources.StringResolver.Get(-1700523862 ^ -1700527894), value); }
        }
        internal LanguageFilter(System.Xml.Linq.XElement element) : base(element)
        {
        }
        /// <summary>
        /// Accepts a row only when its Lang equals the value for a checked option; with both
        /// unchecked, no row passes while the filter is marked.
        /// </summary>
        internal override bool Matches(Data2.BookRow book)
        {
            if (Russian && book.Lang == Resources.StringResolver.Get(2139708352 ^ 2139704200))
                return true;
            if (English && book.Lang == Resources.StringResolver.Get(-844457424 << 2 ^ 917141648))
                return true;
            return false;
        }
    }
}

namespace DeletedFiltering
{
    class DeletedFilter : Filtering.FilterBase
    {
        public override string Header
        {
            get { return Resources.StringResolver.Get(unchecked(659667109 + -225805492) ^ 433857449); }
        }
        /// <summary>
        /// Compares the Deleted character against '1': '0' passes and '1' or any higher character
        /// is rejected; passing rows then fall through to the base test, which accepts.
        /// </summary>
        internal override bool Matches(Data2.BookRow book)
        {
            if (book.Deleted >= '1')
                return false;
            return base.Matches(book);
        }
        internal DeletedFilter(System.Xml.Linq.XElement element) : base(element)
        {
        }
    }
}

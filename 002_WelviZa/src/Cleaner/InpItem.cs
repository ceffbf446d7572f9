using Base;
using System.ComponentModel;
using System.Linq;

namespace WelviZa.Cleaner
{
    public class InpItem : INotifyPropertyChanged
    {
        public bool HasBook = false;

        public int[] genresIDs;

        public string[] genres {
            get
            {
                string[] genr = desc(RecordProperty.genre)?.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                // An empty or missing genre field yields "Other", the code that sGenres.getIDList gives it.
                if (genr == null || genr.Count() == 0)
                {
                    Genre def_g = sGenres.GetGenre("Other");
                    genr = new string[] { def_g.code };
                }
                return genr;
            }
        }

        private string _lang;
        public string lang { get => _lang; set => _lang = value; }

        public string title { get => desc(RecordProperty.title); }

        private long _size;
        public long size { get => _size; set => _size = value; }

        public int langID;

        public string Size { get => AppUtilities.sizeToStringConvert(size, false); }

        public bool iscopy;

        private ZipEntryInfo _zipinfo;
        public ZipEntryInfo zipinfo { get => _zipinfo; set => _zipinfo = value; }
        /// <summary>
        /// ZipSize and FullSize stay 0 until sync attaches a ZipEntryInfo to this item.
        /// </summary>
        public long ZipSize { get { if (zipinfo != null) { return zipinfo.arcsize; } { return 0; } } }
        public long FullSize { get { if (zipinfo != null) { return zipinfo.fullsize; } { return 0; } } }

        private string _catalog;
        public string catalog { get => _catalog; set => _catalog = value; }
        /// <summary>
        /// Joins the record's name and extension fields with a dot; Sync looks up this name among
        /// an archive's entry names.
        /// </summary>
        public string file { get => desc(RecordProperty.file) + "." + desc(RecordProperty.ext); }

        /// <summary>
        /// Commas become spaces, the names are split on ':' with empty pieces dropped, and the
        /// pieces are passed to MergeStrings; a missing author field gives null.
        /// </summary>
        public string author { get => desc(RecordProperty.author)?.Replace(',', ' ')?.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries)?.MergeStrings(); }
        
        
        public string genre => new GenresCollection(genres).ToString();
        public string copy { get => iscopy ? "copy" : ""; }
        /// <summary>
        /// Joins archive name and file with a backslash, e.g. "d.zip" and "12.fb2" give
        /// "d.zip\12.fb2".
        /// </summary>
        public string fullname => catalog + @"\" + file;

        private bool _IsExclude;
        public bool IsExclude {
            get { return _IsExclude; } set { _IsExclude = value; FirePropertyChanged("IsExclude"); } }

        public bool IsSelected;

        public string line;

        public bool isok = false;
        private string desc(RecordProperty a)
        {
            return RecordBase.DescToString(line, a);
        }

        /// <summary>
        /// Only records with 15 or 17 fields are parsed and get isok; any other count leaves isok
        /// false and every field at its default. With 15 fields, the language is at index 11 and
        /// the archive comes from the catalog argument; with 17, the language is at index 13 and
        /// the archive at index 12.
        /// </summary>
        public InpItem(string line, string catalog)
        {

            
            this.line = line;

            string[] parse = line.Split('\u0004');
            int len = parse.Count();

            switch(len)
            {
                case 15:
                case 17:
                    {
                        genresIDs = sGenres.getIDList(parse[1]);
                        // A size that does not parse leaves size at 0.
                        if (long.TryParse(parse[6], out long s))
                        {
                            size = s;
                        }

                        iscopy = parse[8] == "1";

                        if(len == 15)
                        {
                            lang = parse[11];
                            this.catalog = catalog;
                        }
                        if(len == 17)
                        {
                            lang = parse[13];
                            this.catalog = parse[12];
                        }

                        // Keeps the first two letters in lower case, e.g. "RU-ru" gives "ru"; a
                        // value shorter than two characters becomes empty.
                        lang = lang.Length < 2 ? "" : lang.Substring(0, 2).ToLower();

                        langID = sGenres.getIDlang(lang);
                        isok = true;
                        break;
                    }
            }

            
        }
        #region

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed, so setting IsExclude never fails because
        /// of a handler.
        /// </summary>
        private void FirePropertyChanged(string p)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
            }
            catch { }
        }
        #endregion
    }
}

using WelviZa.Cleaner;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Base
{
    /// <summary>
    /// A record is driven through its two lines: properties such as FileName, FullFileName and Size
    /// read and write fields of bookLine, while editWriter fills editLine.
    /// </summary>
    public class RecordBase
    {
        private recordStatus status;
        public recordStatus Status { get => this.status; set => this.status = value; }

        private string error;
        public string Error { get => this.error; set => this.error = value; }

        private bool hasAnno;
        public bool HasAnno { get => this.hasAnno; set => this.hasAnno = value; }

        private bool isNested;
        public bool IsNested { get => this.isNested; set => this.isNested = value; }

        /// <summary>
        /// Starts as descCount separators, which gives descCount + 1 empty fields.
        /// </summary>
        public string bookLine = new string('\u0004', descCount);
        private string editline;

        /// <summary>
        /// A null or empty edit line is rebuilt as an all-empty line on first read, so readers
        /// never see null.
        /// </summary>
        public string editLine
        {
            get
            {
                if (String.IsNullOrEmpty(this.editline))
                {
                    this.editline = new string('\u0004', descCount);
                }
                return this.editline;
            }
            set => this.editline = value;
        }

        /// <summary>
        /// The point before the extension is trimmed when the ext field is empty. Nested records
        /// take only the file field, because their file field already carries its own archive
        /// extension.
        /// </summary>
        public string FileName
        {
            get
            {
                string n = (IsNested) ? "" : AppUtilities.TrimEndPoint("." + this.bookReader(RecordProperty.ext));
                return this.bookReader(RecordProperty.file) + n;
            }

            set
            {
                // Nested records keep the whole given name in the file field and leave ext
                // untouched.
                if (IsNested)
                {
                    this.bookWriter(RecordProperty.file, value);
                    return;
                }
                string ext = AppUtilities.GetExtension(value);

                if (String.IsNullOrEmpty(ext))
                {
                    ext = "";
                }
                else
                {
                    ext = AppUtilities.TrimPoint(ext);
                }

                this.bookWriter(RecordProperty.ext, ext);
                string fn = null;
                if (String.IsNullOrEmpty(ext))
                {
                    fn = value;
                }
                else
                {
                    // The length works out to value.LastIndexOf("."), so for "book.fb2" the file
                    // field becomes "book" and ext holds the trimmed extension.
                    fn = value.Substring(0, value.Length - (value.Length - value.LastIndexOf(".")));
                }
                this.bookWriter(RecordProperty.file, fn);
            }
        }

        /// <summary>
        /// Trimming the backslashes stops an empty folder from producing a leading "\".
        /// </summary>
        public virtual string FullFileName
        {
            get
            {
                string f = (bookReader(RecordProperty.folder) + @"\" + FileName).Trim();
                return f.Trim('\\');
            }
            set
            {
                // FileName is assigned before the folder, so an exception from the directory step
                // leaves the new name with the old folder. The empty catch then hides that
                // exception.
                try
                {
                    FileName = AppUtilities.GetFileName(value);
                    string folder = AppUtilities.GetDirectoryName(value);
                    this.bookWriter(RecordProperty.folder, folder);
                }
                catch { }
            }
        }

        public long Size
        {
            get
            {
                // An empty or non-numeric size field reads as 0.
                if (Int64.TryParse(this.bookReader(RecordProperty.size), out long n))
                {
                    return n;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this.bookWriter(RecordProperty.size, value.ToString());
            }
        }

        public string sortString;
        public string SortStringSecondary;
        public long sortNumber;

        private bool isok = false;
        public bool IsOk { get => this.isok; set => this.isok = value; }

        /// <summary>
        /// Parses a stored line. The record is marked nested when the file field's own extension is
        /// an archive extension and differs, ignoring case, from the ext field. IsOk is set even
        /// when the input is empty.
        /// </summary>
        public RecordBase(string inp)
        {
            if (!String.IsNullOrEmpty(inp))
            {
                this.bookLine = inp;
                string fileFN = this.bookReader(RecordProperty.file);
                string ext = AppUtilities.TrimPoint(this.bookReader(RecordProperty.ext));

                string ExtFN = AppUtilities.GetExtension(fileFN);
                if (AppUtilities.IsAnyArchiveExt(ExtFN) && String.Compare(ext, AppUtilities.TrimPoint(ExtFN), true) != 0)
                {
                    this.IsNested = true;
                }
            }
            IsOk = true;
        }

        public RecordBase()
        {
        }

        /// <summary>
        /// A blank or whitespace edit field falls back to the book field, so edits override only
        /// where they hold text.
        /// </summary>
        public string resultDisplay(RecordProperty id)
        {
            string tmp = editReader((id)).Trim();

            if (tmp == "")
            {
                return this.bookReader(id);
            }
            else
            {
                return tmp;
            }
        }

        public string bookReader(RecordProperty id)
        {
            return DescToString(bookLine, id);
        }

        public string editReader(RecordProperty id)
        {
            return DescToString(this.editLine, id);
        }

        public void bookWriter(RecordProperty id, string data)
        {
            WriteToLine(ref bookLine, id, data);
        }

        /// <summary>
        /// Reading editLine in the condition runs its getter, which fills the backing field. That
        /// is why the write through the field reference never receives null.
        /// </summary>
        public void editWriter(RecordProperty id, string data)
        {
            if (editLine == null)
                editLine = new string('\u0004', descCount);

            WriteToLine(ref this.editline, id, data);
        }

        public static void lineStartLen(string line, RecordProperty d, out int start, out int len)
        {
            start = 0;
            len = 0;
            if (line == null)
            {
                return;
            }
            int counter = 0;
            int d_i = (int)d;
            // author is the text before the first separator. With no separator the length is -1,
            // which DescToString treats as empty.
            if (d == RecordProperty.author)
            {
                len = line.IndexOf('\u0004');
                return;
            }
            else if (d == RecordProperty.publisher)
            {
                // publisher is read as everything after the last separator.
                start = line.LastIndexOf('\u0004') + 1;
                len = line.Length - start;
                return;
            }

            for (int i = 0, e = line.Length; i < e; i++)
            {
                if (line[i] == '\u0004')
                {
                    counter++;
                    if (d_i == counter)
                    {
                        start = i + 1;
                    }

                    // If the closing separator is never reached, len stays 0.
                    if (d_i + 1 == counter)
                    {
                        len = i - start;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" for a null line, a missing field or an empty field.
        /// </summary>
        public static string DescToString(string line, RecordProperty id)
        {
            if (line == null)
            {
                return "";
            }
            lineStartLen(line, id, out int start, out int len);
            if (len <= 0)
            {
                return "";
            }
            return line.Substring(start, len);
        }

        /// <summary>
        /// Replaces the field's text in place. The separators are left as they are, so the count of
        /// fields does not change.
        /// </summary>
        public static void WriteToLine(ref string line, RecordProperty id, string value)
        {
            lineStartLen(line, id, out int start, out int len);
            line = line.Remove(start, len).Insert(start, value == null ? "" : value);
        }

        /// <summary>
        /// Turns stored field text into display text. Fields without a case here are returned
        /// unchanged, and null becomes "".
        /// </summary>
        public static object Display(string data, RecordProperty id)
        {
            string dis = data;
            if (dis == null)
            {
                return "";
            }

            if (id == RecordProperty.author)
            {
                // Authors are stored as colon-separated entries with comma-separated name parts.
                // "Smith,John,:Doe,Jane,:" displays as "Smith John, Doe Jane".
                var splitedData1 = dis.Split(new char[] { ':' }).Where(s => s != "").ToArray();
                string temp = "";
                if (splitedData1 != null)
                {
                    for (int i = 0; i < splitedData1.Count(); i++)
                    {
                        temp = temp + (splitedData1[i].Replace(",", " ") + "").Trim() + ", ";
                    }

                }
                dis = temp.Trim(new char[] { ',', ' ' }).Trim();
            }
            else if (id == RecordProperty.genre)
            {
                return new GenresCollection(dis) + "";
            }
            else if (id == RecordProperty.publisher)
            {
                dis = publisherDisplay(dis);
            }
            else if (id == RecordProperty.del)
            {
                // Any non-empty value other than "0" is shown as "1"; "0" and "" show as blank.
                if (dis != "")
                {
                    if (dis == "0")
                    {
                        dis = "";
                    }
                    else
                    {
                        dis = "1";
                    }
                }
            }
            else if (id == RecordProperty.serianum)
            {
                if (dis == "0")
                {
                    dis = "";
                }
            }
            else if (id == RecordProperty.size)
            {
                // Zero shows as blank. Above 1048576 bytes the size is shown in MB with one
                // decimal in the current culture (2621440 gives 2.5 MB). Otherwise it is shown as
                // whole kB by integer division (5000 gives 4 kB). Unparsable text, including "",
                // shows as "?".
                if (long.TryParse(dis, out long _res))
                {
                    if (_res == 0)
                        return "";
                    else if (_res > 1048576)
                    {
                        double fsize = _res / 1048576d;
                        dis = fsize.ToString("f1") + " MB";

                    }
                    else
                    {
                        long fsize = _res / 1024;
                        dis = fsize + " kB";
                    }
                }
                else
                {
                    dis = "?";
                }
            }
            return dis;
        }

        public string Display(RecordProperty id)
        {
            return Display(this.bookReader(id), id) + "";
        }

        /// <summary>
        /// Checks and converts user input back to storage form. On failure it puts an error message
        /// into data and returns false. On success data is rewritten only for author and lang;
        /// other fields keep the input as typed.
        /// </summary>
        public static bool DisplayToInp(RecordProperty id, ref string data)
        {
            string lData = data;
            if (id == RecordProperty.author)
            {
                // Colons and slashes are removed because ':' ends an author entry in storage. Each
                // comma-separated name becomes up to three space-separated words, each followed by
                // a comma, closed with ':'. "John Smith, Ann Lee" becomes
                // "John,Smith,,:Ann,Lee,,:". Any word after the third is dropped.
                var splitedData1 = lData.Replace(":", "").Replace("/", "").Replace("\\", "").Split(new char[] { ',' }).Where(s => s != "").ToArray();
                string temp = "";
                if (splitedData1 != null)
                {
                    foreach (var s in splitedData1)
                    {
                        var splitedFullName = s.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < 3; ++i)
                        {
                            if (i < splitedFullName.Count())
                            {
                                temp = temp + splitedFullName[i].Trim();
                            }
                            temp = temp + ",";
                        }
                        temp = temp + ":";
                    }
                }
                data = (temp);

            }
            else if (id == RecordProperty.lang)
            {
                CultureInfo lang = null;
                try
                {
                    // Only the first two letters are used, so "english" is stored as "en". Input
                    // shorter than two letters, or a code that CultureInfo rejects, fails.
                    if (lData.Length >= 2)
                    {
                        lang = new CultureInfo(lData.Substring(0, 2));
                    }
                }
                catch { }

                if (lang == null)
                {
                    data = "Язык должен быть в формате: две буквы\r\nНапример: ru en fr es de и т.д.";
                    return false;
                }
                data = (lang + "");

            }
            else if (id == RecordProperty.rating)
            {
                // Accepts only whole numbers from 1 to 5.
                if (!Int32.TryParse(lData, out int rate) || (rate < 1 || rate > 5))
                {
                    data = "Оценка должна быть числом от 1 до 5";
                    return false;
                }
            }
            else if (id == RecordProperty.del)
            {
                if (lData != "1" && lData != "0")
                {
                    data = "Цифры:\r\n'0' - не копия \r\n'1' - копия (будет скрыта если включен режим 'Скрывать копии')";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the trimmed part at the given position of a ';'-separated string. Null input, a
        /// missing position or a blank part gives null.
        /// </summary>
        public static string getPublisherIndex(string data, int index)
        {
            string[] s = data?.Split(new char[] { ';' });
            if (s == null)
            {
                return null;
            }
            if (s.Count() >= index + 1)
            {
                string ret = s[index].Trim();
                if (ret != "")
                {
                    return ret;
                }

            }
            return null;
        }

        /// <summary>
        /// Joins the first three non-blank parts with "; " and drops the rest. "A; ;C;D" gives "A;
        /// C".
        /// </summary>
        public static string publisherDisplay(string data)
        {
            string s = RecordBase.getPublisherIndex(data, 0);
            string fir = (s == null) ? "" : s + "; ";
            s = RecordBase.getPublisherIndex(data, 1);
            string sec = (s == null) ? "" : s + "; ";
            s = RecordBase.getPublisherIndex(data, 2);
            string trd = (s == null) ? "" : s;
            return (fir + sec + trd + "").TrimEnd(new char[] { ';', ' ' });
        }

        /// <summary>
        /// Builds a temporary record only to run the constructor's nested check and the FileName
        /// parsing on a raw line.
        /// </summary>
        public static string getKey(string line)
        {
            var rec = new RecordBase(line);
            return rec.FileName;
        }

        public static string getFullKey (string line)
        {
            var rec = new RecordBase(line);
            return rec.FullFileName;
        }

        /// <summary>
        /// The key is the file name with extension (without it for nested records). TryInpx uses it
        /// for dictionary lookup.
        /// </summary>
        public string Key
        {
            get
            {
                return getKey(bookLine);
            }
        }

        /// <summary>
        /// Returns true only when the dictionary holds this record's key; a null dictionary counts
        /// as a miss. clearEdit returns false before any lookup.
        /// </summary>
        public bool TryInpx(Dictionary<string, string> dict, initMode mode)
        {
            // clearBook is handled exactly like restore.
            if (mode == initMode.clearBook)
                mode = initMode.restore;
            if (mode == initMode.clearEdit)
            {
                editLine = null;
                HasAnno = false;
                return false;
            }
            string line = null;
            if (dict?.TryGetValue(Key, out line) == true)
            {
                if (mode == initMode.inpx)
                {
                    bookLine = line;
                    Status = recordStatus.recordInpx;
                }
                // date and publisher are read before bookLine is replaced, so their non-empty old
                // values survive the new line.
                if (mode == initMode.inpxDP)
                {
                    string date = bookReader(RecordProperty.date);
                    string publs = bookReader(RecordProperty.publisher);
                    bookLine = line;
                    if (date != "")
                        bookWriter(RecordProperty.date, date);
                    if (publs != "")
                        bookWriter(RecordProperty.publisher, publs);
                    Status = recordStatus.recordInpx;
                }

                // book mode fills only records that have no data yet.
                if (mode == initMode.book && Status == recordStatus.empty)
                {
                    bookLine = line;
                    Status = recordStatus.recordBook;
                }

                if (mode == initMode.restore)
                {
                    bookLine = line;
                    Status = recordStatus.recordBook;
                }

                // Location fields are blanked in the edit line so that resultDisplay falls back to
                // the book's folder, file and ext.
                if (mode == initMode.edit)
                {
                    editLine = line;
                    editWriter(RecordProperty.folder, "");
                    editWriter(RecordProperty.file, "");
                    editWriter(RecordProperty.ext, "");
                }
                return true;
            }
            else
            {
                // On a miss, restore clears every field but keeps the file name, and marks the
                // record empty.
                if (mode == initMode.restore)
                {
                    string fn = FileName;
                    bookLine = new string('\u0004', descCount);
                    FileName = fn;
                    Status = recordStatus.empty;
                }
            }
            return false;
        }

        /// <summary>
        /// Set once to the number of enum names minus one, which is the number of separators in a
        /// line. The public setter can change it, which affects lines created later.
        /// </summary>
        private static int descCountValue;

        static RecordBase()
        {
            descCountValue = Enum.GetNames(typeof(RecordProperty)).Count() - 1;
        }

        public static int descCount
        {
            get
            {
                return descCountValue;
            }
            set
            {
                descCountValue = value;
            }
        }
    }

    /// <summary>
    /// One-way WPF converter: the binding parameter names a RecordProperty member, and the
    /// converter returns that field's display text.
    /// </summary>
    public class RecordConverter : IValueConverter
    {
        private List<string>  fieldNamesList;

        public RecordConverter()
        {
            this.fieldNamesList = Enum.GetNames(typeof(RecordProperty)).ToList();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RecordBase arg = value as RecordBase;
            if (arg == null)
            {
                return null;
            }
            // The position of the name in the enum's name list is cast to RecordProperty. An
            // unknown name or a non-RecordBase value yields null.
            int index = this.fieldNamesList.IndexOf(parameter + "");
            if (index == -1)
            {
                return null;
            }

            // Edits override the book value before display formatting is applied.
            string result = arg.resultDisplay((RecordProperty)index);
            return RecordBase.Display(result, (RecordProperty)index);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    public partial class OpenWithWindow : Window
    {
        public OpenWithWindow()
        {
            InitializeComponent();
        }

        private string _FileName;

        /// <summary>
        /// Showing the dialog waits for Loaded, so it runs only once the window exists. The
        /// parameterless constructor does not subscribe and shows nothing.
        /// </summary>
        public OpenWithWindow(string filename)
        {
            InitializeComponent();
            _FileName = filename;
            Loaded += this.OpenWithWindow_Loaded;
        }

        
        /// <summary>
        /// Passes the stored file name to OpenWithDialog.Show and then closes this window straight
        /// away.
        /// </summary>
        private void OpenWithWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OpenWithDialog.Show(_FileName, null, null);
            this.Close();
        }
    }
}

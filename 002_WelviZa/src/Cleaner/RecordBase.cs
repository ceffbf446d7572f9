/*
 * Stores a book's fields as slots in one string separated by (char)4 and reads or writes single
 * slots by their RecordProperty. bookReader, bookWriter, editReader and editWriter all go through
 * lineStartLen, which finds a slot's start and length, and DescToString and WriteToLine, which cut
 * or replace it. FileName, FullFileName and Size convert between these slots and file paths or
 * numbers. Display and DisplayToInp convert field text between its stored and shown forms. TryInpx
 * reloads the book or edit line from a dictionary keyed by file name, with behaviour chosen by
 * initMode.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace WelviZa.Cleaner
{
    /// <summary>
    /// A book record keeps all fields in one string, slots separated by (char)4 in RecordProperty order.
    /// bookLine holds stored values; editLine holds user edits over them.
    /// </summary>
    public class RecordBase
    {
        /// <summary>
        /// One separator fewer than the number of RecordProperty names, so a blank line of descCount
        /// separators has exactly one empty slot per field.
        /// </summary>
        public static int descCount { get; set; } = Enum.GetNames(typeof(RecordProperty)).Count() - 1;
        recordStatus _Status = recordStatus.empty;
        public recordStatus Status { get { return _Status; } set { _Status = value; } }
        string _Error = null;
        public string Error { get { return _Error; } set { _Error = value; } }
        bool _HasAnno = false;
        public bool HasAnno { get { return _HasAnno; } set { _HasAnno = value; } }
        bool _IsNested = false;
        public bool IsNested { get { return _IsNested; } set { _IsNested = value; } }

        string _editLine = null;
        /// <summary>
        /// The getter replaces a null or blank edit line with a blank one the first time it is
        /// read, so readers never get null.
        /// </summary>
        public string editLine { get { if ((string.IsNullOrWhiteSpace(_editLine))) _editLine = new string((char)4, descCount); return _editLine; } set { _editLine = value; } }
        
        public string bookLine = new string((char)4, descCount);
        public string sortString;
        public string sortString_1;
        public long sortNumber;

        #region установка свойств        
        /// <summary>
        /// A non-blank line becomes the stored line. The record counts as nested when the file slot
        /// has a zip extension that differs from the ext slot, e.g. file "a.zip" with ext "fb2".
        /// </summary>
        public RecordBase(string inp)
        {
            if (!string.IsNullOrWhiteSpace(inp))
            {
                bookLine = inp;
                var fileName = bookReader(RecordProperty.file);
                var zipName = AppUtilities.TrimPoint(bookReader(RecordProperty.ext));
                var tempExt = AppUtilities.GetExtension(fileName);
                if((AppUtilities.HasZipExt(tempExt)) && ((String.Compare(zipName, AppUtilities.TrimPoint(tempExt),true) != 0)))
                {
                    IsNested = true;
                }
            }
            IsOk = true;
        }

        public RecordBase()
        {

        }


        /// <summary>
        /// For a nested record the ext slot does not name the file's own extension, so the file
        /// slot is returned alone; otherwise the ext slot is appended after a point.
        /// </summary>
        public string FileName
        {
            get
            {
                var ext = IsNested ? "" : AppUtilities.TrimEndPoint("." + bookReader(RecordProperty.ext));
                return bookReader(RecordProperty.file)+ext;
            }
            set 
            {
                if (IsNested)
                    bookWriter(RecordProperty.file, value);
                else
                {
                    // A non-nested name is split: the extension goes into the ext slot and
                    // everything before the last point into the file slot, so "a.b.fb2" leaves
                    // "a.b" in the file slot.
                    var ext = AppUtilities.GetExtension(value);
                    if (string.IsNullOrWhiteSpace(ext)) { ext = ""; } else { ext = AppUtilities.TrimPoint(ext); }
                    bookWriter(RecordProperty.ext, ext);
                    string vl = null ;
                    if (string.IsNullOrWhiteSpace(ext))
                    {
                        vl = value;
                    }
                    else
                    {
                                                
                        vl = value.Remove(value.LastIndexOf('.'));
                    }
                    bookWriter(RecordProperty.file, vl);
                }
            }
        }
        
        public virtual string FullFileName
        {   
            // Joins the folder slot and FileName with a backslash and strips trailing backslashes.
            get { return (bookReader(RecordProperty.folder) + "\\" + FileName).Trim().TrimEnd('\\'); }
            set {
                // Exceptions from path splitting are swallowed, so a failure can leave FileName
                // written but the folder slot unchanged.
                try
                {
                FileName = AppUtilities.GetFileName(value);
                var folder = AppUtilities.GetDirectoryName(value);
                bookWriter(RecordProperty.folder, folder);
                }
                catch
                {
                }
            }
        }
        public long Size
        {
            set 
            {
                bookWriter(RecordProperty.size, value.ToString());
            }
            get
            {
                long s = 0;
                // A blank or unparsable size slot yields 0.
                long.TryParse(bookReader(RecordProperty.size), out s);
                return s;
            }
        }

        

        #endregion

        #region методы
        public string resultDisplay(RecordProperty id)
        {
            // The edit wins when it is non-blank after trimming; otherwise the stored value is
            // shown.
            string edt = editReader(id).Trim();
            if (string.IsNullOrWhiteSpace(edt)) return bookReader(id);
            return edt;
        }

        public string bookReader(RecordProperty id)
        {
            return DescToString(bookLine, id);
        }

        public string editReader(RecordProperty id)
        {
            return DescToString(editLine, id);
        }


        public void bookWriter(RecordProperty id, string data)
        {
            WriteToLine(ref bookLine, id, data);
        }

        public void editWriter(RecordProperty id, string data)
        {
            if (string.IsNullOrWhiteSpace(editLine)) editLine = new string((char)4, descCount);
            // The getter read on the line above ensures _editLine is a full blank line before
            // WriteToLine edits it by reference.
            WriteToLine(ref _editLine, id, data);
        }


        #endregion

        #region static

        /// <summary>
        /// Gives start and length of one slot. author is taken as everything before the first
        /// separator, publisher as everything after the last one. For other fields, start follows
        /// the k-th separator and length runs to separator k+1: with "a\x04b\x04c" and k = 1, start
        /// = 2 and len = 3 - 2 = 1, giving "b". If separator k+1 is never met, len stays 0.
        /// </summary>
        public static void lineStartLen(string line, RecordProperty d, out int start, out int len)
        {
            start = 0;
            len = 0;
            if (line == null) { return; }
            int curDescNum = 0;
            int desc_int = (int)d;

            switch (d)   
            {
                case RecordProperty.author:
                    len = line.IndexOf((char)4);
                    break;
                case RecordProperty.publisher:
                    start = line.LastIndexOf((char)4) + 1;
                    len = line.Length - start;
                    break;
                default:
                    int charCount = line.Length;
                    for (int i = 0; i < charCount; i++)
                {
                    if (line[i] == (char)4)
                    {
                        curDescNum++;
                        if (desc_int == curDescNum)
                        {
                            start = i + 1;
                        }

                        if ((desc_int + 1) == curDescNum)
                        {
                            len = i - start;
                            break;
                        }
                    }
                }
                break;
            }

        }

        public static string DescToString(string line, RecordProperty id)
        {
            if (string.IsNullOrWhiteSpace(line)) return "";
            int start, ln;

            lineStartLen(line, id, out start, out ln);

            // A length of zero or less, including an empty slot, reads as "".
            if (ln <= 0) return "";

            return line.Substring(start, ln);
        }


        public static void WriteToLine(ref string line, RecordProperty id, string value)
        {

            int start, ln;

            lineStartLen(line, id, out start, out ln);

            // Removes the old slot text and inserts the new value at the same start; null is
            // written as an empty slot.
            line = line.Remove(start, ln).Insert(start,(value == null)?"":value);
        }

        #endregion

        #region конвертация для трансформации dat->inp

        public static object Display(string data, RecordProperty id)
        {
            string inp = data;
            if (inp == null) return "";

            switch (id)
            {
                // поиск авторов
                case RecordProperty.author:

                    // Authors are stored as "Last,First,Middle:" groups; blank groups are dropped,
                    // the commas inside a group become spaces, and groups are joined with ", ", so
                    // "Ivanov,Ivan,,:" becomes "Ivanov Ivan".
                    var matches = inp.Split(':').Where((s) =>
                    {
                        return (!(string.IsNullOrWhiteSpace(s)));
                    }).ToArray();
                    string accum = "";

                    if (matches != null)
                    {
                        for (int i = 0; i < (matches.Count()); i++)
                        {
                            accum += (matches[i].Replace(",", " ").Trim() + ", ");
                        }
                    }
                    inp = accum.TrimEnd(',',' ').Trim();
                    break;
                case RecordProperty.genre:
                    return new GenresCollection(inp).ToString();
                case RecordProperty.publisher:
                    inp = publisherDisplay(inp);
                    break;
                case RecordProperty.del:
                    if (inp != "")
                    {
                        // A non-empty flag shows "Да" unless it is "0"; an empty flag stays empty.
                        if (inp == "0") { inp = ""; } else { inp = "Да"; };
                    }
                    break;

                case RecordProperty.serianum:
                    if (inp == "-1")
                    {
                        inp = "";
                    }
                    break;

                case RecordProperty.size:
                    long sz;
                    if (long.TryParse(inp, out  sz))
                    {
                        if(sz == 0)
                            return "";
                        // Strictly above 1048576 bytes the size is shown in MB with one decimal,
                        // so 2097152 gives "2.0 MB" (decimal mark per culture) and exactly 1048576
                        // gives "1024 KB"; smaller sizes are whole KB, 500000 giving "488 KB".
                        // Zero gives "".
                        if (sz > 1048576)
                        {
                            inp = ((double)sz / 1048576).ToString("F1") + " MB";
                        }
                        else
                        {
                            inp = ((long)(sz / 1024)).ToString() + " KB";
                        }
                    }
                    else
                    {
                        inp = "файл испорчен";
                    }
                    break;
            }



            return inp;
        }

        public string Display(RecordProperty id)
        {
            return Display(bookReader(id), id).ToString();
        }

        /// <summary>
        /// Turns a shown value back into stored form in data; false means the value was rejected
        /// and data was reset to a default. Fields not listed pass through unchanged with true.
        /// </summary>
        public static bool DisplayToInp(RecordProperty id, ref string data)
        {
            string inp = data;
            switch (id)
            {
                case RecordProperty.author:
                    // Each comma-separated author is split on spaces into at most three words,
                    // each followed by a comma, and the group ends with ":": "Ivanov Ivan, Petrov"
                    // becomes "Ivanov,Ivan,,:Petrov,,,:". Words past the third are dropped.
                    var matches = inp.Replace(":", "").Replace(":", "").Replace("\\", "").Split(',').Where((s) =>
                    {
                        return (!(string.IsNullOrWhiteSpace(s)));
                    }).ToArray();
                    string accum = "";

                    if (matches != null)
                    {
                        foreach (var m in matches)
                        {
                            var mi = m.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < 3; i++)
                            {
                                if (i < mi.Count()) { accum += mi[i].Trim(); }
                                accum += (",");
                            }
                            accum += ":";
                        }
                    }

                    data = accum; break;
                case RecordProperty.rating:
                    int res;
                    // Only ratings 1 to 5 are kept; anything else becomes "0".
                    if (int.TryParse(inp, out res) && res >= 1 && res <= 5)
                    {
                        break;
                    }
                    data = ("0"); return false;
                case RecordProperty.lang:
                    CultureInfo cul = null;
                    try
                    {
                        // Only the first two characters are looked up, so "ru-RU" is stored as
                        // "ru"; a failed lookup or a shorter value falls back to "en".
                        if (inp.Length >= 2) cul = CultureInfo.GetCultureInfo(inp.Substring(0, 2));
                    }
                    catch
                    {

                    }

                    if (cul == null)
                    {
                        data = "en"; return false;
                    }
                    else
                    {
                        data = cul.TwoLetterISOLanguageName;
                    }
                    break;
                case RecordProperty.del:
                    // Only "0" and "2" are accepted as the flag; any other value becomes "0".
                    if (!((inp == "0") || (inp == "2")))
                    {
                        data = "0"; return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns the trimmed part at index among the ';'-separated parts, or null when data is
        /// null, the part is missing or it is blank.
        /// </summary>
        public static string getPublisherIndex(string data, int index)
        {
            string[] publs = data?.Split(';');
            if (publs != null)
            {
        
                if (publs.Count() >= (index+1))
                {
                string istr = publs[index].Trim();
                if(!string.IsNullOrWhiteSpace(istr)) return istr;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows up to three ';'-separated parts as "A - B : C", so "Pub;Town;Y" gives "Pub - Town
        /// : Y"; missing parts leave stray separators that the final Trim removes at the ends.
        /// </summary>
        public static string publisherDisplay(string data)
        {
            string inp = getPublisherIndex(data, 0);
            string s0 = (inp == null) ? "" : inp + " - ";
            inp = getPublisherIndex(data, 1);
            string s1 = (inp == null) ? "" : inp + " : ";
            inp = getPublisherIndex(data, 2);
            string s2 = (inp == null) ? "" : inp;

            return (s0 + s1 + s2).Trim(new char[] { ';', ' ', '-', ':' });
           
            
        }

        #endregion

        #region установка строки
        /// <summary>
        /// Builds a temporary record only to reuse the file-name parsing of the constructor and
        /// FileName.
        /// </summary>
        public static string getKey(string line)
        {
            var br = new RecordBase(line);
            return br.FileName;
        }

        public static string getFullKey(string line)
        {
            var br = new RecordBase(line);
            return br.FullFileName;
        }

        /// <summary>
        /// The lookup key used by TryInpx; it is recomputed from the stored line on every read.
        /// </summary>
        public string Key { get { return getKey(bookLine); } }

        public bool IsOk { get; set; }

        /// <summary>
        /// Returns true only when Key is found in dict. clearBook is handled as restore, and
        /// clearEdit drops the edits and annotation flag and returns false without a lookup.
        /// </summary>
        public bool TryInpx(Dictionary<string, string> dict, initMode mode)
        {
            if (mode == initMode.clearBook) mode = initMode.restore;
            if(mode == initMode.clearEdit)
            {
                editLine = null;
                HasAnno = false;
                return false;
            }

            string data = null;

            if (dict?.TryGetValue(Key, out data) == true)
            {
                if (mode == initMode.inpx)
                {
                    bookLine = data;
                    Status = recordStatus.recordInpx;
                }
                if (mode == initMode.inpxDP)
                {
                    var dateval = bookReader(RecordProperty.date);
                    var publishers = bookReader(RecordProperty.publisher);                    
                    bookLine = data;
                    if (!string.IsNullOrWhiteSpace(dateval))
                    {
                        bookWriter(RecordProperty.date, dateval);
                    }

                    if (!string.IsNullOrWhiteSpace(publishers))
                    {
                        bookWriter(RecordProperty.publisher, publishers);
                    }
                    Status = recordStatus.recordInpx;
                }
                if (mode == initMode.book)
                {
                    // Fills the stored line only while the record is still empty, so an existing
                    // stored line is not overwritten.
                    if(Status == recordStatus.empty)
                    {
                        bookLine = data;
                        Status = recordStatus.recordBook;
                    }
                }
                if (mode == initMode.restore)
                {
                    bookLine = data;
                    Status = recordStatus.recordBook;
                }

                if(mode == initMode.edit)
                {
                    // The dictionary line becomes the edit line, with folder, file and ext cleared
                    // so that an edit cannot change the file the record points to.
                    editLine = data;
                    editWriter(RecordProperty.folder, "");
                    editWriter(RecordProperty.file, "");
                    editWriter(RecordProperty.ext, "");
                    
                }

                return true;
            }
            else
            {
                if (mode == initMode.restore)
                {
                    // When restore finds no entry, the stored line is reset to blank while the
                    // file name is kept, so Key stays the same.
                    var fileName = FileName;
                    bookLine = new string((char)4, descCount);
                    FileName = fileName;
                    Status = recordStatus.empty;
                }
                return false;
            }

        }

        #endregion

    }
}

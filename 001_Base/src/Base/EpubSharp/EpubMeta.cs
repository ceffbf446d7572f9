/*
 * Exposes an EPUB's metadata as flat strings. The constructor reads the book's metadata from a
 * stream, and the properties derive title, authors, publisher, dates, language and genre from it,
 * joining multi-valued fields with colons. The file name is used only as the title fallback.
 */
using System;
using System.IO;
using System.Linq;
using Base.EpubSharp.Format;
using Base.EpubSharp.Readers;

namespace Base.EpubSharp
{
    public class EpubMeta
    {
        string _filename;

        private string filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        EpubBook _book;

        public EpubBook book
        {
            get { return _book; }
            internal set { this._book = value; }
        }

        public string title
        {
            get
            {
                // When IsNull holds for the book's title, the file name without its extension is
                // returned instead.
                if (!(book?.Title).IsNull())
                {
                    return book.Title;
                }
                else
                {
                    return filename.GetFileNameWithoutExtension();
                }
            }
        }

        public string authors
        {
            get 
            {
                return (book?.Authors).MergeStrings(":");
            }
        }

        string _genre;

        public string genre
        {
            get { return _genre; }
            set { this._genre = value; }
        }

        public string publisher
        {
            get
            {
                return (book?.Format.Opf.Metadata.Publishers).MergeStrings(":");
            }
        }

        public string date
        {
            get
            {
                string dates = "";
                 
                // Each date that parses is rewritten in place in the book's metadata, so reading
                // this property changes the stored text; "2010-05-03T12:00:00" becomes
                // "2010-05-03".
                foreach(var o in book?.Format.Opf.Metadata.Dates ?? new System.Collections.Generic.List<Format.OpfMetadataDate>())
                {
                    DateTime outDate;
                    if (DateTime.TryParse(o.Text, out outDate))
                    {
                        o.Text = outDate.ToString("yyyy-MM-dd");
                    }
                    dates = dates + o.Text + ":";
                }

                // Strips the trailing separator, so two dates give "A:B" rather than "A:B:".
                return dates.TrimEnd(new char[]{':', ' '});                
            }
        }

        public string language
        {
            get
            {
                string lang = book?.Format?.Opf?.Metadata?.Languages?.FirstOrDefault();  
                // Keeps the first two characters lower-cased, so "en-US" gives "en"; a missing or
                // one-character code gives an empty string.
                if (lang?.Count() > 1)
                {
                    lang = lang.Substring(0, 2).ToLower();
                }
                else
                {
                    lang = "";
                }

                return lang;
            }
        }

        public EpubMeta(Stream stream, string file)
        {
            this.filename = file;
            this.book = EpubReader.ReadBookMeta(stream);

            string types = (book?.Format.Opf.Metadata.Types).MergeStrings(":");
            string subjects = (book?.Format.Opf.Metadata.Subjects).MergeStrings(":");

            // Types take priority, and subjects are appended when present, so types "Fiction" and
            // subjects "Horror" give "Fiction:Horror".
            genre = types;
            if (genre.IsNull())
            {
                genre = subjects;
            }
            else if(!subjects.IsNull())
            {
                // Merge the two strings with a single colon
                genre = genre + ":" + subjects;
            }            
        }
    }    
}

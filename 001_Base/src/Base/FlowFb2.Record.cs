using System.IO;
using System.Linq;
using System.Xml.Linq;
using Base.FB2Library;

namespace Base
{
    public partial class FlowFb2
    {
        /// <summary>
        /// Fills the record from the FB2's description: authors, title, genres, series and number,
        /// language, date, publisher and size. With fbd, the description comes from the .fbd file
        /// beside the book in its zip.
        /// </summary>
        public static RecordInfo setRecord(RecordInfo info, bool fbd) =>
            info.Fill(fbd ? RecOpt.preview | RecOpt.trynested : RecOpt.book | RecOpt.trynested, (frec, record) =>
            {
                using Stream stream = fbd ? frec.previewStream : frec.bookStream;
                var book = new FB2File();
                book.Load(XDocument.Load(stream), true);
                var title = book.TitleInfo;
                record.bookWriter(RecordProperty.author, string.Concat(title.BookAuthors.Select(a => $"{a.LastName},{a.FirstName},{a.MiddleName}:")));
                record.bookWriter(RecordProperty.title, title.BookTitle?.Text);
                record.bookWriter(RecordProperty.genre, string.Concat(title.Genres.Select(g => g + ":")));
                var series = title.Sequences.FirstOrDefault();
                record.bookWriter(RecordProperty.seria, series?.Name);
                record.bookWriter(RecordProperty.serianum, series?.Number?.ToString());
                record.bookWriter(RecordProperty.lang, title.Language);
                record.bookWriter(RecordProperty.date, title.BookDate);
                var publish = book.PublishInfo;
                if (publish != null)
                    record.bookWriter(RecordProperty.publisher, $"{publish.Publisher};{publish.City};{publish.Year}");
            });
    }
}

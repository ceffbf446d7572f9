using System.IO;
using Base.EpubSharp;

namespace Base
{
    /// <summary>EPUB books: their record and their preview.</summary>
    public class Epub : IReader
    {
        /// <summary>
        /// Fills the record from the EPUB's metadata: authors, title, genres, language, date,
        /// publisher and size.
        /// </summary>
        public static RecordInfo setRecord(RecordInfo info) =>
            info.Fill(RecOpt.book | RecOpt.trynested, (frec, record) =>
            {
                using Stream stream = frec.bookStream;
                var meta = new EpubMeta(stream, frec.bookName);
                // "First Middle Last" is kept as "Last,First Middle,:".
                record.bookWriter(RecordProperty.author, string.Concat(meta.book.Authors.ConvertAll(a =>
                {
                    int space = a.LastIndexOf(' ');
                    return space < 0 ? a + ",,:" : a.Substring(space + 1) + "," + a.Substring(0, space) + ",:";
                })));
                record.bookWriter(RecordProperty.title, meta.title);
                record.bookWriter(RecordProperty.genre, meta.genre);
                record.bookWriter(RecordProperty.lang, meta.language);
                record.bookWriter(RecordProperty.date, meta.date);
                record.bookWriter(RecordProperty.publisher, meta.publisher);
            });

        public static PreviewBase getPreview(ref string file, Stream stream) => new EpubPreview.EpubPreview2(file, stream);
    }
}

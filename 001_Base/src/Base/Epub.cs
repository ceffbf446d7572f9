using System.IO;
using Base.EpubSharp;

namespace Base;

/// <summary>EPUB books: their record and their preview.</summary>
public class Epub : IReader
{
    /// <summary>
    /// Fills the record from the EPUB's metadata: authors, title, genres, language, date,
    /// publisher and size. On failure the record keeps its file name as its title.
    /// </summary>
    public static RecordInfo setRecord(RecordInfo info)
    {
        try
        {
            var frec = new FileRec(info.file, RecOpt.book | RecOpt.trynested);
            using Stream stream = frec.bookStream;
            var meta = new EpubMeta(stream, frec.bookName);
            var record = info.record;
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
            record.Size = frec.Size;
            info.status = LOADSTATUS.ok;
        }
        catch (System.Exception e)
        {
            info.setDefault();
            info.error = e.Message;
            info.status = LOADSTATUS.load_error;
        }
        return info;
    }

    public static PreviewBase getPreview(ref string file, Stream stream) => new EpubPreview.EpubPreview2(file, stream);
}

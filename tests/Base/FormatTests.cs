using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Base;
using Base.FB2Library;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Xunit;

namespace Tests.Base;

/// <summary>Book records and previews by format, and the FB2 model that the reader walks.</summary>
public class FormatTests
{
    const string Body = "<title><p>Book</p></title><section id=\"s1\"><title><p>Chapter 1</p></title><epigraph><p>Words</p><text-author>Sage</text-author></epigraph>" +
        "<p>Some <strong>bold</strong> text<a l:href=\"#n1\" type=\"note\">1</a></p><empty-line/><image l:href=\"#cover.png\"/>" +
        "<poem><stanza><v>Line one</v><v>Line two</v></stanza><text-author>Poet</text-author></poem><cite><p>Quote</p></cite>" +
        "<table><tr><th colspan=\"2\">Head</th></tr><tr><td align=\"right\">A</td><td>B</td></tr></table>" +
        "<section><title><p>Chapter 1.1</p></title><p>Deeper</p></section></section>";

    [Fact]
    public void AnFb2GivesItsRecordAndItsPreview()
    {
        using var files = new BaseFiles();
        string fb2 = files.File("book.fb2", BaseFiles.Fb2("The Book", Body));

        var record = Adapter.getRecord(fb2).record;
        string file = fb2;
        var preview = Adapter.getPreview(ref file);

        Assert.Equal(("Lee,Ann,:", "sf:det_classic:", "The Book", "Saga", "3", "ru", "2001-02-03", "Pub;Town;2002"),
            (record.bookReader(RecordProperty.author), record.bookReader(RecordProperty.genre), record.bookReader(RecordProperty.title), record.bookReader(RecordProperty.seria),
             record.bookReader(RecordProperty.serianum), record.bookReader(RecordProperty.lang), record.bookReader(RecordProperty.date), record.bookReader(RecordProperty.publisher)));
        Assert.Equal(new FileInfo(fb2).Length, record.Size);
        Assert.Equal(LOADSTATUS.ok, preview.status);
        Assert.Contains("About it", preview.Anno);
        // A body of one section lists that section's own sections.
        Assert.Equal(new[] { "Chapter 1.1" }, preview.ContentList.Select(c => c.Title));
        Assert.Single(preview.Images);
    }

    [Fact]
    public void TheFb2ModelHoldsWhatTheReaderWalks()
    {
        var book = new FB2File();
        book.Load(XDocument.Parse(BaseFiles.Fb2("The Book", Body)), false);

        var section = book.MainBody.Sections.Single();
        Assert.Equal(2, book.Bodies.Count);
        Assert.Equal("Book", book.MainBody.Title.ToString());
        Assert.Equal(("Chapter 1", "Words", "Sage"), (section.Title.ToString(), section.Epigraphs[0].EpigraphData[0].ToString(), section.Epigraphs[0].TextAuthors[0].ToString()));
        var paragraph = (ParagraphItem)section.Content[0];
        Assert.Equal(TextStyles.Strong, ((SimpleText)paragraph.ParagraphData[1]).Style);
        Assert.Equal(("#n1", "1"), (((InternalLinkItem)paragraph.ParagraphData[3]).HRef, paragraph.ParagraphData[3].ToString()));
        Assert.IsType<EmptyLineItem>(section.Content[1]);
        Assert.Equal("#cover.png", ((ImageItem)section.Content[2]).Ref);
        var poem = (PoemItem)section.Content[3];
        Assert.Equal(new[] { "Line one", "Line two" }, ((StanzaItem)poem.Content[0]).Lines.Select(l => l.ToString()));
        Assert.Equal("Poet", poem.Authors[0].ToString());
        Assert.IsType<CiteItem>(section.Content[4]);
        var table = (TableItem)section.Content[5];
        Assert.IsType<TableHeadingItem>(table.Rows[0].Cells[0]);
        Assert.Equal((2, TableAlignmentsEnum.Right), (table.Rows[0].Cells[0].ColSpan, table.Rows[1].Cells[0].Align));
        Assert.Equal("Chapter 1.1", section.SubSections.Single().ToString());
        Assert.Equal("n1", book.Bodies[1].Sections[0].ID);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, book.Images["#cover.png"].BinaryData);
        Assert.Equal(("Lee", "#cover.png"), (book.TitleInfo.BookAuthors[0].LastName, book.TitleInfo.Cover.CoverpageImages[0].Ref));
    }

    [Fact]
    public void TheFb2InfoReadsAnnotationCoverAndContents()
    {
        var info = new Fb2BookInfo(new MemoryStream(Encoding.UTF8.GetBytes(BaseFiles.Fb2("The Book", Body))));

        Assert.Null(info.Load());

        Assert.Contains("About it", info.Annotation);
        Assert.Equal("Chapter 1.1", info.ContentItems[0].Title);
        Assert.Single(info.imageList);
        Assert.Equal("stream is empty", new Fb2BookInfo(null).Load());
    }

    [Fact]
    public void AnEpubGivesItsRecordAndItsPreview()
    {
        using var files = new BaseFiles();
        string epub = files.Path_("book.epub");
        using (var zip = ZipFile.Open(epub, ZipArchiveMode.Create))
        {
            void Add(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
            Add("META-INF/container.xml", "<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>");
            Add("OEBPS/content.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Epub Book</dc:title><dc:creator>Ann Lee</dc:creator>" +
                "<dc:publisher>Pub</dc:publisher><dc:date>2003-04-05</dc:date><dc:language>en-GB</dc:language><dc:subject>sf</dc:subject><dc:description>Described</dc:description><meta name=\"cover\" content=\"c\"/></metadata>" +
                "<manifest><item id=\"c\" href=\"img/cover.png\" media-type=\"image/png\"/><item id=\"p\" href=\"img/pic.png\" media-type=\"image/png\"/><item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/></manifest><spine toc=\"ncx\"/></package>");
            Add("OEBPS/toc.ncx", "<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\"><navMap><navPoint><navLabel><text>Part 1</text></navLabel><navPoint><navLabel><text>Chapter 1</text></navLabel></navPoint></navPoint></navMap></ncx>");
            Add("OEBPS/img/cover.png", "cover");
            Add("OEBPS/img/pic.png", "pic");
        }

        var record = Adapter.getRecord(epub).record;
        string file = epub;
        var preview = Adapter.getPreview(ref file);

        Assert.Equal(("Lee,Ann,:", "Epub Book", "sf", "en", "2003-04-05", "Pub"),
            (record.bookReader(RecordProperty.author), record.bookReader(RecordProperty.title), record.bookReader(RecordProperty.genre), record.bookReader(RecordProperty.lang),
             record.bookReader(RecordProperty.date), record.bookReader(RecordProperty.publisher)));
        Assert.Equal("Described", preview.Anno);
        Assert.Equal(new[] { "Part 1" }, preview.ContentList.Select(c => c.Title));
        Assert.Equal("Chapter 1", preview.ContentList[0].Items[0].Title);
        Assert.Equal(2, preview.Images.Count);
        // The preview control tells a missing book from one that fails to load.
        string missing = files.Path_("none.epub"), broken = files.File("bad.epub", "no zip");
        Assert.Equal(LOADSTATUS.file_not_found, Epub.getPreview(ref missing, null).status);
        Assert.Equal(LOADSTATUS.load_error, Adapter.getPreview(ref broken).status);
    }

    [Fact]
    public void ATextGivesItsPreviewAndAnUnknownFormatItsMessage()
    {
        using var files = new BaseFiles();
        string txt = files.Path_("notes.txt");
        string russian = "Привет, это проверка кодировки текста. Мы пишем несколько обычных предложений на русском языке, чтобы определить кодировку файла. ";
        File.WriteAllBytes(txt, Encoding.GetEncoding(1251).GetBytes(string.Concat(Enumerable.Repeat(russian, 20))));
        string unknown = files.File("a.bin", "?");

        string file = txt;
        var preview = Adapter.getPreview(ref file);

        Assert.True(preview.Anno.StartsWith("Привет, это проверка"), preview.Anno.Substring(0, 40));
        Assert.EndsWith(" .....", preview.Anno);
        Assert.Null(Adapter.getPreview(ref unknown));
        Assert.Equal("Формат не поддерживается", unknown);
    }
}

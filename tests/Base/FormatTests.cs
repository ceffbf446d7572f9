/*
 * Checks Base's format readers through Adapter for FB2, EPUB, plain text and an unknown extension,
 * each on files made in a BaseFiles folder. A record gives book properties by RecordProperty, and
 * a preview gives a status, annotation, contents and images. Adapter.getPreview takes the file
 * name by ref; for a format it does not handle it returns null and leaves a message in that
 * argument instead. The EPUB reader test also opens a book nested in a zip and checks the single
 * HTML page it writes.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Base;
using Xunit;

namespace Tests.Base;

/// <summary>Book records and previews by format.</summary>
public class FormatTests
{
    /// <summary>
    /// Packs most FB2 body elements into one body: a titled section with an epigraph, inline
    /// markup, a note link, an empty line, an image, poems, a cite, a table and a nested section.
    /// </summary>
    const string Body = "<title><p>Book</p></title><section id=\"s1\"><title><p>Chapter 1</p></title><epigraph><p>Words</p><text-author>Sage</text-author></epigraph>" +
        "<p>Some <strong>bold</strong> text<a l:href=\"#n1\" type=\"note\">1</a></p><empty-line/><image l:href=\"#cover.png\"/>" +
        "<poem><stanza><v>Line one</v><v>Line two</v></stanza><text-author>Poet</text-author></poem><cite><p>Quote</p></cite>" +
        "<table><tr><th colspan=\"2\">Head</th></tr><tr><td align=\"right\">A</td><td>B</td></tr></table>" +
        "<section><title><p>Chapter 1.1</p></title><poem><title><p>Poem</p></title><stanza><v>Verse</v></stanza></poem><p>Deeper</p></section></section>";

    [Fact]
    public void AnFb2GivesItsRecordAndItsPreview()
    {
        using var files = new BaseFiles();
        string fb2 = files.File("book.fb2", BaseFiles.Fb2("The Book", Body));

        var record = Adapter.getRecord(fb2).record;
        string file = fb2;
        // A copy of the name is passed by ref so fb2 itself is kept.
        var preview = Adapter.getPreview(ref file);

        // The author comes as last name, first name and an empty field closed by a colon; each
        // genre ends with a colon; the publisher joins publisher, city and year with semicolons.
        Assert.Equal(("Lee,Ann,:", "sf:det_classic:", "The Book", "Saga", "3", "ru", "2001-02-03", "Pub;Town;2002"),
            (record.bookReader(RecordProperty.author), record.bookReader(RecordProperty.genre), record.bookReader(RecordProperty.title), record.bookReader(RecordProperty.seria),
             record.bookReader(RecordProperty.serianum), record.bookReader(RecordProperty.lang), record.bookReader(RecordProperty.date), record.bookReader(RecordProperty.publisher)));
        // The record's size is the file's length in bytes.
        Assert.Equal(new FileInfo(fb2).Length, record.Size);
        Assert.Equal(LOADSTATUS.ok, preview.status);
        Assert.Contains("About it", preview.Anno);
        // A body of one section lists that section's own sections, each by its own title, not its poem's.
        Assert.Equal(new[] { "Chapter 1.1" }, preview.ContentList.Select(c => c.Title));
        Assert.Single(preview.Images);
        // With no stream, Load returns a message instead of throwing.
        Assert.Equal("stream is empty", new Fb2BookInfo(null).Load());
        // A first body that is an annotation gives the contents; the notes body after it does not.
        file = files.File("anno.fb2", BaseFiles.Fb2("Anno", "").Replace("<body>", "<body anno=\"true\">Part 1\n Chapter 1\n").Replace("</body><body", "</body>\n<body"));
        Assert.Equal(new[] { "Part 1" }, Adapter.getPreview(ref file).ContentList.Select(c => c.Title));
    }

    [Fact]
    public void AnEpubGivesItsRecordAndItsPreview()
    {
        using var files = new BaseFiles();
        string epub = files.Path_("book.epub");
        // Built by hand: container.xml names the package file, whose metadata carries the
        // properties checked below and whose spine names the NCX for the contents.
        using (var zip = ZipFile.Open(epub, ZipArchiveMode.Create))
        {
            void Add(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
            Add("META-INF/container.xml", "<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>");
            // The language en-GB is expected back as en, and the cover is named by a meta element
            // as well as in the manifest.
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

        // A single creator is split into last and first name in the same shape as FB2 gives.
        Assert.Equal(("Lee,Ann,:", "Epub Book", "sf", "en", "2003-04-05", "Pub"),
            (record.bookReader(RecordProperty.author), record.bookReader(RecordProperty.title), record.bookReader(RecordProperty.genre), record.bookReader(RecordProperty.lang),
             record.bookReader(RecordProperty.date), record.bookReader(RecordProperty.publisher)));
        Assert.Equal("Described", preview.Anno);
        Assert.Equal(new[] { "Part 1" }, preview.ContentList.Select(c => c.Title));
        Assert.Equal("Chapter 1", preview.ContentList[0].Items[0].Title);
        // Both manifest images are counted, the cover included.
        Assert.Equal(2, preview.Images.Count);
        // The preview control tells a missing book from one that fails to load.
        string missing = files.Path_("none.epub"), broken = files.File("bad.epub", "no zip");
        Assert.Equal(LOADSTATUS.file_not_found, Epub.getPreview(ref missing, null).status);
        Assert.Equal(LOADSTATUS.load_error, Adapter.getPreview(ref broken).status);
    }

    [Fact]
    public void AnEpubInAZipOpensInItsReaderAsOnePageInSpineOrder()
    {
        using var files = new BaseFiles();
        // Each chapter links a stylesheet and an image by paths relative to its own folder and
        // holds an empty anchor, so the test can check what the merged page does with them.
        string Chapter(string text) => "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><link rel=\"stylesheet\" href=\"../style.css\"/></head>" +
            $"<body><a id=\"{text}\"/><p>{text}</p><img src=\"../img/pic.png\"/></body></html>";
        // The spine lists two before one, the reverse of the manifest, so the order on the page
        // shows which of the two the reader follows.
        byte[] epub = BaseFiles.ZipBytes(
            ("META-INF/container.xml", "<container><rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>"),
            ("OEBPS/content.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\"><metadata/><manifest><item id=\"one\" href=\"text/one.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"two\" href=\"text/two.xhtml\" media-type=\"application/xhtml+xml\"/></manifest><spine><itemref idref=\"two\"/><itemref idref=\"one\"/></spine></package>"),
            ("OEBPS/text/one.xhtml", Chapter("First")), ("OEBPS/text/two.xhtml", Chapter("Second")), ("OEBPS/img/pic.png", "pic"), ("OEBPS/style.css", "p { }"));
        // The epub goes into a plain zip as one entry, so the reader must reach the book through
        // the nested path.
        string zip = files.Path_("book.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        using (var entry = archive.CreateEntry("book.epub").Open())
            entry.Write(epub, 0, epub.Length);

        // As Read opens it: the reader of the book in the zip, loaded from the zip's path.
        var reader = Adapter.getReader(new FileRec(zip, RecOpt.trynested).bookName ?? zip);
        var info = new ReaderInfo { file = zip };
        // info.error is the assertion's message, so a failed load shows the reader's own reason.
        Assert.True(reader.Load(info), info.error);

        // page is the HTML file the reader wrote; the paths checked below are taken relative to
        // its folder.
        string page = ((Epub)reader).page, text = File.ReadAllText(page);
        var html = XDocument.Parse(text).Root;
        Assert.Equal(new[] { "Second", "First" }, html.Descendants().Where(e => e.Name.LocalName == "p").Select(e => e.Value));
        // Each img src, taken from the page's folder, must name a file that exists.
        Assert.All(html.Descendants().Where(e => e.Name.LocalName == "img"), img => Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(page), (string)img.Attribute("src")))));
        // Both chapters link the same stylesheet, yet the page holds one link.
        Assert.Single(html.Descendants().Where(e => e.Name.LocalName == "link"));
        // An empty anchor is closed, as an HTML parser needs it.
        Assert.Contains("<a id=\"Second\"></a>", text);

        string broken = files.File("bad.epub", "no zip");
        info = new ReaderInfo { file = broken };
        // A file that is no zip gives false and fills info.error instead of throwing.
        Assert.False(Adapter.getReader(broken).Load(info));
        Assert.NotNull(info.error);
    }

    [Fact]
    public void ATextGivesItsPreviewAndAnUnknownFormatItsMessage()
    {
        using var files = new BaseFiles();
        // Written in code page 1251, not UTF-8, and repeated twenty times, which gives the charset
        // detector a long sample and makes the preview long enough to be cut.
        string txt = files.Path_("notes.txt");
        string russian = "Привет, это проверка кодировки текста. Мы пишем несколько обычных предложений на русском языке, чтобы определить кодировку файла. ";
        File.WriteAllBytes(txt, Encoding.GetEncoding(1251).GetBytes(string.Concat(Enumerable.Repeat(russian, 20))));
        string unknown = files.File("a.bin", "?");

        string file = txt;
        var preview = Adapter.getPreview(ref file);

        // Starting with the Russian text shows the code page was detected; on failure the message
        // shows the first 40 characters.
        Assert.True(preview.Anno.StartsWith("Привет, это проверка"), preview.Anno.Substring(0, 40));
        // A cut preview ends with a space and five dots.
        Assert.EndsWith(" .....", preview.Anno);
        // An unknown extension gives null, and the unsupported-format message replaces the path in
        // the ref argument.
        Assert.Null(Adapter.getPreview(ref unknown));
        Assert.Equal("Формат не поддерживается", unknown);
    }
}

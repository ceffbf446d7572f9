using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Xunit;

namespace Tests.Base;

/// <summary>The book record, its INP line, and the record made by file type.</summary>
public class RecordTests
{
    /// <summary>
    /// Builds a line by writing each given field into a record made from null and returning its
    /// bookLine; fields that are not given stay empty.
    /// </summary>
    static string Line(params (RecordProperty field, string value)[] fields)
    {
        var record = new RecordBase(null);
        foreach (var (field, value) in fields)
            record.bookWriter(field, value);
        return record.bookLine;
    }

    [Fact]
    public void ARecordReadsAndWritesItsLineByFieldAndShowsIt()
    {
        // An author is stored as last,first,middle followed by ":", several of them in a row; a
        // genre code is also followed by ":".
        string line = Line((RecordProperty.author, "Lee,Ann,:Kay,Bob,J:"), (RecordProperty.genre, "sf_fantasy:"), (RecordProperty.file, "b"), (RecordProperty.ext, "fb2"),
                           (RecordProperty.folder, @"lib\a"), (RecordProperty.size, "1572864"), (RecordProperty.publisher, "P1; ;City;X"), (RecordProperty.del, "0"));

        var record = new RecordBase(line);
        // Showing a genre needs the genre table, so sGenres.init runs before "sf_fantasy" is
        // displayed as "Фэнтези".
        WelviZa.Cleaner.sGenres.init();

        // The line has one field for each RecordProperty value, including fields that were never
        // written.
        Assert.Equal(System.Enum.GetNames(typeof(RecordProperty)).Length, line.Split('\u0004').Length);
        // FileName joins file and ext with a dot; FullFileName puts the folder and a backslash in
        // front of it.
        Assert.Equal(("b.fb2", @"lib\a\b.fb2"), (record.FileName, record.FullFileName));
        Assert.Equal("Lee Ann, Kay Bob J", record.Display(RecordProperty.author));
        Assert.Equal("Фэнтези", record.Display(RecordProperty.genre));
        // 1572864 bytes is 1.5 MB (1572864 / 1048576), shown with one decimal in the current
        // culture.
        Assert.Equal((1.5).ToString("f1") + " MB", record.Display(RecordProperty.size));
        // Display turns "P1; ;City;X" into "P1; City", while bookReader below still returns the
        // stored text.
        Assert.Equal("P1; City", record.Display(RecordProperty.publisher));
        // A del value of "0" is shown as empty text.
        Assert.Equal("", record.Display(RecordProperty.del));
        Assert.Equal("P1; ;City;X", record.bookReader(RecordProperty.publisher));
        // getFullKey gives the same folder\file.ext straight from the line, without building a
        // record.
        Assert.Equal(@"lib\a\b.fb2", RecordBase.getFullKey(line));
    }

    [Fact]
    public void AnEditOverridesTheBookValueUnlessItIsBlank()
    {
        var record = new RecordBase(Line((RecordProperty.title, "Old"), (RecordProperty.lang, "ru")));

        // An edit is kept apart from the book value: resultDisplay shows "New", while bookReader
        // still returns "Old".
        record.editWriter(RecordProperty.title, "New");
        // A blank edit does not override the value, so lang still shows "ru".
        record.editWriter(RecordProperty.lang, "  ");

        Assert.Equal(("New", "ru", "Old"), (record.resultDisplay(RecordProperty.title), record.resultDisplay(RecordProperty.lang), record.bookReader(RecordProperty.title)));
    }

    [Fact]
    public void DisplayedTextGoesBackToTheLineOrGivesItsError()
    {
        string author = "Aa Bb, Cc Dd";
        string lang = "english";
        string rating = "7";
        string del = "x";

        // DisplayToInp converts the text in place through ref and returns false when the text is
        // not accepted.
        Assert.True(RecordBase.DisplayToInp(RecordProperty.author, ref author));
        Assert.True(RecordBase.DisplayToInp(RecordProperty.lang, ref lang));
        // A rating of "7" is rejected, and the variable is replaced by an error message that
        // starts with "Оценка".
        Assert.False(RecordBase.DisplayToInp(RecordProperty.rating, ref rating));
        Assert.False(RecordBase.DisplayToInp(RecordProperty.del, ref del));
        // "Aa Bb, Cc Dd" gives "Aa,Bb,,:Cc,Dd,,:": each comma-separated author is split on spaces
        // into last,first,middle and closed by ":"; "english" becomes "en".
        Assert.Equal(("Aa,Bb,,:Cc,Dd,,:", "en"), (author, lang));
        Assert.StartsWith("Оценка", rating);
    }

    [Fact]
    public void ACatalogueLineReplacesOrUnderliesTheRecordByMode()
    {
        string catalogue = Line((RecordProperty.file, "b"), (RecordProperty.ext, "fb2"), (RecordProperty.title, "From catalogue"), (RecordProperty.date, "2000-01-01"));
        // The catalogue is keyed by file name and extension, which is how the records below look
        // themselves up.
        var dict = new Dictionary<string, string> { ["b.fb2"] = catalogue };
        var own = Line((RecordProperty.file, "b"), (RecordProperty.ext, "fb2"), (RecordProperty.title, "Own"), (RecordProperty.date, "2010-10-10"));

        var inpxDP = new RecordBase(own);
        // In inpxDP mode the catalogue title replaces the record's own title, the own date
        // 2010-10-10 is kept, and the status becomes recordInpx.
        Assert.True(inpxDP.TryInpx(dict, initMode.inpxDP));
        Assert.Equal(("From catalogue", "2010-10-10", recordStatus.recordInpx), (inpxDP.bookReader(RecordProperty.title), inpxDP.bookReader(RecordProperty.date), inpxDP.Status));

        var edit = new RecordBase(own);
        // In edit mode the catalogue values become edits: resultDisplay shows them, while
        // bookReader keeps "Own".
        Assert.True(edit.TryInpx(dict, initMode.edit));
        Assert.Equal(("From catalogue", "Own", "b.fb2"), (edit.resultDisplay(RecordProperty.title), edit.bookReader(RecordProperty.title), edit.FileName));

        var unknown = new RecordBase(Line((RecordProperty.file, "c"), (RecordProperty.ext, "fb2"), (RecordProperty.title, "X")));
        // When "c.fb2" is not in the catalogue, restore mode returns false, clears the title and
        // sets the status to empty, but keeps the file name.
        Assert.False(unknown.TryInpx(dict, initMode.restore));
        Assert.Equal(("", "c.fb2", recordStatus.empty), (unknown.bookReader(RecordProperty.title), unknown.FileName, unknown.Status));
    }

    [Fact]
    public void TheRecordIsMadeByFileType()
    {
        using var files = new BaseFiles();
        string txt = files.File("notes.txt", "hello");
        string rtf = files.File("doc.rtf", @"{\rtf1 hi}");

        var text = Adapter.getRecord(txt).record;
        var rich = Adapter.getRecord(rtf).record;
        var unknown = Adapter.getRecord(files.File("x.bin", "?"));

        // For a text file the title is the name without extension, the author field holds the
        // extension, and filesize is 5, the byte count of "hello".
        Assert.Equal(("notes", "txt", "5"), (text.bookReader(RecordProperty.title), text.bookReader(RecordProperty.author), text.bookReader(RecordProperty.filesize)));
        Assert.Equal(("doc", "rtf"), (rich.bookReader(RecordProperty.title), rich.bookReader(RecordProperty.author)));
        Assert.Equal(("x", "bin"), (unknown.record.bookReader(RecordProperty.title), unknown.record.bookReader(RecordProperty.type)));
        // The extension check ignores case ("FB2"), maps jpeg to image and a null name to none.
        Assert.Equal(new[] { BookType.fb2, BookType.fbd, BookType.epub, BookType.image, BookType.none }, new[] { "a.FB2", "a.fbd", "a.epub", "a.jpeg", null }.Select(Adapter.getBookType).ToArray());
        // An fbd file has no reader, while epub gets an Epub.
        Assert.Null(Adapter.getReader("a.fbd"));
        Assert.IsType<Epub>(Adapter.getReader("a.epub"));
        Assert.Equal("hello", new StreamReader(Adapter.getStream(txt)).ReadToEnd());
    }
}

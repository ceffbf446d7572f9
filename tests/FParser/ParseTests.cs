/*
 * Tests parsing of the SQL dumps. A full parse is expected to fill every tab and join them into
 * one row per book, to estimate the zip size from the file type, and to turn a missing dump into
 * its tab's error. SqlDumpReader is also run directly on hand-written plain and gzip files. Those
 * cases check escapes, NULL, numbers, several records on one line and an unreadable file.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Data2;
using ParseResults;
using SqlDumpParsing;
using SqlTableModel;
using Xunit;

namespace Tests.FParser;

public class ParseTests
{
    [Fact]
    public void ParseFillsEveryTabAndTheBookListJoinsThem()
    {
        using var lib = new FParserLibrary();
        lib.Standard();

        lib.Parse();

        Assert.All(lib.Model.GetTabs(), t => Assert.Null(t.Error));
        Assert.Equal(3, lib.Model.Books.Items.Count());
        Assert.Equal(2, lib.Model.AvtorName.Items.Count());
        var rows = lib.Model.Common.Items.ToList();
        Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.BookId));
        var one = rows[0];
        // Book 1 is expected with its author written as last then first name, each followed by the
        // text shown. Its genre names are joined by a comma and space, its first series is Saga,
        // and its date is given both as text and as a yyyymmdd integer.
        Assert.Equal(("Lee" + "s6980" + "Ann" + "s6980", "Science fiction, Detective", "Saga", "2020-01-15", 20200115), (one.Authors, one.Genres, one.Series.SeqName, one.Time, one.TimeInt));
        // Book 3 has no author row and gets an empty author string.
        Assert.Equal("", rows[2].Authors);
        Assert.Equal(3, lib.Model.Common.IsFit);
        // All three books start fit, and their sizes 1000, 2000 and 3000 add up to 6000.
        Assert.Equal(6000, lib.Model.Common.FitSize);
    }

    [Fact]
    public void TheZipSizeIsEstimatedByFileType()
    {
        using var lib = new FParserLibrary();
        lib.Dump(lib.Model.Books, FParserLibrary.Insert(FParserLibrary.Book(1, 1000, "2020-01-15", "One", "ru", "s4130"), FParserLibrary.Book(2, 500, "2020-01-15", "Two", "ru", "zzz")));

        lib.Parse();

        Assert.Equal(1500, lib.Model.Common.FitSize);
        // The estimate is expected to shrink the 1000 bytes of the first book's type to 480 and
        // keep the 500 bytes of the type zzz.
        Assert.Equal(480 + 500, lib.Model.Common.FitSizeZip);
    }

    [Fact]
    public void AMissingDumpIsReportedOnItsTab()
    {
        using var lib = new FParserLibrary();

        // No dump was written, so the Books tab is expected to hold an error that GetErrors also
        // lists.
        lib.Parse();

        Assert.True(lib.Model.Books.HasError);
        Assert.Contains(lib.Model.Books.Error, lib.Model.GetErrors());
    }

    /// <summary>
    /// Parses one file with the given column layout, asserting success with the reader's error as
    /// the message, and returns each result's fields.
    /// </summary>
    static List<List<string>> Read(string path, SqlTableBuilder table)
    {
        var results = new ParseResultList(null);
        var reader = new SqlDumpReader(path, table);
        Assert.True(reader.Parse(results), reader.Error);
        return results.Select(r => r.GetLines()).ToList();
    }

    [Fact]
    public void TheReaderTakesEscapesNullNumbersAndSeveralRecordsOnALine()
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, new[]
        {
            "-- not a data line (9,'x')",
            FParserLibrary.DataLine + " `t` VALUES (-12.5,'O\\'Brien, (Jr.)','\\\\',7),(3,NULL,'a\u2028b',8);",
        });
        var table = new SqlTableBuilder().AddDescending("n", 1).AddAscending("s", 1).AddAscending("t", 1).AddDescending("m", 1, false);

        var rows = Read(path, table);

        Assert.Equal(2, rows.Count);
        // Escapes are expected as written in the dump, and the last column is expected empty in
        // both records.
        Assert.Equal(new[] { "-12.5", "O\\'Brien, (Jr.)", "\\\\", "" }, rows[0]);
        Assert.Equal(new[] { "3", "", "a b", "" }, rows[1]);
    }

    [Fact]
    public void TheReaderUnpacksAGzipDumpAndReportsAnUnreadableOne()
    {
        string path = Path.Combine(Path.GetTempPath(), "dump" + System.Guid.NewGuid().ToString("N") + FParserLibrary.GzipSuffix);
        // The name ends with GzipSuffix, which tells the reader to unpack the file.
        using (var writer = new StreamWriter(new GZipStream(File.Create(path), CompressionMode.Compress)))
            writer.WriteLine(FParserLibrary.Insert("5,'five'", "6,NULL"));
        var table = new SqlTableBuilder().AddDescending("n", 1).AddAscending("s", 1);

        // A NULL string ends the line's last record, with no comma after it.
        Assert.Equal(new[] { "5,five", "6," }, Read(path, table).Select(r => string.Join(",", r)));

        // The same name now holds plain text, which is expected to fail to parse and to set Error.
        File.WriteAllText(path, "not gzip");
        var reader = new SqlDumpReader(path, table);
        Assert.False(reader.Parse(new ParseResultList(null)));
        Assert.NotNull(reader.Error);
    }
}

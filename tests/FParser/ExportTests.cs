/*
 * Tests the export side of the FParser view model on the three parsed books of the standard dumps.
 * Choosing a book's series is expected to be stored and read back as a priority list, and the
 * series manager's rows follow that order. BuildNumberedBooks numbers the chosen books, and each
 * builds a 15- or 17-field INP line. A full export matches the books against files and an archive
 * on disk and lists the files it could not place. Cancelling ends the export before the scan, and
 * the output name comes from the folder mode and the date filter.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BookExport;
using FlibustaConfig;
using FParser.Model.Flibusta;
using InpxFormats;
using Priorities;
using SeriesModels;
using Timing;
using Xunit;

namespace Tests.FParser;

/// <summary>Series priorities, the INP list and its lines, the full export and the output name.</summary>
public class ExportTests
{
    /// <summary>
    /// Writes the standard dumps and waits for parsing to end; the caller owns the instance and
    /// disposes it.
    /// </summary>
    static FParserLibrary Parsed()
    {
        var lib = new FParserLibrary();
        lib.Standard();
        lib.Parse();
        return lib;
    }

    [Fact]
    public void ChoosingASeriesPutsItFirstAndTheOrderIsReadBack()
    {
        using var lib = Parsed();
        var one = lib.Model.Common.Items.First();
        Assert.Equal("Saga", one.Series.SeqName);
        int refreshed = 0;
        // Counts the Refreshed callbacks, so the series change can be shown to cause exactly one
        // refresh.
        lib.Model.Common.Refreshed = () => refreshed++;

        // Book 1 starts in Saga; setting Series to the Cycle entry of SeqPriorList is expected to
        // switch it and refresh once.
        one.Series = one.SeqPriorList.Single(s => s.Name == "Cycle").Series;

        Assert.Equal("Cycle", one.Series.SeqName);
        Assert.Equal(1, refreshed);
        lib.Model.Common.RefreshResultSet();
        // A new PriorityList over the same data folder is expected to list only the chosen Cycle,
        // with priority 1, even though both series are passed in.
        var again = new PriorityList(SettingsStore.FlibustaDir, new[] { new Series(new List<string> { "20", "Saga" }), new Series(new List<string> { "21", "Cycle" }) });
        Assert.Equal(new[] { "Cycle" }, again.Entries.Select(s => s.SeqName));
        Assert.Equal(1, again.Entries[0].Priority);
    }

    [Fact]
    public void TheSeriesManagerRowsFollowThePriorityOrder()
    {
        using var lib = Parsed();
        var list = lib.Model.Common.GetResultSet();
        var saga = lib.Model.SeqName.SeriesById[20];
        var cycle = lib.Model.SeqName.SeriesById[21];
        // Moving Saga to the front and then Cycle leaves Cycle on top, so the rows are expected as
        // Cycle then Saga with indexes 1 and 2.
        list.First(saga);
        list.First(cycle);

        var rows = list.BuildRows().ToList();

        Assert.Equal(new[] { "Cycle", "Saga" }, rows.Select(r => r.nameitem.SeqName));
        Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.index));
        // Each series holds one book, since book 1 is in both.
        Assert.Equal(new[] { 1, 1 }, rows.Select(r => r.books));
    }

    [Fact]
    public void TheInpListNumbersTheChosenBooksAndBuildsTheirLines()
    {
        using var lib = Parsed();
        // Book 2 is unmarked, so the Difference list is expected to hold books 1 and 3, numbered 1
        // and 2 without a gap.
        lib.Model.Common.SetFitState(lib.Model.Common.Items.Where(r => r.BookId == 2), false);

        var items = lib.Model.Common.BuildNumberedBooks(InpVersion.Inp17, InpxStatus.Difference).ToList();

        Assert.Equal(new[] { (1, 1), (3, 2) }, items.Select(i => (i.Item.BookId, i.index)));
        string[] fields = items[0].Item.BuildInpLine("f.zip").Split('\u0004');
        // In order, the expected fields are: authors as last, first and middle name followed by a
        // colon; genre codes each ended by a colon; the title; series Saga with its number 2 from
        // the Seq dump; file 1; size 1000; ID 1; an empty deleted flag; fb2; the date; an empty
        // field; the folder passed in; the language; 4; and two empty fields.
        Assert.Equal(new[] { "Lee,Ann,:", "sf:det_classic:", "One", "Saga", "2", "1", "1000", "1", "", "fb2", "2020-01-15", "", "f.zip", "ru", "4", "", "" }, fields);
        items[0].Item.CustomFolder = "d.zip";
        // A custom series number and folder are expected at fields 11 and 12 of a 17-field line.
        // Switching viewMode to Inp15 gives the same item a 15-field line.
        items[0].Item.SetCustomSeqNum(4);
        items[0].Item.viewMode = InpVersion.Inp15;
        Assert.Equal(15, items[0].Item.BuildInpLine("f.zip").Split('\u0004').Length);
        items[0].Item.viewMode = InpVersion.Inp17;
        Assert.Equal(new[] { "4", "d.zip" }, items[0].Item.BuildInpLine("f.zip").Split('\u0004').Skip(11).Take(2));
    }

    [Fact]
    public void AFileFoundOnDiskGivesItsNameAndTypeToTheLine()
    {
        using var lib = Parsed();
        var book = lib.Model.Common.Items.First();

        // A name found on disk that ends in .zip is expected to split into the file field 1.fb2
        // and the type field zip, and InpFileName becomes 1.fb2.
        book.SetCustomFileName("1.fb2.zip");

        string[] fields = book.BuildInpLine("").Split('\u0004');
        Assert.Equal(("1.fb2", "zip"), (fields[5], fields[9]));
        Assert.Equal("1.fb2", book.InpFileName);
    }

    [Fact]
    public void TheFullExportMatchesTheLibraryFilesAndListsTheMissingOnes()
    {
        using var lib = Parsed();
        string root = Path.Combine(Path.GetTempPath(), "library" + System.Guid.NewGuid().ToString("N"));
        // Builds a temporary library: book 1 as a loose file, a stray 9.fb2 that matches no book,
        // and an archive in sub holding 3.fb2.
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        File.WriteAllText(Path.Combine(root, "1.fb2"), "book");
        File.WriteAllText(Path.Combine(root, "sub", "9.fb2"), "stray");
        // An archive is known by its extension, the placeholder s4322.
        using (var zip = ZipFile.Open(Path.Combine(root, "sub", "as4322"), ZipArchiveMode.Create))
            zip.CreateEntry("3.fb2");
        var items = lib.Model.Common.BuildNumberedBooks(InpVersion.Inp17, InpxStatus.Full).ToList();
        // A sync in the INP window left the folder that it found the book in.
        items[0].Item.CustomFolder = "d.zip";
        var exporter = new BookExporter(InpVersion.Inp17, items, root);

        exporter.Export();

        // Books 1 and 3 are found, so two are added; book 2 has no file on disk and is expected to
        // get HasArchive false.
        Assert.Equal(2, exporter.AddedBooks);
        // The index's lines take the folder of their group.
        Assert.Equal("sub", items[0].Item.BuildInpLine("sub").Split('\u0004')[12]);
        Assert.Equal(new bool?[] { true, false, true }, items.Select(i => i.HasArchive));
        // The stray file is expected among the names the export could not place.
        Assert.Contains(exporter.GetMissedNames(), n => n.EndsWith("9.fb2"));
        Assert.False(exporter.IsUpdating);
        // The output folder is expected as a schema folder under the library root, ended by a
        // backslash.
        Assert.Equal(Path.Combine(root, "schema\\"), exporter.OutputFolder);
    }

    [Fact]
    public void ACancelledExportStopsBeforeTheScan()
    {
        using var lib = Parsed();
        var items = lib.Model.Common.BuildNumberedBooks(InpVersion.Inp17, InpxStatus.Full).ToList();
        var exporter = new BookExporter(InpVersion.Inp17, items, Path.GetTempPath());
        bool completed = false;
        exporter.SetOnCompleted(() => completed = true);
        // Cancelling before Export is expected to still run the completion callback, add nothing
        // and leave OutputFolder null.
        exporter.SetCancelRequested(true);

        exporter.Export();

        Assert.True(completed);
        Assert.Equal(0, exporter.AddedBooks);
        Assert.Null(exporter.OutputFolder);
    }

    [Fact]
    public void TheOutputNameFollowsTheFolderMode()
    {
        using var lib = new FParserLibrary();
        var mark = lib.Model.Common.mark;
        var time = lib.Model.Common.filter.timeFilter;
        time.From = 20200115;
        time.To = 20200302;
        mark.folder.prefix = "lib-";
        mark.folder.id1 = "100";
        mark.folder.separator = "_";
        mark.folder.id2 = "200";

        // With no folder mode chosen the name is empty.
        Assert.Equal("", lib.Model.Common.FormatTimeFilter());
        mark.folder.BookId = true;
        // BookId mode joins the prefix, id1, the separator and id2.
        Assert.Equal("lib-100_200", lib.Model.Common.FormatTimeFilter());
        mark.folder.Time = true;
        // Time mode is expected to take over from BookId and write From and To as full dates
        // around the fixed text shown.
        Assert.Equal("2020-01-15s14502020-03-02", lib.Model.Common.FormatTimeFilter());
        mark.folder.ShortTime = true;
        // ShortTime cuts each date to year and month.
        Assert.Equal("2020-01s14502020-03", lib.Model.Common.FormatTimeFilter());
        time.To = null;
        // Without To the name is empty. Setting ShortTime is also expected to have cleared Time.
        Assert.Equal("", lib.Model.Common.FormatTimeFilter());
        Assert.True(mark.folder.ShortTime);
        Assert.False(mark.folder.Time);
    }
}

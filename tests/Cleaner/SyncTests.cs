using System.IO;
using System.Linq;
using WelviZa.Cleaner;
using Xunit;

namespace Tests.Cleaner;

public class SyncTests
{
    [Fact]
    public void SyncJoinsTheRecordsToTheZipsAndReportsTheCounts()
    {
        using var lib = new CleanerLibrary();
        var sync = lib.Standard(out bool ok);

        Assert.True(ok);
        // The standard library is expected to give 3.fb2 twice, from two records, while one more
        // record finds no book and is counted in notFound.
        Assert.Equal(new[] { "1.fb2", "2.fb2", "3.fb2", "3.fb2" }, sync.Items.Select(i => i.file).OrderBy(f => f));
        Assert.Equal(1, sync.notFound);
        // The counts fit together: 5 records are read from the inpx, 4 of them match archive
        // entries, and the 1 left over is the notFound above.
        Assert.Equal(5, lib.Message("Чтение файла inpx").progress);
        Assert.Equal(4, lib.Message("Чтение архивов").progress);
        Assert.Equal(4, lib.Message("Найдено книг").progress);
        Assert.Equal(-1, lib.Message("в хранилище есть файлы, которых нет в категориях библиотеки").progress);
        Assert.Equal(1, lib.Message("есть книги, которые нельзя распределить по каталогам").progress);
        // Of the two 3.fb2 records, the first one listed is expected to belong to b.zip.
        Assert.Equal("b.zip", sync.Items.First(i => i.file == "3.fb2").catalog);
    }

    [Fact]
    public void AnInpxThatCannotBeOpenedEndsTheSyncWithItsError()
    {
        using var lib = new CleanerLibrary();
        lib.Zip(Path.Combine(lib.Catalog, "a.zip"), "1.fb2");
        // The index path holds plain text, so opening it as an archive fails. The inpx message is
        // then expected to keep the error text and no longer be running.
        File.WriteAllText(lib.Inpx, "not a zip");

        lib.Sync(out bool ok);

        Assert.False(ok);
        var inp = lib.Message("Чтение файла inpx");
        Assert.True(inp.HasError);
        Assert.False(string.IsNullOrEmpty(inp.error));
        Assert.False(inp.IsRunning);
    }

    [Fact]
    public void AMissingFolderOrIndexStartsNothing()
    {
        using var lib = new CleanerLibrary();
        // Neither the index nor the folder exists, and the third argument is null. addMsg is set
        // after construction so that the messages posted by prepare are collected.
        var sync = new Sync(Path.Combine(lib.Root, "none.inpx"), Path.Combine(lib.Root, "none"), null);
        sync.addMsg = lib.Messages.Add;

        Assert.Null(sync.prepare());
        // Each missing input is expected to post its own Error message, hence two, and prepare
        // gives null instead of a result.
        Assert.Equal(2, lib.Messages.Count(m => m.name == "Error"));
    }

    [Fact]
    public void SaveKeepsInEachInpOnlyTheRecordsWhoseBooksWereFound()
    {
        using var lib = new CleanerLibrary();
        var sync = lib.Standard(out _);

        // A null result from save is the expected outcome for the standard library.
        Assert.Null(sync.save());

        var inpx = CleanerLibrary.Read(lib.Inpx);
        // a.inp is expected to keep the lines of books 1 and 2, each ended by CR LF, with book 2
        // still carrying its del value 1. version.info is expected to hold 20200101.
        Assert.Equal(CleanerLibrary.Line15("1", "sf", "ru") + "\r\n" + CleanerLibrary.Line15("2", "det_classic", "en", del: "1") + "\r\n", inpx["a.inp"]);
        Assert.Equal(2, inpx["b.inp"].Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Equal("20200101\r\n", inpx["version.info"]);
    }

    [Fact]
    public void InpLinesOf15And17FieldsAreRead_OtherCountsAreRejected()
    {
        // A 15-field line takes its catalog from the second argument. Its language RUS is expected
        // as ru, and its file name is the ID plus .fb2.
        var line15 = new InpItem(CleanerLibrary.Line15("7", "sf:det_classic", "RUS"), "a.zip");
        // A 17-field line names its own folder, c.zip, which is expected to win over the a.zip
        // passed in; the del value 1 shows as iscopy true.
        var line17 = new InpItem(CleanerLibrary.Line17("8", "c.zip", "sf", "en", del: "1"), "a.zip");
        // Three fields are neither 15 nor 17, so isok is expected to be false.
        var bad = new InpItem("only\u0004three\u0004fields", "a.zip");

        Assert.True(line15.isok);
        Assert.Equal(("a.zip", "ru", "7.fb2", 100L, false), (line15.catalog, line15.lang, line15.file, line15.size, line15.iscopy));
        Assert.Equal(new[] { "sf", "det_classic" }, line15.genres);
        Assert.True(line17.isok);
        Assert.Equal(("c.zip", "en", true), (line17.catalog, line17.lang, line17.iscopy));
        Assert.False(bad.isok);
    }
}

/*
 * Tests RunDelete and RunExport, which remove the selected books from the library zips or copy
 * them into zips in a target folder. Each test first selects the English books through PreDelete,
 * then prepares a run, starts it and polls its status until it leaves run. The catalogsList rows
 * carry the result for each zip: counts, completion, and any error message. After a delete, Sync
 * rewrites the INPX index from what is left.
 */
using AppConfigStore;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WelviZa.Cleaner;
using Xunit;

namespace Tests.Cleaner;

/// <summary>Deleting and exporting the selected books, as CleanerControl runs them.</summary>
public class RunTests
{
    /// <summary>Syncs the standard library and selects the English books: 2 in a.zip, 3 in b.zip.</summary>
    static Sync SelectEnglish(CleanerLibrary lib)
    {
        var sync = lib.Standard(out _);
        var pre = new PreDelete(sync);
        Assert.True(pre.prepare().Result);
        var en = pre.langsList.Single(v => v.original == "en");
        en.IsSelected = true;
        pre.click(en);
        pre.reCalc();
        pre.SaveChanges();
        return sync;
    }

    /// <summary>
    /// Polls every 10 ms for up to 30 s, then fails if the run is still going.
    /// </summary>
    static void WaitWhileRunning(Func<ProcessStatus> status)
    {
        var clock = Stopwatch.StartNew();
        while (status() == ProcessStatus.run && clock.Elapsed < TimeSpan.FromSeconds(30))
            Thread.Sleep(10);
        Assert.NotEqual(ProcessStatus.run, status());
    }

    /// <summary>
    /// The entry names are sorted so that they can be compared with fixed arrays.
    /// </summary>
    static string[] Entries(string zip) => CleanerLibrary.Read(zip).Keys.OrderBy(k => k).ToArray();

    [Fact]
    public void DeleteRemovesTheSelectedBooksFromTheZipsAndTheIndex()
    {
        using var lib = new CleanerLibrary();
        var sync = SelectEnglish(lib);
        var run = new RunDelete(sync);
        int events = 0;
        // The run goes on while the test polls, so events are counted with Interlocked.
        run.processEvent = rc => Interlocked.Increment(ref events);
        Assert.True(run.prepare());
        // The first row is the total: book 2 in a.zip and the two records of book 3 in b.zip make
        // 3.
        Assert.Equal(3, run.catalogsList[0].delete);
        // b.zip's one entry holds both selected records of 3.fb2, and is deleted once.
        Assert.Single(((RunCatalog)run.catalogsList.Single(rc => rc.entryname == "b.zip")).deleteEntryList);

        run.processRun();
        WaitWhileRunning(() => run.status);

        Assert.Equal(ProcessStatus.completed, run.status);
        Assert.Equal(new[] { "1.fb2", "9.fb2" }, Entries(Path.Combine(lib.Catalog, "a.zip")));
        Assert.Empty(Entries(Path.Combine(lib.Catalog, "b.zip")));
        // Skip(1) leaves out the total row and checks one row for each zip.
        Assert.True(run.catalogsList.Skip(1).All(rc => rc.IsCompleted && rc.IsOk));
        Assert.All(run.catalogsList.OfType<RunCatalog>(), rc => Assert.Empty(rc.deleteEntryList));
        Assert.Equal(3, events);

        // save returns null when it succeeds; afterwards a.inp keeps only book 1, because 2 was
        // deleted and 4 is in no zip.
        sync.reCalcAfterDelete();
        Assert.Null(sync.save());
        var inpx = CleanerLibrary.Read(lib.Inpx);
        Assert.Equal(CleanerLibrary.Line15("1", "sf", "ru") + "\r\n", inpx["a.inp"]);
        Assert.Equal("", inpx["b.inp"]);
    }

    [Fact]
    public void ADeleteThatFailsReportsItsErrorOnTheRow()
    {
        using var lib = new CleanerLibrary();
        var run = new RunDelete(SelectEnglish(lib)) { processEvent = rc => { } };
        run.prepare();
        // b.zip is overwritten with text after prepare, so deleting from it fails and its row
        // holds the message.
        File.WriteAllText(Path.Combine(lib.Catalog, "b.zip"), "not a zip");

        run.processRun();
        WaitWhileRunning(() => run.status);

        var b = run.catalogsList.Single(rc => rc.entryname == "b.zip");
        Assert.False(b.IsOk);
        Assert.False(string.IsNullOrEmpty(b.ProgressMsg));
    }

    [Fact]
    public void StopDuringADeleteLeavesTheZipsAsTheyWere()
    {
        using var lib = new CleanerLibrary();
        var sync = SelectEnglish(lib);
        var run = new RunDelete(sync);
        // The first call with a row asks the run to stop; the run then ends as stopped, clears
        // IsBreak and leaves both zips whole.
        run.processEvent = rc => { if (rc != null) run.IsBreak = true; };
        run.prepare();

        run.processRun();
        WaitWhileRunning(() => run.status);

        Assert.Equal(ProcessStatus.stopped, run.status);
        Assert.False(run.IsBreak);
        Assert.Equal(new[] { "1.fb2", "2.fb2", "9.fb2" }, Entries(Path.Combine(lib.Catalog, "a.zip")));
        Assert.Equal(new[] { "3.fb2" }, Entries(Path.Combine(lib.Catalog, "b.zip")));
        Assert.All(sync.Items, i => Assert.True(i.HasBook));
    }

    [Fact]
    public void ExportCopiesTheSelectedBooksIntoZipsOfTheSameNameInTheTargetFolder()
    {
        using var lib = new CleanerLibrary();
        var sync = SelectEnglish(lib);
        string target = Path.Combine(lib.Root, "out");
        Directory.CreateDirectory(target);
        // The target already holds an a.zip with 5.fb2; the export adds 2.fb2 to it without
        // removing 5.fb2.
        lib.Zip(Path.Combine(target, "a.zip"), "5.fb2");
        // prepare takes the target folder from the lastTargetCatalog setting.
        AppSettings.SetValue("lastTargetCatalog", target);
        var run = new RunExport(sync) { processEvent = c => { } };

        Assert.True(run.prepare());
        Assert.Equal(target, run.targetCatalog);
        Assert.Single(run.catalogsList.Single(c => c.entryname == "b.zip").exportEntryList);
        run.exportRun();
        WaitWhileRunning(() => run.status);

        Assert.Equal(ProcessStatus.completed, run.status);
        Assert.Equal(new[] { "2.fb2", "5.fb2" }, Entries(Path.Combine(target, "a.zip")));
        Assert.Equal(new[] { "3.fb2" }, Entries(Path.Combine(target, "b.zip")));
        Assert.Equal("<FictionBook>2.fb2</FictionBook>", CleanerLibrary.Read(Path.Combine(target, "a.zip"))["2.fb2"]);
        // The export leaves the source zip unchanged.
        Assert.Equal(new[] { "1.fb2", "2.fb2", "9.fb2" }, Entries(Path.Combine(lib.Catalog, "a.zip")));
    }

    [Fact]
    public void ExportWithNoTargetChosenWritesIntoTheLibrarysCleanerFolder()
    {
        using var lib = new CleanerLibrary();
        var sync = SelectEnglish(lib);
        // With an empty setting, the target becomes the folder "cleaner.bat" inside the library.
        AppSettings.SetValue("lastTargetCatalog", "");
        var run = new RunExport(sync) { processEvent = c => { } };
        run.prepare();

        run.exportRun();
        WaitWhileRunning(() => run.status);

        string target = Path.Combine(lib.Catalog, "cleaner.bat");
        Assert.Equal(target, run.targetCatalog);
        Assert.DoesNotContain(run.catalogsList, c => c.HasError);
        Assert.Equal(new[] { "2.fb2" }, Entries(Path.Combine(target, "a.zip")));
        Assert.Equal(new[] { "3.fb2" }, Entries(Path.Combine(target, "b.zip")));
    }

    [Fact]
    public void AnExportThatFailsReportsItsErrorOnTheRow()
    {
        using var lib = new CleanerLibrary();
        var sync = SelectEnglish(lib);
        // b.zip is gone and the target folder does not exist, so the b.zip row ends with an error
        // and is not completed.
        File.Delete(Path.Combine(lib.Catalog, "b.zip"));
        AppSettings.SetValue("lastTargetCatalog", Path.Combine(lib.Root, "missing"));
        var run = new RunExport(sync) { processEvent = c => { } };
        run.prepare();

        run.exportRun();
        WaitWhileRunning(() => run.status);

        var b = run.catalogsList.Single(c => c.entryname == "b.zip");
        Assert.True(b.HasError);
        Assert.False(string.IsNullOrEmpty(b.Error));
        Assert.False(b.IsCompleted);
    }
}

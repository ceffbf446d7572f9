using System.IO;
using System.Linq;
using Base;
using Xunit;

namespace Tests.Base;

/// <summary>Adding books as the loaders do, and the history they are kept in.</summary>
public class HistoryTests
{
    [Fact]
    public void AddingAFolderExpandsItsArchivesAndKeepsTheirRecordsInTheHistory()
    {
        using var files = new BaseFiles();
        string txt = files.File("a.txt", "text");
        string zip = files.Zip("lib.zip", ("b.txt", "in zip"), ("c.rtf", @"{\rtf1 c}"));
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        var loaded = new LoaderInfo { inidir = files.Root };

        // As BaseLoader: archives are listed entry by entry, each file gets its record, and its
        // line goes into the history, which is then saved.
        using var cache = new ArcCacheHandle();
        bool stopped = false;
        var records = new[] { new FileRec(txt, cache) }.Concat(ArchiveBase.OpenArchive(zip, cache).ListFiles(ref stopped)).ToList();
        foreach (var rec in records)
        {
            var info = Adapter.getRecord(rec);
            loaded.firstSelected ??= info.record;
            history.xml.addinp(info.record.bookLine);
        }
        history.Save();

        var again = new History(historyFile);
        Assert.True(again.IsOk);
        // Archive paths are kept with backslashes (on Linux, without the leading separator).
        string Key(string path) => path.Replace('/', '\\').TrimStart('\\');
        Assert.Equal(new[] { txt, zip + @"\b.txt", zip + @"\c.rtf" }.Select(Key), again.Items.Select(i => Key(i.filePath)));
        Assert.Equal(new[] { "a", "b", "c" }, again.Items.Select(i => i.record.bookReader(RecordProperty.title)));
        Assert.Equal("a", loaded.firstSelected.bookReader(RecordProperty.title));
        Assert.Same(again.Items[1], again.findByPath(again.Items[1].filePath.ToUpper()));
    }

    [Fact]
    public void ANewBookGoesOnTopAndRemovingAndReorderingAreSaved()
    {
        using var files = new BaseFiles();
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        var a = history.getItem(files.File("a.txt", "a"));
        var b = history.getItem(files.File("b.txt", "b"));
        var c = history.getItem(files.File("c.txt", "c"));
        history.Save();
        Assert.Equal(new[] { c, b, a }, history.Items);

        // The file keeps the order the books were added in until the view's order is saved.
        history.remove(b, true);
        Assert.Equal(new[] { "a.txt", "c.txt" }, new History(historyFile).Items.Select(i => Path.GetFileName(i.filePath)));

        history.SortSave(history.Items);
        Assert.Equal(new[] { "c.txt", "a.txt" }, new History(historyFile).Items.Select(i => Path.GetFileName(i.filePath)));
    }

    [Fact]
    public void ReadingPutsABookFirstAndKeepsItsPageUnlessSuspended()
    {
        using var files = new BaseFiles();
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        var a = history.getItem(files.File("a.txt", "a"));
        history.getItem(files.File("b.txt", "b"));

        a.readBegin();
        a.Page = 7;
        a.Suspend();
        a.Page = 9;
        a.Resume();
        history.Save();

        var again = new History(historyFile);
        Assert.Equal("a.txt", Path.GetFileName(again.Items[0].filePath));
        Assert.Equal(7, again.Items[0].Page);
    }

    [Fact]
    public void AnUnreadableHistoryIsMadeAnewAndMissingFilesAreFound()
    {
        using var files = new BaseFiles();
        string historyFile = files.File("history.xml", "<broken");
        var history = new History(historyFile);
        Assert.True(history.IsOk);
        Assert.Empty(history.Items);

        string gone = files.File("gone.txt", "x");
        history.getItem(gone);
        history.getItem(files.File("kept.txt", "y"));
        File.Delete(gone);

        history.Verify().Wait();

        Assert.Equal(new[] { true, false }, history.Items.Select(i => i.IsExists));
    }
}

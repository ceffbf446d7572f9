/*
 * Tests History, the list of books kept in an XML file. Each test builds records from files or
 * archive entries, adds their INP lines, saves, and then opens a second History on the same file
 * to check what was written: order, paths, pages, removals and existence flags. The files come
 * from a BaseFiles helper that each test disposes at its end.
 */
using System.IO;
using System.Linq;
using System.Text;
using Base;
using SharpCompress.Common;
using SharpCompress.Writers;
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
        // The plain file's record comes first, then one record per zip entry, so the list holds
        // a.txt, b.txt and c.rtf in that order; stopped is the flag ListFiles takes by ref and
        // starts false.
        var records = new[] { new FileRec(txt, cache) }.Concat(ArchiveBase.OpenArchive(zip, cache).ListFiles(ref stopped)).ToList();
        foreach (var rec in records)
        {
            var info = Adapter.getRecord(rec);
            // ??= sets firstSelected only once, so it keeps the record of a.txt, which the title
            // check "a" confirms below.
            loaded.firstSelected ??= info.record;
            // bookLine is the record's INP line; addinp puts it into the history's XML, and Save
            // then writes the file.
            history.xml.addinp(info.record.bookLine);
        }
        history.Save();

        // A fresh History reads what Save wrote, so the checks below test the file rather than the
        // in-memory list.
        var again = new History(historyFile);
        Assert.True(again.IsOk);
        // Archive paths are kept with backslashes (on Linux, without the leading separator).
        string Key(string path) => path.Replace('/', '\\').TrimStart('\\');
        // An entry's path is the archive path, a backslash, then the entry name.
        Assert.Equal(new[] { txt, zip + @"\b.txt", zip + @"\c.rtf" }.Select(Key), again.Items.Select(i => Key(i.filePath)));
        // The titles are the file names without their extension.
        Assert.Equal(new[] { "a", "b", "c" }, again.Items.Select(i => i.record.bookReader(RecordProperty.title)));
        Assert.Equal("a", loaded.firstSelected.bookReader(RecordProperty.title));
        // The upper-cased path finds the very same item object, so the path lookup ignores case.
        Assert.Same(again.Items[1], again.findByPath(again.Items[1].filePath.ToUpper()));
    }

    [Fact]
    public void ANewBookGoesOnTopAndRemovingAndReorderingAreSaved()
    {
        using var files = new BaseFiles();
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        // getItem adds the file to the history and returns its item, which is compared by
        // reference below.
        var a = history.getItem(files.File("a.txt", "a"));
        var b = history.getItem(files.File("b.txt", "b"));
        var c = history.getItem(files.File("c.txt", "c"));
        history.Save();
        // In memory the newest book is first: c was added last, so the list reads c, b, a.
        Assert.Equal(new[] { c, b, a }, history.Items);

        // The file keeps the order the books were added in until the view's order is saved.
        history.remove(b, true);
        // After b is removed, the file still holds a before c, the order they were added in, while
        // Items shows c first.
        Assert.Equal(new[] { "a.txt", "c.txt" }, new History(historyFile).Items.Select(i => Path.GetFileName(i.filePath)));

        history.SortSave(history.Items);
        // SortSave writes the order it is given, so the file now matches the view: c, then a.
        Assert.Equal(new[] { "c.txt", "a.txt" }, new History(historyFile).Items.Select(i => Path.GetFileName(i.filePath)));
        history.xml.Clear();
        Assert.True(history.xml.IsEmpty);
    }

    [Fact]
    public void ReadingPutsABookFirstAndKeepsItsPageUnlessSuspended()
    {
        using var files = new BaseFiles();
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        var a = history.getItem(files.File("a.txt", "a"));
        history.getItem(files.File("b.txt", "b"));

        // readBegin moves a to the top, ahead of b, which was added later and would otherwise be
        // first.
        a.readBegin();
        a.Page = 7;
        // The page set between Suspend and Resume is not the one saved: the file keeps 7, not 9.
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
        // The history file holds "<broken", which is not valid XML.
        string historyFile = files.File("history.xml", "<broken");
        var history = new History(historyFile);
        // Opening it still gives IsOk and an empty list, so the unreadable content is dropped
        // rather than failing.
        Assert.True(history.IsOk);
        Assert.Empty(history.Items);

        string gone = files.File("gone.txt", "x");
        history.getItem(gone);
        history.getItem(files.File("kept.txt", "y"));
        File.Delete(gone);

        // Verify returns a task; Wait blocks until it has set IsExists on the items.
        history.Verify().Wait();

        // Newest first: kept.txt still exists, and gone.txt, deleted above, comes second as false.
        Assert.Equal(new[] { true, false }, history.Items.Select(i => i.IsExists));
    }

    [Fact]
    public void AOneBookArchiveIsKeptUnderItsOwnPathAndReadAndPreviewedAsItsBook()
    {
        using var files = new BaseFiles();
        string zip = files.Zip("single.fb2.zip", ("single.fb2", BaseFiles.Fb2("Zipped")));
        string tar = files.Path_("s.fb2.tar");
        // The tar holds one fb2 book and is written without compression through SharpCompress.
        using (var stream = File.Create(tar))
        using (var writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.None)))
            writer.Write("s.fb2", new MemoryStream(Encoding.UTF8.GetBytes(BaseFiles.Fb2("Tarred"))));
        var history = new History(files.Path_("history.xml"));

        // As BaseLoader.addOneFile: an archive of one book is added as one nested record.
        foreach (string archive in new[] { zip, tar })
        {
            var rec = new FileRec(archive);
            // With trynested the record is made from the one book inside, while the saved item
            // keeps the archive's own path, as the path check below shows.
            rec.Init(RecOpt.exists | RecOpt.trynested);
            history.xml.addinp(Adapter.getRecord(rec).record.bookLine);
        }
        history.Save();

        var items = new History(files.Path_("history.xml")).Items;
        // Only the slashes are normalised here; the archive paths are otherwise kept as given.
        Assert.Equal(new[] { zip, tar }.Select(p => p.Replace('/', '\\')), items.Select(i => i.filePath.Replace('/', '\\')));
        foreach (var item in items)
        {
            // As MainWindow.Read picks the reader, and OnSelected the preview.
            Assert.Equal(BookType.fb2, Adapter.getBookType(new FileRec(item.filePath, RecOpt.trynested).bookName));
            string file = item.filePath;
            // getPreview takes the path by ref and must report ok for both kinds of archive.
            Assert.Equal(LOADSTATUS.ok, Adapter.getPreview(ref file).status);
        }
    }

    [Fact]
    public void AddingBooksKeepsThePagesReadAndTheOpenBookSavesItsPage()
    {
        using var files = new BaseFiles();
        string historyFile = files.Path_("history.xml");
        var history = new History(historyFile);
        var open = history.getItem(files.File("a.txt", "a"));
        open.Page = 42;

        // As MainWindow.Add: the history is saved, a loader adds to the file through its own
        // History, the list is read again and the open book takes its reloaded item.
        history.Save();
        var loader = new History(historyFile);
        loader.xml.addinp(Adapter.getRecord(files.File("b.txt", "b")).record.bookLine);
        loader.Save();
        // After the reload the open book is looked up again by path, so the new page is set on the
        // item that Save writes.
        history.loadItems();
        open = history.findByPath(open.filePath);
        open.Page = 43;
        history.Save();

        var again = new History(historyFile);
        // Both books are present: a from the first save and b from the loader.
        Assert.Equal(2, again.Items.Count);
        Assert.Equal(43, again.findByPath(open.filePath).Page);
    }
}

/*
 * Exercises Base's archive layer against zips, a tar and nested archives built on the fly in a
 * BaseFiles folder. Each test makes its archives, opens them through ArchiveBase, ZipAlt, FileRec,
 * FileEntry or IonicWrap, and reads entries back as text through Read. OpenAlone is called after
 * archives are released to show that no handle stays on the file, since the same paths are
 * rewritten later in a test and deleted by BaseFiles.Dispose. A path into an archive is written as
 * the archive's path, a backslash, then the entry name.
 */
using System.IO;
using System.Linq;
using System.Text;
using Base;
using SharpCompress.Common;
using SharpCompress.Writers;
using Xunit;

namespace Tests.Base;

/// <summary>Archives and their entries, the "archive\entry" paths, and deleting from a zip.</summary>
public class ArchiveTests
{
    /// <summary>
    /// StreamReader reads UTF-8 by default, which matches how BaseFiles writes entry text.
    /// </summary>
    static string Read(EntryBase entry) => new StreamReader(entry.GetMemStream()).ReadToEnd();

    /// <summary>Throws while any handle on the file is still open.</summary>
    static void OpenAlone(string path) => File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

    [Fact]
    public void AZipOpensWithItsEntriesAndANestedZipThroughItsEntry()
    {
        using var files = new BaseFiles();
        // BaseFiles.Zip writes text entries only, so the nested zip is added afterwards as bytes
        // through DotNetZip.
        string outer = files.Zip("a.zip", ("b.fb2", "book"), ("sub/c.txt", "text"));
        using (var zip = new Ionic.Zip.ZipFile(outer))
        {
            zip.AddEntry("inner.zip", BaseFiles.ZipBytes(("d.fb2", "inner book")));
            zip.Save();
        }
        // Both opens below share this cache handle, so the second open of the same path must give
        // back the very same object.
        using var cache = new ArcCacheHandle();

        var arc = ArchiveBase.OpenArchive(outer, cache);

        Assert.IsType<ArchiveZipNet>(arc);
        Assert.Same(arc, ArchiveBase.OpenArchive(outer, cache));
        Assert.Equal("book", Read(arc.FindEntry("b.fb2")));
        // The entry was stored as sub/c.txt, so this shows that a lookup with a backslash finds a
        // name stored with a forward slash.
        Assert.Equal("text", Read(arc.FindEntry(@"sub\c.txt")));
        // Opening from an entry rather than a path reads the inner zip out of the outer one.
        var nested = ArchiveBase.OpenArchive(arc.FindEntry("inner.zip"));
        Assert.Equal("inner book", Read(nested.FindEntry("d.fb2")));
        // A plain text file is no archive: OpenArchive gives null rather than throwing.
        Assert.Null(ArchiveBase.OpenArchive(files.File("x.txt", "no archive")));
    }

    [Fact]
    public void AZipWithABrokenDirectoryIsReadByDotNetZip()
    {
        using var files = new BaseFiles();
        string path = files.Zip("broken.zip", ("b.fb2", "book"), (@"_indexes/anno.zip", "index"));
        // Before the directory is damaged, a good zip must open and release cleanly, and a non-zip
        // must give null and release too.
        ArchiveBase.OpenZipArchive(path, false).Dispose();
        OpenAlone(path);
        string nozip = files.File("no.zip", "not a zip");
        Assert.Null(ArchiveBase.OpenZipArchive(nozip, false));
        OpenAlone(nozip);
        // The end of the central directory counts 5 entries where it holds 2.
        var bytes = File.ReadAllBytes(path);
        // With no archive comment, the end record is the file's last 22 bytes, so these offsets
        // land on its entry count for this disk and its total count; only their low bytes are set.
        bytes[bytes.Length - 14] = bytes[bytes.Length - 12] = 5;
        File.WriteAllBytes(path, bytes);

        // With the counts wrong, the opener gives the DotNetZip-based reader instead.
        var arc = ArchiveBase.OpenZipArchive(path, false);

        Assert.IsType<ArchiveZipIonic>(arc);
        Assert.Equal("book", Read(arc.FindEntry("b.fb2")));
        bool stopped = false;
        // The entry under _indexes is left out of the listing; only the book is listed.
        Assert.Equal(new[] { "b.fb2" }, arc.ListFiles(ref stopped).Select(f => Path.GetFileName(f.fullName)));
        arc.Dispose();
        OpenAlone(path);
    }

    [Fact]
    public void ATarIsReadThroughSharpCompressAndCp866NamesAreDecoded()
    {
        using var files = new BaseFiles();
        // The tar is written uncompressed with SharpCompress.
        string tar = files.Path_("a.tar");
        using (var stream = File.Create(tar))
        using (var writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.None)))
            writer.Write("t.fb2", new MemoryStream(Encoding.UTF8.GetBytes("tar book")));
        string cp866 = files.Path_("ru.zip");
        // CP866 is forced for every entry name, so the Cyrillic name is stored in that code page;
        // finding the entry by its name shows it is decoded on reading.
        using (var zip = new Ionic.Zip.ZipFile(Encoding.GetEncoding("CP866")))
        {
            zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.Always;
            zip.AlternateEncoding = Encoding.GetEncoding("CP866");
            zip.AddEntry("Книга.fb2", "ru book");
            zip.Save(cp866);
        }

        Assert.Equal("tar book", Read(ArchiveBase.OpenArchive(tar).FindEntry("t.fb2")));
        Assert.Equal("ru book", Read(ArchiveBase.OpenArchive(cp866).FindEntry("Книга.fb2")));
        // ZipSimpleCache finds the entry by the archive path, a backslash and the decoded name.
        Assert.True(new ZipSimpleCache().CheckExists(cp866 + @"\Книга.fb2"));
    }

    [Fact]
    public void TheOlderWrapperReadsAZipAndItsEntries()
    {
        using var files = new BaseFiles();
        string path = files.Zip("a.zip", ("b.fb2", "book"), ("c.txt", "text"));

        var zip = ZipAlt.getZipAlt(path);
        Stream stream = null;
        long size = 0;
        // getZip hands back the entry's stream and size through the ref arguments and returns an
        // object that is disposed only after the stream has been read.
        var held = ZipAlt.getZip(path, "c.txt", ref stream, ref size);

        Assert.IsType<ZipNet>(zip);
        Assert.Equal(new[] { "b.fb2" }, zip.getByExt(".fb2"));
        // 4 is the byte length of book written as UTF-8 with no byte order mark; the size below is
        // 4 for text likewise.
        Assert.Equal(4, zip.getEntrySize("b.fb2"));
        Assert.Equal("text", new StreamReader(stream).ReadToEnd());
        Assert.Equal(4, size);
        Assert.IsType<ZipIonic>(ZipAlt.getZipAlt(path, true));
        held.Dispose();
        string other = files.Zip("other.zip", ("d.txt", "other"));
        // A missing entry gives null, and OpenAlone then shows the archive that was opened for the
        // lookup was released.
        Assert.Null(ZipAlt.getZip(other, "none.txt", ref stream, ref size));
        OpenAlone(other);
    }

    [Fact]
    public void APathIsWalkedUpToTheArchiveThatHoldsItsEntry()
    {
        using var files = new BaseFiles();
        string zip = files.Zip("lib.zip", ("a.fb2", "book a"), ("dir/b.txt", "text b"));

        // The path runs through the zip into a folder inside it; FileRec splits it into the zip on
        // disk and the rest as the entry name.
        var rec = new FileRec(zip + @"\dir\b.txt", RecOpt.book);
        var missing = new FileRec(files.Path_("none.zip") + @"\a.fb2");

        Assert.Equal((zip, @"dir\b.txt", false), (rec.ExistsFile, rec.EntryName, rec.IsSingle));
        Assert.Equal("text b", new StreamReader(rec.bookStream).ReadToEnd());
        // 6 is the byte length of text b.
        Assert.Equal(6, rec.Size);
        Assert.False(missing.Exists);
        Assert.Equal("file not found", missing.ErrorMsg);
        Assert.True(new ZipSimpleCache().CheckExists(zip + @"\a.fb2"));
        Assert.True(new ZipSimpleCache().CheckExists(zip + @"\dir\b.txt"));
        // findFileRec joins a folder and a relative path that leads into an archive into one full
        // name.
        Assert.Equal(files.Root + @"\lib.zip\a.fb2", FileRec.findFileRec(files.Root, @"lib.zip\a.fb2").fullName);
    }

    [Fact]
    public void AZipOfOneBookAndItsFbdIsNestedWithTheFbdAsPreview()
    {
        using var files = new BaseFiles();
        // A zip named after its one book, holding that book and its .fbd beside it.
        string zip = files.Zip("x.fb2.zip", ("x.fb2", "the book"), ("x.fbd", "the description"));

        // trynested makes FileRec look inside the zip; preview asks for the fbd's stream along
        // with the book's.
        var rec = new FileRec(zip, RecOpt.book | RecOpt.preview | RecOpt.trynested);
        var entry = new FileEntry(zip);

        Assert.True(rec.IsNested);
        Assert.True(rec.HasFbd);
        Assert.Equal("the book", new StreamReader(rec.bookStream).ReadToEnd());
        Assert.Equal("the description", new StreamReader(rec.previewStream).ReadToEnd());
        Assert.True(entry.IsZipRev2);
        Assert.Equal("x.fbd", entry.PreviewName);
        // A path that goes past the zip into an entry is not taken as this kind of zip.
        Assert.False(new FileEntry(zip + @"\none.zip").IsZipRev2);
    }

    [Fact]
    public void TheAnnotationIsFoundInTheIndexesOfAFolderAbove()
    {
        using var files = new BaseFiles();
        // The book sits in sub, and the index zip sits in the root's _indexes folder, one level
        // above the book; its entry name is the book's path relative to the root.
        string book = files.File(@"sub/b.fb2", "book");
        Directory.CreateDirectory(files.Path_("_indexes"));
        files.Zip(@"_indexes/anno.zip", (@"sub\b.fb2", "annotation"));

        var anno = new FileRec(files.Root + @"\sub\b.fb2").findAnno();

        Assert.Equal("annotation", new StreamReader(anno).ReadToEnd());
    }

    [Fact]
    public void EntriesAreDeletedFromAZipWithProgress()
    {
        using var files = new BaseFiles();
        string zip = files.Zip("a.zip", ("a.fb2", "a"), ("b.fb2", "b"), ("c.fb2", "c"));
        // init below takes the progress callback, which keeps the last percentage it was given.
        var wrap = new IonicWrap(zip, null);
        int last = -1;

        Assert.True(wrap.init(null, p => last = p));
        // The stored name is b.fb2, so removing B.FB2 shows names are matched without regard to
        // case.
        wrap.RemoveAndSave(new[] { "B.FB2", "c.fb2" });

        Assert.False(wrap.HasError);
        Assert.Equal(100, last);
        // The saved zip is reopened with System.IO.Compression so the result is checked apart from
        // the wrapper.
        Assert.Equal(new[] { "a.fb2" }, System.IO.Compression.ZipFile.OpenRead(zip).Entries.Select(e => e.FullName));
    }
}

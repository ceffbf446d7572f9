/*
 * Tests ConfigFile, which stores values under backslash-separated keys, together with the static
 * config folders and the catalogue scan that CatalogDictionary runs over folders and zip files.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Base;
using Xunit;

namespace Tests.Base;

public class SettingsTests
{
    [Fact]
    public void ConfigFileKeepsBackslashPathsAsNestedElementsAndReadsThemBack()
    {
        using var files = new BaseFiles();
        string path = files.Path_("config.xml");
        var cfg = new ConfigFile(path);
        cfg.SetData(@"reader\fb2\viewmode", 2);
        cfg.SetData(@"reader\zoom", 1.5);
        cfg.SetData(@"window\pos", new Point(3, 4));

        // A new ConfigFile reads the values back, so each SetData has already reached the file
        // without an explicit save.
        var again = new ConfigFile(path);

        Assert.Equal(2, again.GetInt(@"reader\fb2\viewmode"));
        Assert.Equal(1.5, again.GetDouble(@"reader\zoom"));
        Assert.Equal(new Point(3, 4), again.GetPoint(@"window\pos"));
        // A missing key returns the given default, 9.
        Assert.Equal(9, again.GetInt(@"reader\none", 9));
        // Each backslash segment of a key becomes a nested element, so "fb2" appears as a tag.
        Assert.Contains("<fb2>", File.ReadAllText(path));
    }

    [Fact]
    public void TheProgramFoldersAreSetUpUnderTheProgram()
    {
        Assert.True(Directory.Exists(config.TempDir));
        Assert.EndsWith(@"\_indexes\anno.zip", config.annoZip);
    }

    [Fact]
    public void TheCatalogueScanListsFoldersAndTheFoldersInsideZips()
    {
        using var files = new BaseFiles();
        files.File(@"lib/a.fb2", "a");
        files.File(@"_indexes/skip.fb2", "s");
        Directory.CreateDirectory(files.Path_("lib"));
        files.Zip(@"lib/pack.zip", ("x.fb2", "x"), ("inner/y.fb2", "y"));
        files.Zip(@"lib/book.fb2.zip", ("book.fb2", "b"));
        var catalog = new CatalogDictionary();

        // Folders are listed relative to the root; a zip's contents are listed under the zip's
        // path, a one-book .fb2.zip is listed as a file, and _indexes is not scanned.
        catalog.run(new List<string> { files.Root }).Wait();

        Assert.True(catalog.Contain("lib", "a.fb2"));
        Assert.True(catalog.Contain("lib", "book.fb2.zip"));
        Assert.True(catalog.Contain(@"lib\pack.zip", "x.fb2"));
        Assert.True(catalog.Contain(@"lib\pack.zip\inner", "y.fb2"));
        Assert.False(catalog.Contain("_indexes", "skip.fb2"));
        Assert.Empty(catalog.badZip);
    }
}

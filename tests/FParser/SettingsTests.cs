/*
 * Checks the FParser settings stores. A tab's address is expected to be saved under the tab's
 * element in parameters.json in the data folder, and column layouts must survive a Reload. A
 * broken settings file, or a path that is a folder, must still give a working store. The internet
 * check is expected to reach the view model.
 */
using System.IO;
using FlibustaConfig;
using NetworkMonitor;
using XmlElementModel;
using XmlSettingsStore;
using Xunit;

namespace Tests.FParser;

public class SettingsTests
{
    [Fact]
    public void ATabsAddressIsKeptInParametersJsonAndReadBack()
    {
        using var lib = new FParserLibrary();
        string url = "http://localhost/dumps/" + lib.Name("librate.sql");
        lib.Model.Rate.Url = url;

        // A fresh store over the same file reads back what setting Url wrote, under the element
        // RateFileName.
        var again = new XmlDocumentStore(Path.Combine(SettingsStore.FlibustaDir, "parameters.json"));

        Assert.Equal(url, new XmlElementBase(again.GetOrCreateElement("RateFileName")).GetStringElement("Url"));
        // The local dump path is the data folder plus the file name at the end of the URL.
        Assert.Equal(Path.Combine(SettingsStore.FlibustaDir, lib.Name("librate.sql")), lib.Model.Rate.GetSqlPath());
    }

    [Fact]
    public void TheColumnLayoutIsSavedAndRestoredAfterAReload()
    {
        using var lib = new FParserLibrary();
        // The names that FlibControl saves a column's index and width under: s2316 holds the
        // columns, s2336 the index, s1352 the width, empty for an automatic one.
        XmlElementBase Column(string name) => new(new XmlElementBase(lib.Model.GetSettings().GetOrCreateElement("s2316")).GetOrCreateElement(name));
        Column("BookId").Set("s2336", 3);
        Column("BookId").Set("s1352", 120.5);
        Column("Title").Set("s1352", "");

        // Reload is expected to keep the values set before it: the index 3, the width 120.5, and
        // the empty width read back as NaN.
        lib.Model.Reload();

        Assert.Equal(3, Column("BookId").GetInt("s2336", 0));
        Assert.Equal(120.5, Column("BookId").GetDouble("s1352"));
        Assert.True(double.IsNaN(Column("Title").GetDouble("s1352")));
        // No index was stored for Title, so GetInt returns the default.
        Assert.Equal(7, Column("Title").GetInt("s2336", 7));
    }

    [Fact]
    public void AnUnreadableSettingsFileIsReplacedByAnEmptyOne()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "<broken");

        // The broken file is expected to give an empty store whose root is named XmlDocumentStore.
        // Set writes to disk, so a new store reads the value.
        var store = new XmlDocumentStore(path);

        Assert.Equal("XmlDocumentStore", store.Element.Name.LocalName);
        store.Set("Key", "value");
        Assert.Equal("value", new XmlDocumentStore(path).GetStringElement("Key"));
        // A path that cannot be deleted, such as a folder's, still gives a store to work in.
        var unsaved = new XmlDocumentStore(Directory.CreateDirectory(path + ".dir").FullName);
        // Where the path is a folder, Set still holds the value in memory.
        unsaved.Set("Key", "kept");
        Assert.Equal("kept", unsaved.GetStringElement("Key"));
    }

    [Fact]
    public void TheInternetStateReachesTheViewModel()
    {
        // Clearing the last known state lets the wait below see when a check has run since the
        // library was made.
        InternetStatus.HasInternetLast = null;
        using var lib = new FParserLibrary();

        FParserLibrary.Wait(() => InternetStatus.HasInternetLast != null);

        // The stored state and the model's flag are both expected to match a fresh check.
        Assert.Equal(InternetStatus.HasInternet(), InternetStatus.HasInternetLast);
        Assert.Equal(InternetStatus.HasInternet(), lib.Model.HasInternet);
    }
}

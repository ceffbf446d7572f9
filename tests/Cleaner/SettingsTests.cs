/*
 * Checks the cleaner's settings through a CleanerLibrary instance. Values set by key are expected
 * as child elements of the XML settings file's root, and they can be read back as strings, doubles
 * or ints with a default. A storage folder is expected beside that file. The genre catalogue is
 * expected to group codes under sections, look up titles and statuses, and turn code lists into
 * text.
 */
using AppConfigStore;
using System.IO;
using System.Xml;
using WelviZa.Cleaner;
using Xunit;

namespace Tests.Cleaner;

public class SettingsTests
{
    [Fact]
    public void TheChosenIndexAndFolderAreKeptInTheSettingsFileAndReadBack()
    {
        using var lib = new CleanerLibrary();
        AppSettings.SetValue("currentDirInpx", lib.Inpx);
        AppSettings.SetValue("currentDirLibrusec", lib.Catalog);

        var xml = new XmlDocument();
        xml.Load(AppSettings.GetSettingsFilePath());
        Assert.Equal(lib.Inpx, xml.DocumentElement["currentDirInpx"].InnerText);
        Assert.Equal(lib.Catalog, AppSettings.GetValue("currentDirLibrusec"));
        // A key with a slash is expected to round-trip as a double, and GetInt on a key never set
        // returns the given default, 7.
        AppSettings.SetValue("a/b", 2.5);
        Assert.Equal(2.5, AppSettings.GetDouble("a/b"));
        Assert.Equal(7, AppSettings.GetInt("a/none", 7));
    }

    [Fact]
    public void TheStorageFolderIsMadeBesideTheSettingsFile()
    {
        using var lib = new CleanerLibrary();
        string storage = AppSettings.GetOrCreateStorageDirectory();

        Assert.NotNull(storage);
        Assert.True(Directory.Exists(storage));
        Assert.True(File.Exists(AppSettings.GetSettingsFilePath()));
    }

    [Fact]
    public void TheGenreCatalogueGroupsTheFb2GenresInSections()
    {
        sGenres.init();

        Assert.Contains(sGenres.titleList, t => t.code == "sf_all" && t.genresList.Exists(g => g.code == "sf_fantasy"));
        Assert.Equal("Фантастика", sGenres.GetGenre("sf_fantasy").title.NameRu);
        Assert.Equal(genreStatus.unknown, sGenres.GetGenre("no_such_genre").status);
        // An empty genre list is expected to map to the single ID of the genre named Other.
        Assert.Equal(new[] { sGenres.getIDgenre("Other") }, sGenres.getIDList(""));
        // The trailing colon leaves no extra entry in the text, and the two Russian titles are
        // joined by a comma and space.
        Assert.Equal("Фэнтези, Киберпанк", new GenresCollection("sf_fantasy:sf_cyberpunk:").ToString());
    }
}

/*
 * Tests PreDelete, which groups a synced library's books by copies, languages and genres and
 * counts the selected ones in infoList. Every test syncs a CleanerLibrary, prepares a PreDelete on
 * it and toggles views through click and reCalc, the same order a UI toggle follows. The
 * selections and exclusions are saved to the settings files and are read again by the next
 * preparation.
 */
using AppConfigStore;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using WelviZa.Cleaner;
using Xunit;

namespace Tests.Cleaner;

public class PrepareTests
{
    /// <summary>
    /// Fails the test unless prepare finishes with true.
    /// </summary>
    static PreDelete Prepare(Sync sync)
    {
        var pre = new PreDelete(sync);
        Assert.True(pre.prepare().Result);
        return pre;
    }

    /// <summary>
    /// Flips the selection first, because click and reCalc act on the new state.
    /// </summary>
    static void Click(PreDelete pre, ViewItem view)
    {
        view.IsSelected = !view.IsSelected;
        pre.click(view);
        pre.reCalc();
    }

    [Fact]
    public void PrepareGroupsCopiesLanguagesAndGenresUnderTheirSections()
    {
        using var lib = new CleanerLibrary();
        var pre = Prepare(lib.Standard(out _));

        Assert.Equal(new[] { "2.fb2" }, pre.copiesView.Items.Select(i => i.file));
        Assert.Equal(new[] { "en", "ru" }, pre.langsList.Select(v => v.original));
        // Each group caption comes before the genres that belong to it.
        Assert.Equal(new[] { "Фантастика", "Научная фантастика", "Детективы и триллеры", "Классический детектив" }, pre.genresList.Select(v => v.Caption));
        Assert.True(pre.genresList[0].IsGroup);
        Assert.Equal(4, pre.infoList[0].books);
    }

    [Fact]
    public void SelectionsAndExclusionsAreSavedAndReadBackAtTheNextPreparation()
    {
        using var lib = new CleanerLibrary();
        var sync = lib.Standard(out _);
        var pre = Prepare(sync);
        Click(pre, pre.langsList.Single(v => v.original == "en"));
        var two = sync.Items.Single(i => i.file == "2.fb2");
        two.IsExclude = true;
        pre.excludeClick(two);
        pre.reCalc();
        // SaveChanges writes the language choice to lang.xml and the excluded book's full name to
        // exclude.xml in the settings folder.
        pre.SaveChanges();

        string dir = AppSettings.GetSettingsDirectory();
        Assert.Equal("en", XDocument.Load(Path.Combine(dir, "lang.xml")).Root.Value.Trim());
        Assert.Equal(two.fullname, XDocument.Load(Path.Combine(dir, "exclude.xml")).Root.Value.Trim());

        // A fresh sync and preparation read these files back, so en is selected again and the one
        // exclusion is counted.
        var again = Prepare(lib.Sync(out _));
        Assert.True(again.langsList.Single(v => v.original == "en").IsSelected);
        Assert.False(again.langsList.Single(v => v.original == "ru").IsSelected);
        Assert.Equal(2, again.infoList[1].books);
        Assert.Equal(1, again.excludeView.Exclude);
    }

    [Fact]
    public void ABookFitsByCopyLanguageOrGenre_AnExcludedOneIsSelectedButNotCounted()
    {
        using var lib = new CleanerLibrary();
        var sync = lib.Standard(out _);
        var pre = Prepare(sync);

        Click(pre, pre.copiesView);
        Assert.Equal(new[] { "2.fb2" }, sync.Items.Where(i => i.IsSelected).Select(i => i.file));

        Click(pre, pre.genresList.Single(v => v.original == "sf"));
        Assert.Equal(4, pre.infoList[1].books);

        var one = sync.Items.Single(i => i.file == "1.fb2");
        bool excludeShown = false;
        // The Exclude change notice may come later, so the flag is set from the event and is
        // awaited below.
        pre.excludeView.PropertyChanged += (s, e) => excludeShown |= e.PropertyName == nameof(ViewItem.Exclude);
        one.IsExclude = true;
        pre.reCalc();
        // Book 1 is excluded but stays selected; the selected count drops from 4 to 3.
        Assert.True(one.IsSelected);
        Assert.Equal(3, pre.infoList[1].books);
        Assert.True(SpinWait.SpinUntil(() => excludeShown, 5000));

        // Clicking both views again clears every selection.
        Click(pre, pre.copiesView);
        Click(pre, pre.genresList.Single(v => v.original == "sf"));
        Assert.DoesNotContain(sync.Items, i => i.IsSelected);
    }

    [Fact]
    public void ABookWithAnEmptyGenreFieldIsSelectedByItsGenreGroup()
    {
        using var lib = new CleanerLibrary();
        lib.Zip(Path.Combine(lib.Catalog, "a.zip"), "1.fb2", "2.fb2");
        lib.Index(("a.inp", new[] { CleanerLibrary.Line15("1", "", "ru"), CleanerLibrary.Line15("2", "sf", "ru") }));
        var sync = lib.Sync(out _);
        var pre = Prepare(sync);

        // A book with an empty genre falls under "Other", which is preceded by its group row.
        var other = pre.genresList.Single(v => v.original == "Other");
        Assert.True(pre.genresList[pre.genresList.IndexOf(other) - 1].IsGroup);
        Click(pre, other);
        Assert.Equal(new[] { "1.fb2" }, sync.Items.Where(i => i.IsSelected).Select(i => i.file));
        Assert.Equal(1, pre.infoList[1].books);
    }
}

/*
 * Checks the book filters of the FParser view model on parsed dumps. ApplyFilter is expected to
 * mark as fit only the books that pass every marked filter, and to update the fit count, the fit
 * size and the ID bounds. ResetFilter takes every book back. The filter state is saved beside the
 * data folder and read back, and the mark keys set, clear or toggle the selected rows. The paths
 * bound in FlibControl.xaml must exist on the model and be writable by reflection. ThreeBooks
 * builds a separate set in which each book differs by language, type and date.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BookSearch;
using Converters;
using FlibustaConfig;
using Xunit;

namespace Tests.FParser;

public class FilterTests
{
    [Fact]
    public void ApplyKeepsTheBooksThatFitEveryMarkedFilter_CancelTakesThemAllBack()
    {
        using var lib = new FParserLibrary();
        lib.Standard();
        lib.Parse();
        var common = lib.Model.Common;
        // Only the deleted filter is marked, so book 2 drops out; sizes 1000 and 3000 give FitSize
        // 4000.
        common.filter.deleteFilter.IsMarked = true;

        common.ApplyFilter();
        Assert.Equal(new[] { 1, 3 }, common.Items.Where(r => r.IsFit).Select(r => r.BookId));
        Assert.Equal((2, 4000L), (common.IsFit, common.FitSize));
        Assert.Equal((1, 3), (common.filter.MinBookId, common.filter.MaxBookId));

        common.ResetFilter();
        // After ResetFilter all three books count as fit again.
        Assert.Equal(3, common.IsFit);
    }

    /// <summary>
    /// Three parsed books, their languages and types the placeholders that the filters compare:
    /// 1 in Russian, 2 a deleted English pdf, 3 in German.
    /// </summary>
    static FParserLibrary ThreeBooks()
    {
        var lib = new FParserLibrary();
        // Book 2 alone is marked deleted and every size is 10, so only language, type, date and
        // that flag set the books apart.
        lib.Dump(lib.Model.Books, FParserLibrary.Insert(
            FParserLibrary.Book(1, 10, "2020-01-15", "A", "s4168", "s4130"),
            FParserLibrary.Book(2, 10, "2020-03-01", "B", "s4176", "pdf", '1'),
            FParserLibrary.Book(3, 10, "2021-06-30", "C", "de", "s4130")));
        lib.Parse();
        return lib;
    }

    [Fact]
    public void DatesIdsFileTypesAndLanguagesFilterTheBooks()
    {
        using var lib = ThreeBooks();
        var common = lib.Model.Common;
        var filter = common.filter;
        // Runs the filter and returns the fit IDs, so each step checks the settings just made.
        int[] Fit() { common.ApplyFilter(); return common.Items.Where(r => r.IsFit).Select(r => r.BookId).ToArray(); }

        filter.timeFilter.IsMarked = true;
        // From 20200201 drops book 1, dated 2020-01-15; dates are compared as yyyymmdd integers.
        filter.timeFilter.From = 20200201;
        Assert.Equal(new[] { 2, 3 }, Fit());
        // Adding To 20201231 drops book 3, dated 2021-06-30.
        filter.timeFilter.To = 20201231;
        Assert.Equal(new[] { 2 }, Fit());
        // Each block unmarks its filter at the end, so the next block tests its own filter alone.
        filter.timeFilter.IsMarked = false;

        filter.bookidFilter.IsMarked = true;
        filter.bookidFilter.From = 2;
        filter.bookidFilter.To = 5;
        // IDs 2 to 5 keep books 2 and 3, and the bounds are expected as set, though no book has ID
        // 5.
        Assert.Equal(new[] { 2, 3 }, Fit());
        Assert.Equal((2, 5), (filter.MinBookId, filter.MaxBookId));
        filter.bookidFilter.To = null;
        Fit();
        // With To cleared, MaxBookId is expected to be 3, the largest ID among the books.
        Assert.Equal(3, filter.MaxBookId);
        filter.bookidFilter.IsMarked = false;

        filter.filetypeFilter.IsMarked = true;
        // A marked type filter with neither option chosen lets no book through.
        Assert.Empty(Fit());
        filter.filetypeFilter.NonFb2 = true;
        // NonFb2 alone keeps the pdf, book 2; Fb2 alone keeps books 1 and 3.
        Assert.Equal(new[] { 2 }, Fit());
        filter.filetypeFilter.NonFb2 = false;
        filter.filetypeFilter.Fb2 = true;
        Assert.Equal(new[] { 1, 3 }, Fit());
        filter.filetypeFilter.IsMarked = false;

        filter.langFilter.IsMarked = true;
        filter.langFilter.English = true;
        // The language options add up: English keeps book 2, adding Russian keeps books 1 and 2,
        // and book 3 in de matches neither.
        Assert.Equal(new[] { 2 }, Fit());
        filter.langFilter.Russian = true;
        Assert.Equal(new[] { 1, 2 }, Fit());
    }

    [Fact]
    public void TheFilterStateIsSavedAndReadBack()
    {
        using var lib = new FParserLibrary();
        lib.Model.Common.filter.timeFilter.IsMarked = true;
        lib.Model.Common.filter.timeFilter.From = 20200101;
        lib.Model.Common.filter.langFilter.English = true;

        // Setting the filters is expected to save them, so a new BookFilterSet over the data
        // folder reads them back; To was never set and stays null.
        var again = new BookFilterSet(SettingsStore.FlibustaDir);

        Assert.True(again.timeFilter.IsMarked);
        Assert.Equal(20200101, again.timeFilter.From);
        Assert.Null(again.timeFilter.To);
        Assert.True(again.langFilter.English);
        // English was chosen without marking the language filter, and the two are expected to be
        // stored apart.
        Assert.False(again.langFilter.IsMarked);
    }

    [Fact]
    public void TheMarkKeysSetUnsetOrToggleTheSelectedBooks()
    {
        using var lib = new FParserLibrary();
        lib.Standard();
        lib.Parse();
        var common = lib.Model.Common;
        var rows = common.Items.ToArray();

        // Unmarking books 1 and 2 leaves 1 fit, and marking book 1 again brings the count to 2.
        common.SetFitState(rows.Take(2), false);
        Assert.Equal(1, common.IsFit);
        common.SetFitState(new[] { rows[0] }, true);
        Assert.Equal(2, common.IsFit);
        // null toggles each row: books 1 and 3 were fit and become unfit, and book 2 becomes fit,
        // so FitSize is book 2's 2000.
        common.SetFitState(rows, null);
        Assert.Equal(new[] { false, true, false }, rows.Select(r => r.IsFit));
        Assert.Equal(2000, common.FitSize);
    }

    [Fact]
    public void TheWindowsBindingsSetEachFilterAndOptionTheDateRangeAndTheFolderMode()
    {
        using var lib = ThreeBooks();
        // The paths that FlibControl.xaml binds, each set as its control sets it.
        var bound = Regex.Matches(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlibControl.xaml")), @"\{Binding (Common\.[\w.]+)")
            .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        // Walks the dotted path from the model by reflection and sets its last property. It first
        // asserts that FlibControl.xaml binds that path, so a renamed property or binding fails
        // here.
        void Set(string path, object value)
        {
            Assert.Contains(path, bound);
            object owner = lib.Model;
            var names = path.Split('.');
            foreach (var name in names.Take(names.Length - 1))
                owner = owner.GetType().GetProperty(name).GetValue(owner);
            owner.GetType().GetProperty(names.Last()).SetValue(owner, value);
        }

        foreach (var filter in new[] { "deleteFilter", "timeFilter", "bookidFilter", "filetypeFilter", "langFilter" })
            Set($"Common.filter.{filter}.IsMarked", true);
        foreach (var option in new[] { "filetypeFilter.Fb2", "filetypeFilter.NonFb2", "langFilter.Russian", "langFilter.English" })
            Set("Common.filter." + option, true);
        // The date boxes take their text back through ConverterLibrary.IntToDate.
        Set("Common.filter.timeFilter.From", (int?)DateConverter.ToInt32("2020-01-01"));
        Set("Common.filter.timeFilter.To", (int?)DateConverter.ToInt32("2020-12-31"));
        // Time mode makes FormatTimeFilter use the date range set above.
        Set("Common.mark.folder.Time", true);

        lib.Model.Common.ApplyFilter();
        // With every filter and option on, only book 1 passes: book 2 is deleted, and book 3 falls
        // outside the 2020 range.
        Assert.Equal(new[] { 1 }, lib.Model.Common.Items.Where(r => r.IsFit).Select(r => r.BookId));
        Assert.Equal("2020-01-01s14502020-12-31", lib.Model.Common.FormatTimeFilter());
    }
}

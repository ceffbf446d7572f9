using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FlibustaConfig;
using Parser.Library.Ui;
using Tabs;
using Xunit;

namespace Tests.FParser;

/// <summary>
/// FParser's view model over SQL dumps that the test writes, the way FlibControl joins it: the
/// settings are initialized, each tab gets its address, and the tabs are handed to the model.
/// </summary>
public sealed class FParserLibrary : IDisposable
{
    /// <summary>The placeholder that SqlDumpReader takes for the start of a data line.</summary>
    public const string DataLine = "s6686";
    /// <summary>The placeholder that SqlDumpReader takes for the end of a gzip file's name.</summary>
    public const string GzipSuffix = "s6676";

    internal readonly MainViewModel Model;

    /// <summary>As FParser's App does once at its start.</summary>
    static FParserLibrary()
    {
        SettingsStore.Initialize();
        SettingsStore.UiSyncContext = new SynchronizationContext();
    }

    public FParserLibrary()
    {
        // The filter, naming and priority files sit beside the data folder.
        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(SettingsStore.FlibustaDir), "pFastSettingss*"))
            File.Delete(file);
        Model = new MainViewModel();
        Model.SetTabs(new List<SqlDumpTab> { Model.Books, Model.AvtorName, Model.Avtor, Model.SeqName, Model.Seq, Model.GenreName, Model.Genre, Model.Rate, Model.FileName });
        foreach (var tab in Model.GetTabs())
            tab.Url = "http://localhost/dumps/" + Name(tab.GetType().Name + ".sql");
    }

    /// <summary>
    /// A dump's file name of this test alone: the tabs of earlier tests still watch their own
    /// files and save their settings when those change.
    /// </summary>
    public string Name(string file) => id + file;

    readonly string id = Guid.NewGuid().ToString("N");

    /// <summary>A dump line of the table's records, each given as its SQL values.</summary>
    public static string Insert(params string[] records) => DataLine + " `t` VALUES " + string.Join(",", records.Select(r => "(" + r + ")")) + ";";

    public static string Book(int id, long size, string date, string title, string lang, string type, char deleted = '0') =>
        $"{id},{size},'{date} 10:00:00','{title}','x','{lang}',0,'{lang}','{type}','x',0,'{deleted}','x','x',0,'p','x','x','x',0,0,0";

    internal void Dump(SqlDumpTab tab, params string[] lines) => File.WriteAllLines(tab.GetSqlPath(), lines);

    /// <summary>
    /// Three books: 1 by Ann Lee in two series and two genres, rated 4 and 5; 2, an English
    /// detective, deleted; 3 with no author.
    /// </summary>
    public void Standard()
    {
        Dump(Model.Books, Insert(Book(1, 1000, "2020-01-15", "One", "ru", "fb2"), Book(2, 2000, "2020-03-01", "Two", "en", "pdf", '1')), Insert(Book(3, 3000, "2021-06-30", "Three", "ru", "fb2")));
        Dump(Model.AvtorName, Insert("7,'Ann',NULL,'Lee','x',0,'x','x','x',0", "8,'Bob','J','Kay','x',0,'x','x','x',0"));
        Dump(Model.Avtor, Insert("1,7,0", "2,8,0"));
        Dump(Model.SeqName, Insert("20,'Saga'", "21,'Cycle'"));
        Dump(Model.Seq, Insert("1,20,2,0,0", "1,21,5,0,1"));
        Dump(Model.GenreName, Insert("30,'sf','Science fiction','x'", "31,'det_classic','Detective','x'"));
        Dump(Model.Genre, Insert("0,1,30", "0,1,31", "0,2,31"));
        Dump(Model.Rate, Insert("0,1,0,'4'", "0,1,0,'5'"));
        Dump(Model.FileName, Insert("1,'Lee_One.fb2'"));
    }

    /// <summary>Parses the dumps, as the Parse command does, and waits for the end.</summary>
    public void Parse()
    {
        Model.StartParsing();
        Wait(() => !Model.IsParsing);
    }

    public static void Wait(Func<bool> done, int seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
            Thread.Sleep(10);
        Assert.True(done());
    }

    public void Dispose() => NetworkMonitor.InternetStatus.StopInternetStatus();
}

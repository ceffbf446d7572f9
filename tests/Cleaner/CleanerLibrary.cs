using AppConfigStore;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WelviZa.Cleaner;

namespace Tests.Cleaner;

/// <summary>
/// A small library made in a temporary folder: an INPX with two .inp files and the zips they
/// describe, synced the way CleanerControl.syncBegin does it.
/// </summary>
public sealed class CleanerLibrary : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "cleaner-" + Guid.NewGuid().ToString("N"));
    public string Catalog => Path.Combine(Root, "lib");
    public string Inpx => Path.Combine(Root, "index.inpx");
    public readonly List<ProgressMsg> Messages = new();

    public CleanerLibrary()
    {
        Directory.CreateDirectory(Catalog);
        AppSettings.IsPersistenceEnabled = true;
        AppSettings.Initialize();
        foreach (var name in new[] { "copy.xml", "lang.xml", "genre.xml", "exclude.xml" })
            File.Delete(Path.Combine(AppSettings.GetSettingsDirectory(), name));
    }

    /// <summary>An INP line of 15 fields: the archive is named after the .inp file.</summary>
    public static string Line15(string file, string genre, string lang, string del = "0") =>
        string.Join("\u0004", "Author,First,:", genre + ":", "Title " + file, "", "", file, "100", file, del, "fb2", "2020-01-01", lang, "", "", "");

    /// <summary>An INP line of 17 fields: the archive is named in the folder field.</summary>
    public static string Line17(string file, string folder, string genre, string lang, string del = "0") =>
        string.Join("\u0004", "Author,First,:", genre + ":", "Title " + file, "", "", file, "100", file, del, "fb2", "2020-01-01", "", folder, lang, "", "", "");

    public void Zip(string path, params string[] entries)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var name in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write("<FictionBook>" + name + "</FictionBook>");
        }
    }

    public void Index(params (string name, string[] lines)[] inps)
    {
        using var zip = ZipFile.Open(Inpx, ZipArchiveMode.Create);
        foreach (var (name, lines) in inps)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            writer.Write(string.Concat(lines.Select(l => l + "\r\n")));
        }
    }

    public static Dictionary<string, string> Read(string zipPath)
    {
        using var zip = ZipFile.OpenRead(zipPath);
        return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
    }

    /// <summary>Runs a sync to its end and gives its result.</summary>
    public Sync Sync(out bool ok)
    {
        var sync = new Sync(Inpx, Catalog, null);
        sync.addMsg = msg => { lock (Messages) Messages.Add(msg); };
        Task<bool> task = sync.prepare();
        ok = task != null && task.Wait(TimeSpan.FromSeconds(30)) && task.Result;
        return sync;
    }

    public ProgressMsg Message(string name) => Messages.Single(m => m.name == name);

    /// <summary>
    /// The library of most tests: a.zip holds 1, 2 and the orphan 9; b.zip holds 3. a.inp lists
    /// 1, 2 and 4, which is in no zip; b.inp lists 3 twice.
    /// </summary>
    public Sync Standard(out bool ok)
    {
        Zip(Path.Combine(Catalog, "a.zip"), "1.fb2", "2.fb2", "9.fb2");
        Zip(Path.Combine(Catalog, "b.zip"), "3.fb2");
        Index(("a.inp", new[] { Line15("1", "sf", "ru"), Line15("2", "det_classic", "en", del: "1"), Line15("4", "sf", "ru") }),
              ("b.inp", new[] { Line17("3", "b.zip", "sf", "en"), Line17("3", "b.zip", "sf", "en") }),
              ("version.info", new[] { "20200101" }));
        return Sync(out ok);
    }

    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch { }
    }
}

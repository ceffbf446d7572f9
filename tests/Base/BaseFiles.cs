/*
 * Builds each test's scratch files in a new folder under the system temp path and deletes the
 * whole folder on Dispose, so tests hold it in a using declaration. File and Zip write under Root
 * and return full paths; ZipBytes and Fb2 build content in memory for tests to embed or write
 * themselves. Zip writes entries as UTF-8 with no byte order mark, so for ASCII text an entry's
 * size in bytes equals its length.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Tests.Base;

/// <summary>Files that the Base tests make in a temporary folder of their own.</summary>
public sealed class BaseFiles : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps the folders of separate tests apart, including any left behind
    /// by an earlier run.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "base-" + Guid.NewGuid().ToString("N"));

    public BaseFiles() => Directory.CreateDirectory(Root);

    /// <summary>
    /// Only joins names and creates nothing, so tests use it for files that other code writes or
    /// that must stay missing.
    /// </summary>
    public string Path_(string name) => Path.Combine(Root, name);

    /// <summary>
    /// Gives a whole FictionBook document whose metadata is fixed: two genres, an author, an
    /// annotation, a numbered series, a language, publisher details, a notes body after the main
    /// one and one image used as the cover; only the title and main body vary.
    /// </summary>
    public static string Fb2(string title, string body = "<section><p>Text</p></section>") =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\" xmlns:l=\"http://www.w3.org/1999/xlink\">" +
        "<description><title-info><genre>sf</genre><genre>det_classic</genre><author><first-name>Ann</first-name><last-name>Lee</last-name></author>" +
        $"<book-title>{title}</book-title><annotation><p>About it</p></annotation><date value=\"2001-02-03\">2001</date><coverpage><image l:href=\"#cover.png\"/></coverpage>" +
        "<lang>ru</lang><sequence name=\"Saga\" number=\"3\"/></title-info><publish-info><publisher>Pub</publisher><city>Town</city><year>2002</year></publish-info></description>" +
        $"<body>{body}</body><body name=\"notes\"><section id=\"n1\"><title><p>1</p></title><p>A note</p></section></body>" +
        "<binary id=\"cover.png\" content-type=\"image/png\">iVBORw0KGgo=</binary></FictionBook>";

    public string File(string name, string text)
    {
        string path = Path_(name);
        // Creates any folders named in the path, such as sub for sub/b.fb2.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    public string Zip(string name, params (string name, string text)[] entries)
    {
        string path = Path_(name);
        // Create mode needs a file that does not yet exist, so each zip name can be used once per
        // BaseFiles.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (entry, text) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open(), new UTF8Encoding(false));
            writer.Write(text);
        }
        return path;
    }

    public static byte[] ZipBytes(params (string name, string text)[] entries)
    {
        var ms = new MemoryStream();
        // leaveOpen is true so disposing the archive writes its directory while ms stays open for
        // ToArray.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (entry, text) in entries)
                using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                    writer.Write(text);
        return ms.ToArray();
    }

    public void Dispose()
    {
        // Errors are swallowed so a file still held open does not fail the test during cleanup.
        try { Directory.Delete(Root, true); } catch { }
    }
}

using System.IO;

namespace Base;

/// <summary>File helpers that the settings and the Cleaner's export call.</summary>
public static class IO
{
    public static bool Exists(string path) => File.Exists(path);

    public static void WriteText(string path, string text) => File.WriteAllText(path, text);
}

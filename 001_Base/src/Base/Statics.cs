using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Base
{
    /// <summary>File helpers that the settings and the Cleaner's export call.</summary>
    public static class IO
    {
        public static bool Exists(string path) => File.Exists(path);

        public static void WriteText(string path, string text) => File.WriteAllText(path, text);
    }

    public static class DotNutHelpers
    {
        /// <summary>Equal, ignoring case.</summary>
        public static bool OIC(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static Stopwatch StopWatch_StartNew() => Stopwatch.StartNew();

        /// <summary>Stops the watch and writes its time to the debug output.</summary>
        public static void StopWatch_Stop(Stopwatch sw)
        {
            sw.Stop();
            Debug.WriteLine(sw.ElapsedMilliseconds + " ms");
        }
    }

    public static class baseRec
    {
        /// <summary>The size field of a book's line: its bytes.</summary>
        public static string ToDataSize(ref long size) => size.ToString();
    }

    public static class Document
    {
        /// <summary>The height of a menu line, which dialogs add to their content's height.</summary>
        public static readonly double MENU_FONTFACTOR = SystemFonts.MenuFontSize;
    }
}

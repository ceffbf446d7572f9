using System;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Base
{
    /// <summary>String helpers for names and paths.</summary>
    public static class StringExtensions
    {
        /// <summary>Whether the name ends with the extension.</summary>
        public static bool IsExt(this string name, string ext, bool ignoreCase) => name.EndsWith(ext, ignoreCase, null);

        public static bool MatchesToFilter(this string name, string ext, bool ignoreCase, CultureInfo culture) => name.EndsWith(ext, ignoreCase, culture);
        public static bool LooksLike(this string name, string ext, bool ignoreCase) => name.EndsWith(ext, ignoreCase, null);
        public static bool MaskMatching(this string name, string ext, StringComparison comparison) => name.EndsWith(ext, comparison);

        /// <summary>Equal, ignoring case.</summary>
        public static bool IsEqual(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Compares ordinally; with ignoreCase, letters' case does not count.</summary>
        public static int MyCompareTo(this string a, string b, bool ignoreCase) => string.Compare(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

        /// <summary>A path without the separators at its end.</summary>
        public static string TrimDelimiter(this string path) => path.TrimEnd('\\', '/');

        public static string MyTrim(this string s) => s?.Trim();
        public static string MyTrim(this StringBuilder sb) => sb.ToString().Trim();

        public static bool IsBlank(this string s) => string.IsNullOrWhiteSpace(s);
        public static bool IsEmpty(this string s) => string.IsNullOrEmpty(s);
        public static bool IsNull(this string s) => string.IsNullOrEmpty(s);

        /// <summary>"x,y" in the invariant culture.</summary>
        public static Point GetPoint(this string s) => Point.Parse(s);
    }
}

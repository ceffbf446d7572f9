using System;

namespace Base;

/// <summary>String helpers for names and paths.</summary>
public static class StringExtensions
{
    /// <summary>Whether the name ends with the extension.</summary>
    public static bool IsExt(this string name, string ext, bool ignoreCase) => name.EndsWith(ext, ignoreCase, null);

    /// <summary>Equal, ignoring case.</summary>
    public static bool IsEqual(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}

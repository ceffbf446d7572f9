using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace InpxFormats
{
    /// <summary>
    /// Byte-backed, so each version fits one byte; values 0 and 1 are fixed.
    /// </summary>
    internal enum InpVersion : byte
    {
        Inp15 = 0,
        Inp17 = 1,
        /// <summary>The books' own files in a folder, listed by their paths.</summary>
        Folder = 2,
    }
}

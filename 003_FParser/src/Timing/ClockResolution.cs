using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace Timing
{
    /// <summary>
    /// The folder-name modes: the full dates, the book id range, the short dates. They start at 1,
    /// so zero matches no member.
    /// </summary>
    internal enum ClockResolution
    {
        time = 1,
        NamePageId = 2,
        ShortTime = 3,
    }
}

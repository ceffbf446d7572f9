using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace Timing
{
    /// <summary>
    /// Only member is time, set explicitly to 1, so zero matches no member.
    /// </summary>
    internal enum ClockResolution
    {
        time = 1,
    }
}

using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace FParser.Model.Flibusta
{
    /// <summary>
    /// Lowercase members name the source kind: a single index file or an archive.
    /// </summary>
    public enum InpxStatus
    {
        inp,
        inpx,
    }
}

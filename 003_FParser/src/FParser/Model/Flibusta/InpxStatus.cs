using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace FParser.Model.Flibusta
{
    /// <summary>
    /// Lowercase members name the source kind: a single index file or an archive. Full lists every
    /// chosen book and Difference the changes only; a list of changes is the one that is saved as
    /// an index and synced with an archive, so Inpx is Difference under the name the INP list reads.
    /// </summary>
    public enum InpxStatus
    {
        inp,
        inpx,
        Full,
        Difference,
        Inpx = Difference,
    }
}

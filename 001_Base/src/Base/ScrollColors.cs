/*
 * Exposes a private GradientStopCollection as a sequence of GradientStop, with both the generic
 * and the non-generic enumerator handed straight to that collection.
 */
namespace Base
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ScrollColors : IEnumerable<GradientStop>
    {
        private GradientStopCollection GSCS = new GradientStopCollection();

        public IEnumerator<GradientStop> GetEnumerator()
        {
            return this.GSCS.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GSCS.GetEnumerator();
        }
    }
}

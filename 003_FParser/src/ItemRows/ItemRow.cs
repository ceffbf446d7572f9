/*
 * Represents one row in a ranked series list: the series, its book count and its position, with
 * change notifications for the position and for its changed flag.
 */
using FParser;
using SeriesModels;

namespace ItemRows
{
    class ItemRow : BaseNotify
    {
        Series series;
        public Series nameitem
        {
            get { return series; }
            set { series = value; }
        }

        int bookCount;
        public int books
        {
            get { return bookCount; }
            set { bookCount = value; }
        }

        int position;

        public int index
        {
            get { return position; }
            set
            {
                // Skips the notification when the value is the same, so assigning an unchanged
                // position raises nothing.
                if (position == value) return;
                position = value;
                SetProperty(Resources.StringResolver.Get(932730341 << 6 ^ -434805256));
            }
        }

        bool indexChanged;
        public bool IsIndexChanged
        {
            get { return indexChanged; }
            set
            {
                // Unlike index, this setter always notifies.
                indexChanged = value;
                SetProperty(Resources.StringResolver.Get(unchecked(-(698228239)) ^ -698221257));
            }
        }
    }
}

/*
 * Holds one archive entry for display: a book row, its position, a nullable archive flag and an
 * optional title that counts as present only when it is not blank.
 */
using FParser;
using Data2;

namespace Archive
{
    class ArchiveItem : BaseNotify
    {
        BookRow itemValue;
        public BookRow Item { get { return itemValue; } set { itemValue = value; } }

        int indexValue;
        public int index { get { return indexValue; } set { indexValue = value; } }

        internal bool? ArchiveFlag;
        /// <summary>
        /// Setting this always notifies, even when the value is unchanged.
        /// </summary>
        public bool? HasArchive { get { return ArchiveFlag; } set { ArchiveFlag = value; SetProperty(Resources.StringResolver.Get(1523822927 ^ 1523826671)); } }

        internal string Title;
        internal bool HasTitle()
        {
            return !string.IsNullOrWhiteSpace(Title);
        }
    }
}

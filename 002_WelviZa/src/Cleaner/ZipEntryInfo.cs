/*
 * Describes one archive entry by name, full size and archived size, plus a list of attached
 * objects; entries order by file name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace WelviZa.Cleaner
{
    public class ZipEntryInfo : IComparable<ZipEntryInfo>
    {
        public string file;
        public long fullsize;
        public long arcsize;
        private List<Object> _extList = new List<Object>();

        public void extlinkAdd(Object inp)
        {
            extList.Add(inp);
        }

        public List<Object> extList
        {
            get => _extList;
            set => _extList = value;
        }

        public int CompareTo(ZipEntryInfo other)
        {
            // Uses culture-sensitive, case-insensitive comparison; a null other throws, while a
            // null file sorts first.
            return string.Compare(this.file, other.file, true);
        }
    }
}

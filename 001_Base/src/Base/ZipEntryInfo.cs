/*
 * Holds one archive entry's name, its unpacked and packed sizes, and a list of attached objects;
 * entries compare by name, ignoring case, so a list of them sorts alphabetically.
 */
using System;
using System.Collections.Generic;

namespace Base {
    public class ZipEntryInfo: IComparable<ZipEntryInfo> {
        public string file;
        public long fullsize;
        public long arcsize;
        public void extlinkAdd(object inp) {
            extList.Add(inp);
        }
        public List<object> extList { get {return _extList;} set {
                _extList = value;
            }}
        private List<object> _extList = new List<object>();

        public int CompareTo(ZipEntryInfo other) {
            return String.Compare(file, other.file, true);
        }
    }
}

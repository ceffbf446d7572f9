/*
 * Holds a string extension that swaps four path-unfriendly characters for look-alike substitutes.
 * It also holds a nested archive-entry class whose instances sort by file name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WelviZa.Cleaner
{
    public static class MyExtensions
    {
        /// <summary>
        /// Each Replace scans the whole string in turn, so a/b?c becomes a／b？c; a null str throws
        /// because Replace is called on it.
        /// </summary>
        public static string ReplaceInvalid(this string str) => str.Replace("\\", "」").Replace("\"", "＂")
                     .Replace("/", "／").Replace("?", "？");


        /// <summary>
        /// Same shape as the top-level ZipEntryInfo, but nesting makes this a separate type,
        /// MyExtensions.ZipEntryInfo, that is not interchangeable with it.
        /// </summary>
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
                return string.Compare(this.file, other.file, true);
            }
        }

    }


}

/*
 * Extension methods that let code treat entries from three archive libraries alike
 * (System.IO.Compression, Ionic.Zip and SharpCompress): names normalized to backslash paths
 * through AppUtilities.TrimSeparator, sizes, bare file names and lookups by path. The
 * SharpCompress lookup compares normalized names on both sides. The System.IO.Compression lookup
 * compares raw full names, ignoring case, and then retries with forward slashes.
 */
using System.Linq;
using System;
using Ionic.Zip;
using SharpCompress.Archives;
using SharpCompress.Common;
using System.IO.Compression;

namespace Base {
    // вспомогательные методы
    public static class ZipExtensions {
        /// <summary>
        /// Turns "books/a.fb2" into "books\a.fb2" before separators are trimmed; null passes
        /// through as null.
        /// </summary>
        public static string CorrectName(this string entry) {
            if (entry == null)
                return null;
            return AppUtilities.TrimSeparator(entry.Replace("/", "\\"));
        }
        public static string CorrectSlash(this string entry) {
            if (entry == null)
                return null;
            return entry.Replace("/", "\\");
        }

        public static String CorrectName(this ZipArchiveEntry entry) {
            if (entry == null)
                return null;
            string str = entry.FullName;
            if (str == null)
                return null;
            return AppUtilities.TrimSeparator(str.Replace("/", "\\"));
        }

        public static String CorrectName(this ZipEntry entry) {
            return AppUtilities.TrimSeparator(entry.FileName.Replace("/", "\\"));
        }

        public static string CorrectName(this IArchiveEntry entry) {
            if (entry == null)
                return null;
            string str = entry.Key;
            if (str == null)
                return null;
            string result = str.Replace("/", "\\");
            if (result == null)
                return null;
            return AppUtilities.TrimSeparator(result);
        }
        // поиск файла в архиве
        public static IArchiveEntry FindEntry(this IArchive arc, string name) {
            IArchiveEntry en = null;
            try {
                // The match is a case-sensitive CompareTo on normalized names; an entry with no
                // key makes CorrectName return null, and the exception that follows is caught, so
                // the result is null.
                en = arc.Entries.FirstOrDefault(entry => entry.CorrectName().CompareTo(name.CorrectName()) == 0);
            } catch {
                en = null;
            }
            return en;
        }
        public static long GetLength(this ZipArchiveEntry entry) => entry.Length;

        /// <summary>Reads the entry to its end, which checks that it unpacks, and closes it.</summary>
        public static void logOutput(this System.IO.Stream stream)
        {
            // Copying to Stream.Null throws the data away, and the using block disposes the stream
            // even if reading fails.
            using (stream)
                stream.CopyTo(System.IO.Stream.Null);
        }

        public static long SizeFull(this ZipEntry entry) => entry.UncompressedSize;
        public static long SizeArchive(this ZipEntry entry) => entry.CompressedSize;
        /// <summary>The entry's file name, without its folder.</summary>
        public static string file(this ZipEntry entry) => System.IO.Path.GetFileName(entry.FileName);
        public static long SizeFull(this IArchiveEntry entry) => entry.Size;
        public static long SizeArchive(this IArchiveEntry entry) => entry.CompressedSize;
        public static string file(this IArchiveEntry entry) => System.IO.Path.GetFileName(entry.Key);
        public static bool HasRecord(this recordStatus status) {
            // Only recordBook and recordInpx count as having a record.
            return status == recordStatus.recordBook || status == recordStatus.recordInpx;
        }
        public static ZipArchiveEntry FindEntry(this ZipArchive arc, string entryname) {
            var en = arc.Entries.FirstOrDefault((x) => string.Compare(x.FullName, entryname, true) == 0);
            if (en == null) {
                // попробуем прямой слэш
                entryname = entryname.Replace("\\", "/");
                en = arc.Entries.FirstOrDefault((x) => string.Compare(x.FullName, entryname, true) == 0);
            }
            return en;
        }
    }
}

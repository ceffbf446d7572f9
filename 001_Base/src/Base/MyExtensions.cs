/*
 * Extension helpers for archive names and entries: one turns a few percent escapes back into plain
 * characters, and the other copies a SharpCompress entry into a memory stream that is rewound to
 * its start.
 */
using System;
using System.IO;
using System.Windows.Markup;
using SharpCompress;
using SharpCompress.Archives;
using SharpCompress.Readers;

namespace Base {
    // вспомогательные методы
    public static class MyExtensions {
        // исправление названия для zip файла
        public static String ReplaceInvalid(this string str) {
            // Only these four escapes are undone, so "My%20Book%281%29" becomes "My Book(1)".
            return str
                .Replace("%20", " ")
                .Replace("%28", "(")
                .Replace("%29", ")")
                .Replace("%23", "#");
        }

        public static MemoryStream GetMemStream(this IArchiveEntry entry) {
            MemoryStream ms = null;
            try {
                ms = AppUtilities.copyFromStream(entry.OpenEntryStream());
            } catch (Exception) {
                // If the entry stream cannot be opened, the archive is read in order until an
                // entry with the same normalized name turns up; if that also fails, the result is
                // null.
                try {
                    using SharpCompress.Readers.IReader rd = entry.Archive.ExtractAllEntries();
                    while (rd.MoveToNextEntry()) {
                        if (ZipExtensions.CorrectName(rd.Entry.Key).CompareTo(ZipExtensions.CorrectName(entry.Key)) == 0) {
                            ms = new MemoryStream();
                            rd.WriteEntryTo(ms);
                            break;
                        }
                    }
                } catch (Exception) {
                }
            }
            if (ms != null) {
                ms.Seek(0, SeekOrigin.Begin);
            }
            return ms;
        }
    }
}

/*
 * Inspects a zip, or a zip stored as an entry inside another zip, to find a single book. The first
 * .fbd entry is set aside, and if exactly one other entry remains it becomes bookName. previewName
 * is the fbd when one exists and the book otherwise. Every access reopens the archive through
 * getZipArchive and disposes of it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Base {
    public class FileZipRev2 {
        string          zfile        { get; set; }
        string          entryname    { get; set; }
        public string   bookName     { get; set; }
        public string   fbdName      { get; set; }
        public string   previewName;
        public MemoryStream bookStream  =>getMemoryStream(bookName);
        public MemoryStream previewStream =>getMemoryStream(previewName);
        public bool HasPreview => previewName != null;

        public FileZipRev2(string zipfile, string entryname=null) {
            this.zfile = zipfile;
            this.entryname = entryname;
            var zip = getZipArchive();
            try {
                // If getZipArchive returned null, this throws into the empty catch and all the
                // names stay null.
                List<string> nameslist=zip.Entries.Select((en)=>en.CorrectName()).ToList();
                fbdName = nameslist.FirstOrDefault((n) => n.EndsWith(".fbd", true, null));
                if (fbdName != null) nameslist.Remove(fbdName);
                // With zero or several remaining entries bookName stays null; for example {a.fbd,
                // a.fb2} gives bookName a.fb2 and previewName a.fbd.
                if (nameslist.Count == 1) bookName = nameslist[0];
                previewName = fbdName == null ? bookName : fbdName;
                }
            catch { }
            finally { zip?.Dispose(); }
            }
        MemoryStream getMemoryStream(string a) {
            MemoryStream ms=null;
            var zip = getZipArchive();
            try {
                // The entry is matched exactly by CorrectName and copied into memory. A missing
                // entry or a null archive throws, and the method returns null.
                ms = AppUtilities.copyFromStream(zip.Entries.FirstOrDefault((en)=>en.CorrectName()== a).Open());
                }
            catch { }
            finally { zip?.Dispose(); }
            return ms;
            }
        ZipArchive getZipArchive() {
            ZipArchive zip = null;
            try {
                zip = ZipFile.Open(zfile, ZipArchiveMode.Read, System.Text.Encoding.GetEncoding("CP866"));
                if (entryname != null) {
                    // The inner zip is copied into memory, the outer archive is closed and the
                    // copy is reopened as its own archive.
                    var ms=AppUtilities.copyFromStream(zip.FindEntry(entryname).Open());
                    zip.Dispose();
                    zip = new ZipArchive(ms, ZipArchiveMode.Read, false,System.Text.Encoding.GetEncoding("CP866"));
                    }
                }
            // A nested entry that is missing or no zip gives no archive, not the outer one.
            catch { zip?.Dispose(); zip = null; }
            return zip;
            }
        }
    }

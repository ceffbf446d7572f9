/*
 * Resolves a path that may point inside an archive. It walks up the path until it finds a file
 * that exists on disk, treats that file as the container and treats the rest of the path as an
 * entry name. When the full name ends in .zip, FileZipRev2 checks whether the archive holds a
 * single book; if so, BookName and PreviewName switch to that book and its preview. On failure
 * Exists stays false and Error holds a message. ExistsOnDisk checks again, each time it is read,
 * whether the file or entry is present.
 */
using Ionic.Zip;
using Base;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Base {
    /// <summary>
    /// Информация об открываемом файле (файл на диске, внутри архива импульса и внутри архива epub)
    /// </summary>
    public class FileEntry {
        public  string  file            {get; set; }
        public  string  entryName       {get; set; }
        /// <summary>
        /// Полное имя файла на диске и внутри архива импульса
        /// </summary>
        public  string  fullName                    {get { return file+ (entryName==null?"":  "\\" +entryName); } }
        public  bool    IsZip                       {get {return Exists ? AppUtilities.GetExtension(file).ToLower()==".zip" : false; } }
        public  bool    HasEntry                    {get {return Exists? entryName != null : false;}}
        public  bool    Exists  { get; set; } = false;
        /// <summary>
        /// True only for a plain file on disk, meaning there is no entry and the file is not a
        /// single-book zip.
        /// </summary>
        public  bool    IsSingle    =>Exists && entryName==null && !IsZipRev2;
        /// <summary>
        /// The extension comes from file when IsSingle is true and from entryName otherwise; it is
        /// null when the file was not found.
        /// </summary>
        public  string  Ext                         {get{return Exists?AppUtilities.GetExtension(IsSingle? file:entryName).ToLower():(string)null;}}
        public  string  BaseDir     { get; set; }
        /// <summary>
        /// Assumes file starts with BaseDir; the +1 skips the separator, so BaseDir "C:\lib" with
        /// file "C:\lib\x.fb2" gives "x.fb2".
        /// </summary>
        public  string  BaseFile                    { get {return string.IsNullOrEmpty(BaseDir)?null: file.Substring(BaseDir.Length + 1);} }
        public  string  Error       { get; set; }
        public  bool    IsZipRev2   { get; set; } = false;
        public  string  BookName    { get; set; }
        public  string  PreviewName { get; set; }

        public FileEntry(string fname) {
            file = fname; if (file == null) { Error = "пустой путь"; return; }
            string filedir = file;
            try {
                // Each pass replaces the path with AppUtilities.GetDirectoryName of it until
                // File.Exists succeeds. A folder never satisfies File.Exists.
                while (!File.Exists(filedir)) {
                    if (!string.IsNullOrEmpty(filedir)) {
                        string filedir1 = AppUtilities.GetDirectoryName(filedir);
                        // If the path is empty or stops changing, no file was found on the way up.
                        if (filedir1 != filedir) { filedir = filedir1; continue; } }
                    // A path whose length reaches config.Max_Path - 1 gets a length message
                    // instead of "file not found".
                    if (fname.Length>=config.Max_Path-1) Error="длина пути превосходит макс.- "+(config.Max_Path);else Error = "file not found";
                    return;
                    }
                }
            catch (Exception ex) { Error = ex.Message; return; }
            file = filedir; Exists = true;
            // The remainder after the separator becomes entryName; for example "C:\a.zip\b.fb2"
            // with file "C:\a.zip" gives "b.fb2".
            if (fname.Length > file.Length) entryName = fname.Substring(file.Length + 1);
            BookName = PreviewName = fullName;
            // This checks fullName, so it covers both a zip on disk and a zip stored as an entry;
            // in the second case FileZipRev2 opens it nested.
            if (fullName.EndsWith(".zip", true,null)) { 
                var fz = new FileZipRev2(file, entryName);
                if (fz.bookName != null) {
                    IsZipRev2 = true;
                    // BookName gets the inner book appended, while PreviewName takes the inner
                    // name alone.
                    BookName = fullName + System.IO.Path.DirectorySeparatorChar + fz.bookName;
                    PreviewName = fz.previewName;
                    }
                }
            }
        /// <summary>
        ///  Проверка наличия файла-компоненты в его архиве 
        /// </summary>
        public bool ExistsOnDisk {get {
            if (Exists) {
                if (IsSingle)                                  return File.Exists(file);
                if (IsZipRev2)                                 return true;
                
                Ionic.Zip.ZipFile zfile = null; bool retval=false;
                try {
                    // The first attempt uses System.IO.Compression with CP866 entry names.
                    ZipArchive zipfile = System.IO.Compression.ZipFile.Open(file, ZipArchiveMode.Read, System.Text.Encoding.GetEncoding("CP866"));
                    ZipArchiveEntry zentry = zipfile.FindEntry(entryName); zipfile.Dispose();
                    retval =  zentry != null;
                    }
                catch {
                    // If the first reader throws, Ionic.Zip is tried next: first an exact
                    // CorrectName match, then a match with backslashes turned into slashes.
                    try {
                        zfile = Ionic.Zip.ZipFile.Read(file, new ReadOptions() { Encoding = System.Text.Encoding.GetEncoding("CP866") });
                        ZipEntry ze = zfile.Entries.FirstOrDefault((a) => a.CorrectName().CompareTo(entryName) == 0);
                        if (ze==null)
                        ze = zfile.Entries.FirstOrDefault((a) => a.CorrectName().CompareTo(entryName.Replace("\\","/")) == 0);
                        retval = ze != null; zfile.Dispose();
                        }
                    catch { return false; }
                    }
                return retval;
                }
            return false;
        }}
        }
    }

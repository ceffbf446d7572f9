/*
 * Maps a file name's extension to a BookType and then chooses, by that type, the reader class that
 * creates a reader instance, fills a RecordInfo or builds a preview. getBookType is the single
 * classifier that all the other methods rely on. SetRecord checks whether the file record has an
 * fbd before it looks at the book's extension. getPreview can open the file itself through a
 * FileRec to find a preview stream. It reports failure by writing a message into its ref file
 * argument and returning null.
 */
using Base;
using Ionic.Zip;
using System;
using System.IO;
using System.IO.Compression;
using RtfReading;
using TextReader = TextReading.TextReader;

namespace Base {
    public class Adapter {
        
        public static BookType  getBookType(string file) {    
        // A null name is replaced by a blank string before the extension is taken. The case labels
        // have no leading point and are lowercase, so the extension is lowercased and passed
        // through TrimPoint before matching.
        string ext= AppUtilities.TrimPoint( AppUtilities.GetExtension(file??" ").ToLower());
        switch (ext) {
            case "fb2"  :   return BookType.fb2; 
            case "fbd"  :   return BookType.fbd;
            case "rtf"  :   return BookType.rtf;
            case "txt"  :   return BookType.txt;
            // All of these image extensions map to BookType.image, which gets a preview but no
            // reader.
            case "tif"  : case "jpg": case "png": case "gif": case "ico": case "cur": case "bmp": case "jpeg":
                return BookType.image;
            case "epub" :   return BookType.epub;
            default     :   return BookType.none;
            }
        }
        /// <summary>
        /// Проверяет наличие читалки для файла по типу файла
        /// </summary>
        public static bool HasReader(string file) {
            // The argument is a bare extension, not a path, so "book." is prefixed to form a name;
            // for example "rtf" becomes "book.rtf", which is classified as rtf and returns true.
            switch (getBookType("book."+file)) {
                case BookType.none  :   return false;
                case BookType.image :   return false;
                // A description file has no reader either.
                case BookType.fbd   :   return false;
                default             :   return true;
                }
            }
        
        /// <summary>
        /// Возвращает класс читалки по расширению файла
        /// </summary>
        public static IReader   getReader (string filename) {
            // rs stays null for fbd, image and unknown types, so callers receive null when no
            // reader class exists.
            IReader rs=null;
            switch(getBookType(filename)) {
                case BookType.epub  :   rs=new Epub();              break;
                case BookType.rtf   :   rs=new RtfReader();         break;
                case BookType.txt   :   rs=new TextReader();        break;
                case BookType.fb2   :   rs=new FlowFb2();           break;
                }
            return rs;
            }
        /// <summary>
        /// Возвращает структуру с информацией о книге
        /// </summary>
        public static RecordInfo getRecord (string file) {
            return SetRecord( new RecordInfo(file));
            }
        /// <summary>
        /// Возвращает структуру с информацией о книге, используемой в диалоге
        /// </summary>
        public static RecordInfo getRecord(FileRec frec) {
            return SetRecord( new RecordInfo(frec));
            }

        /// <summary>
        /// Обработчик выбора читалки в зависимости от расширения файла
        /// </summary>
        public static RecordInfo SetRecord(RecordInfo info) {
            // An fbd in the file record takes priority over the book's own extension, and
            // FlowFb2.setRecord is then called with true rather than the false used for a plain
            // fb2.
            if (info.FileRecord.HasFbd) FlowFb2.setRecord(info,true);else
            switch (getBookType(info.FileRecord.bookName)) {
                case BookType.epub  :  Epub.setRecord(info);                break;
                case BookType.rtf   :  RtfReader.FillRecordInfo(info);      break;
                case BookType.txt   :  TextReader.FillRecordInfo(info);     break;
                case BookType.fb2   :  FlowFb2.setRecord(info, false);      break;
                // Types with no filler, such as image or unknown ones, get default values.
                default             :  info.setDefault();                   break;
                }
            return info;
            }

        /// <summary>
        /// The RecordInfo is built only to open the stream; InMemory is passed through to it
        /// unchanged.
        /// </summary>
        public static Stream getStream(string file, bool InMemory=false) {
            var info=new RecordInfo(file);
            info.getStream(InMemory);
            return info.stream;
        }

        /// <summary>
        /// Функция, загружающая данные для preview
        /// </summary>
        public static PreviewBase getPreview(ref string file,Stream stream=null) {
            // A null file returns at once, and the ref argument is not touched.
            if (file==null) return null;
            string filetype = file;
            if (stream==null) {
                // When the caller gives no stream, FileRec supplies both the stream and
                // previewName, and the type is then detected from previewName instead of file.
                var frec = new FileRec(file, RecOpt.preview | RecOpt.trynested);
                // Failure is reported by overwriting the caller's file string with the message.
                if (frec.previewStream == null) {file ="preview stream not found"; return null; }
                filetype = frec.previewName;
                stream = frec.previewStream;
                }
            PreviewBase preview = null;
            switch (getBookType(filetype)) {
                case BookType.epub: preview = Epub.getPreview(ref file, stream); break;
                case BookType.rtf: preview = RtfReader.CreatePreview(ref file, stream); break;
                case BookType.txt: preview = TextReader.CreatePreview(ref file, stream); break;
                case BookType.fb2: preview = FlowFb2.getPreview(ref file, stream); break;
                // An fbd description is parsed by the FB2 preview, and its annotation is then
                // turned into HTML.
                case BookType.fbd: preview = FlowFb2.getPreview(ref file, stream); CleanFbdAnno(preview); break;
                case BookType.image: preview = new ImagePreviews.ImagePreview(file,stream); break;
                // An unknown type leaves preview null and puts the message in file.
                default: file = "Формат не поддерживается"; break;
                }
            return preview;
        }

        /// <summary>
        /// Replaces square brackets with angle brackets and newlines with &lt;br&gt;, then marks
        /// the annotation as HTML; for example "[b]x[/b]\nY" becomes
        /// "&lt;b&gt;x&lt;/b&gt;&lt;br&gt;Y". Nothing happens if the annotation is empty or the
        /// preview is not completed.
        /// </summary>
        internal static void CleanFbdAnno(PreviewBase preview) {
            string anno = preview.Anno;
            if (string.IsNullOrEmpty(anno) || !preview.IsCompleted) return;
            preview.IsAnnoHtml = true;
            anno = anno.Replace('[', '<').Replace(']', '>').Replace("\n", "<br>");
            preview.Anno = anno;
            }
        }
    }

/*
 * Builds preview data for RTF and plain-text files: a short text excerpt in Anno, a load status,
 * and, for RTF, PNG copies of the embedded pictures in Images. RtfPreviewer works on a background
 * thread: it loads the RTF into a FlowDocument, then takes the excerpt and images from it and
 * raises PropertyChanged for each. TextPreviewer works synchronously and stores only the start of
 * the text. Both set IsCompleted last, so a caller should wait for that flag before reading the
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Base;

namespace RtfPreview
{
    /// <summary>
    /// Also implements INotifyPropertyChanged, because its results arrive after the constructor has
    /// already returned.
    /// </summary>
    internal class RtfPreviewer : Base.PreviewBase, INotifyPropertyChanged
    {
        public override event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor only starts the worker thread; Anno, Images and status are filled in
        /// later by that thread.
        /// </summary>
        public RtfPreviewer(ref string path, Stream stream = null)
        {
            filePath = path;
            var th = new System.Threading.Thread(delegate ()
            {
                var doc = new FlowDocument();
                var range = new TextRange(doc.ContentStart, doc.ContentEnd);
                try
                {
                    // A MemoryStream from the caller is used as given; any other stream, including
                    // null, is replaced by one loaded through RecordInfo from filePath.
                    if (!(stream is MemoryStream))
                    {
                        var rec = new Base.RecordInfo(filePath);
                        rec.getStream(true);
                        if (!(rec.stream is MemoryStream))
                        {
                            status = rec.status;
                            throw new Exception("rtf stream not loaded");
                        }
                        stream = rec.stream;
                        stream.Seek(0, SeekOrigin.Begin);
                    }
                    string txt = null;
                    txt = Ude.Converter.GetString(stream);
                    // The text is turned back into code page 1251 bytes so that range.Load reads a
                    // fresh stream from position zero.
                    stream = new System.IO.MemoryStream(Encoding.GetEncoding(1251).GetBytes(txt));
                    // A stream over 500000 bytes gets a loading notice at once, since range.Load
                    // on it may take a while.
                    if (stream.Length > 500000) Anno = "\r\n    ...идет загрузка...";
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Anno)));
                    range.Load(stream, DataFormats.Rtf);
                    stream.Dispose();
                }
                catch (Exception ex)
                {
                    Anno = ex.Message.ToString();
                    if (status == LOADSTATUS.undef) status = LOADSTATUS.load_error;
                }
                // Text and images are taken only when nothing set a status, so a failed load keeps
                // the error message in Anno.
                if (status == LOADSTATUS.undef)
                {
                    string anno = new TextRange(doc.ContentStart, doc.ContentEnd).Text;
                    // Keeps at most the first 750 characters; a 300-character document is kept
                    // whole.
                    Anno = anno.Substring(0, anno.Length < 750 ? anno.Length : 750);
                    var list = new List<System.Windows.Controls.Image>();
                    AppUtilities.FindChilds<System.Windows.Controls.Image>(doc, list);
                    if (list.Count > 0)
                    {
                        Images = new List<ImageInfo>();
                    }
                    // Every BitmapSource gets a number, frozen ones too, so labels can skip
                    // values: if picture 1 is frozen and picture 2 is not, the only entry is "2_".
                    int imageNumber = 0;
                    foreach (System.Windows.Controls.Image img in list)
                    {
                        try
                        {
                            BitmapSource bitmapSource = img.Source as BitmapSource;
                            if (bitmapSource == null) continue;
                            ++imageNumber;
                            // Frozen bitmaps are counted but not exported.
                            if (bitmapSource.IsFrozen) continue;
                            var pnge = new PngBitmapEncoder();
                            pnge.Frames.Add(BitmapFrame.Create(bitmapSource));
                            var mst = new MemoryStream();
                            pnge.Save(mst);
                            mst.Seek(0, SeekOrigin.Begin);
                            // ToArray holds the encoded PNG alone, without the buffer's unused tail.
                            var imageinfo = new Base.ImageInfo(mst.ToArray());
                            imageinfo.Text = imageNumber + "_";
                            Images.Add(imageinfo);
                        }
                        catch (Exception) {}
                    }
                }
                // These events are raised on the worker thread, not on the thread that built the
                // object.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Anno)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Images)));
                IsCompleted = true;
            });
            // WPF objects such as FlowDocument need an STA thread.
            th.SetApartmentState(System.Threading.ApartmentState.STA);
            th.Start();
        }
    }
}

namespace TextPreview
{
    /// <summary>
    /// Fills Anno before the constructor returns, so IsCompleted is already true when construction
    /// finishes.
    /// </summary>
    internal class TextPreviewer : Base.PreviewBase
    {
        public TextPreviewer(ref string path, Stream stream)
        {
            try
            {
                filePath = path;
                if (stream == null)
                {
                    var rec = new Base.RecordInfo(path);
                    if (!rec.getStream(false))
                    {
                        status = rec.status;
                        throw new Exception("txt stream not loaded");
                    }
                    stream = rec.stream;
                }
                // Only a leading part of the stream is decoded, and the " ....." suffix marks the
                // excerpt as cut off.
                string txt = Ude.Converter.GetString(stream, 1000);
                this.Anno = txt + " .....";
                if (stream != null) stream.Dispose();
            }
            catch (Exception ex)
            {
                stream?.Dispose();
                // path is a ref parameter, so the caller's own variable also receives the error
                // message.
                Anno = path = ex.Message.ToString();
                if (status == LOADSTATUS.undef) status = LOADSTATUS.load_error;
            }
            finally
            {
                // The finally block sets IsCompleted on both success and failure.
                IsCompleted = true;
            }
        }

    }
}

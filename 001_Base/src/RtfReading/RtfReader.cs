/*
 * Two flow-document readers load a book file into the shared FlowBase view: one parses it as RTF
 * and the other shows it as plain text. Each Load opens the file through FileRec and reports any
 * failure through record.error, returning false; it calls LoadCompleted only on success. The Load
 * helpers clear the view, start the history read, remember its page, keep scroll mode while
 * content loads, then switch to the viewing mode stored under fb2\\viewmode. The static
 * FillRecordInfo and CreatePreview members fill catalog properties and build previews without a
 * reader instance.
 */
using Base;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Threading;
using Ude;
using System.Security.Principal;
using System.Windows.Controls.Primitives;
using System.Runtime.ConstrainedExecution;
using SharpCompress.Compressors.Deflate;
using System.IO.Compression;
using SharpCompress.Compressors.LZMA;
using System.Windows.Forms;
using System.Windows.Resources;
using System.Drawing.Printing;

namespace RtfReading
{
	class RtfReader : Base.FlowBase
    {
		public override bool Load(Base.ReaderInfo record)
		{
			preLoad(record);
			try
            {
                // The book and trynested options are passed together; a null bookStream is the
                // only open failure checked here, and it is reported with the file's full path.
                var F = new Base.FileRec(record.file, Base.RecOpt.book | Base.RecOpt.trynested);
				if(null == F.bookStream)
                {
                    record.error = "не удалось открыть файл:\r\n" + F.fullName;
					return false;
				}
				// LoadRtf returns null on success and an error text otherwise, and it closes the
				// stream on both paths.
				string Err = LoadRtf(F.bookStream);
				if( null != Err)
				{
					record.error = Err;
					return false;
				}
			}
			catch (Exception c)
			{
				record.error = c.Msg();
				return false;
			}
			LoadCompleted();
			return true;
		}

		public string LoadRtf(Stream stream)
		{
			if (null == stream)
			{
				return "no rawdata present";
			}

			// Clear empties the previous document before the new one is read; IsParsing is dropped
			// around the history calls and set again before loading.
			Clear();
			IsParsing = true;
			busyFlash.Visibility = Visibility.Visible;
			IsParsing = false;
			readerInfo.history?.readBegin();
			taskSetPage = readerInfo.history.Page;
			IsParsing = true;

			reader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
           	try
			{
				// Converter decodes the bytes to a string, which is re-encoded as UTF-8 so
				// TextRange.Load receives a byte stream; the range spans the whole document, so
				// its contents are replaced.
				var str = Converter.GetString(stream, 0);
				var ms = new MemoryStream(Encoding.UTF8.GetBytes(str));
				new TextRange( Flow.ContentStart, Flow.ContentEnd).Load(ms, System.Windows.DataFormats.Rtf);
				stream.Close();
            	ms.Close();
			}
			catch (Exception e)
			{
				stream.Close();
				return e.Msg();
			}
			Dispatcher.Invoke(new Action(() => focus()), null);
			// Viewing mode comes from fb2\\viewmode and defaults to 0 (Page); values outside 0 to
			// 2, the Page, TwoPage and Scroll modes, fall back to 0, so a stored 5 shows a single
			// page.
			var mode = readerInfo.config.GetInt("fb2\\viewmode", 0);
			if ( mode < 0 || mode > 2 )
				mode = 0;
			reader.ViewingMode = (FlowDocumentReaderViewingMode)mode;
			IsParsing = false;
			// Only top-level blocks get the handler, and a click anywhere inside a block reaches
			// imageDoubleClick through it.
			foreach (var p in Flow.Blocks)
			{
                p.MouseLeftButtonDown += imageDoubleClick;
			}
			return null;
		}

		public static Base.RecordInfo FillRecordInfo(Base.RecordInfo record)
        {
			var fr = record.FileRecord;
			try
			{
				// The title is the file name without extension, so novel.rtf gives novel, and the
				// author field holds the format name.
				record.record.bookWriter(Base.RecordProperty.title, Base.AppUtilities.GetFileNameWithoutExtension(fr.bookName));
				record.record.bookWriter(Base.RecordProperty.author, "rtf");
				string Date;
				// A failure reading the file time is ignored, so the size is still written after
				// it.
				try
				{
					DateTime BaseDate = (new FileInfo(fr.fullName)).LastWriteTime;
					Date = BaseDate.ToString("yyyy-MM-dd");
					record.record.bookWriter(Base.RecordProperty.date, Date);
				}
				catch { }
				record.record.bookWriter(Base.RecordProperty.filesize, record.FileRecord.Size.ToString());
			}
			catch (Exception e)
			{
				record.error = e.Msg();
				record.HasError = true;
			};
			return record;
		}

		public static Base.PreviewBase CreatePreview(ref string str, Stream stm = null)
		{
			return new RtfPreview.RtfPreviewer(ref str, stm);
		}

		protected override void imageDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The clicked block is searched for a Hyperlink. Only absolute http, https or mailto
			// targets are handed to the shell, launch errors are swallowed, and the base handler
			// runs in every case.
			Hyperlink link = Base.AppUtilities.FindChild<Hyperlink>(sender as DependencyObject);
			if (null != link && IsWebLink(link.NavigateUri))
			{
				try
				{
					Process.Start(new ProcessStartInfo(link.NavigateUri.AbsoluteUri));
				}
				catch { }
			}
			base.imageDoubleClick(sender, e);
		}

		private static bool IsWebLink(Uri uri)
		{
			return null != uri && uri.IsAbsoluteUri &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
		}
    }
}

namespace TextReading
{
	class TextReader : Base.FlowBase
    {
		public override bool Load(Base.ReaderInfo record)
		{
			preLoad(record);
			try
            {
                var F = new Base.FileRec(record.file, Base.RecOpt.book | Base.RecOpt.trynested);
				if(null == F.bookStream)
                {
                    record.error = "не удалось открыть файл:\r\n" + F.fullName;
					return false;
				}
				// The whole file is decoded first; the stream is closed after LoadText whether or
				// not it reported an error, and close failures are ignored.
				string S = Converter.GetString(F.bookStream, 0);
				string Err = LoadText(S);
				try
				{
					F.bookStream?.Close();
				}
				catch { }
				if (null != Err)
				{
					record.error = Err;
					return false;
				}
			}
			catch (Exception c)
			{
				record.error = c.Msg();
				return false;
			}
			LoadCompleted();
			return true;
		}

		public string LoadText(string str)
		{
			Clear();
			IsParsing = true;
			busyFlash.Visibility = Visibility.Visible;
			IsParsing = false;
			readerInfo.history?.readBegin();
			taskSetPage = readerInfo.history.Page;
			IsParsing = true;

			reader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
			// The entire text goes into one Run in one Paragraph inside a single Section.
			Section S = new Section();
			Flow.Blocks.Add(S);
			try
			{
				S.Blocks.Add(new Paragraph(new Run(str)));
			}
			catch (Exception e)
			{
				return e.Msg();
			}
			Dispatcher.Invoke(new Action(() => focus()), null);
			// Plain text defaults to mode 2 (Scroll) instead of RTF's 0, but an out-of-range
			// stored value still falls back to 0.
			var mode = readerInfo.config.GetInt("fb2\\viewmode", 2);
			if ( mode < 0 || mode > 2 )
				mode = 0;
			reader.ViewingMode = (FlowDocumentReaderViewingMode)mode;
			IsParsing = false;
			// Here the busy indicator is hidden once loading ends.
			busyFlash.Visibility = Visibility.Collapsed;
			return null;
		}

		public static Base.RecordInfo FillRecordInfo(Base.RecordInfo record)
        {
			try
			{
				record.record.bookWriter(Base.RecordProperty.title, Base.AppUtilities.GetFileNameWithoutExtension(record.FileRecord.bookName));
				record.record.bookWriter(Base.RecordProperty.author, "txt");
				string Date;
				try
				{
					DateTime BaseDate = (new FileInfo(record.FileRecord.fullName)).LastWriteTime;
					Date = BaseDate.ToString("yyyy-MM-dd");
					record.record.bookWriter(Base.RecordProperty.date, Date);
				}
				catch { }
				record.record.bookWriter(Base.RecordProperty.filesize, record.FileRecord.Size.ToString());
			}
			catch (Exception e)
			{
				record.error = e.Msg();
				record.HasError = true;
			};
			return record;
		}

		public static Base.PreviewBase CreatePreview(ref string str, Stream stm)
		{
			return new TextPreview.TextPreviewer(ref str, stm);
		}
    }


}

/*
 * Builds a preview of an EPUB book. On success it fills an HTML annotation, the cover and the
 * other images, and a nested table of contents, then marks itself complete.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

using Base;
using Base.EpubSharp;
using Base.EpubSharp.Readers;

namespace EpubPreview {
   internal class EpubPreview2:PreviewBase {
		public EpubPreview2(string p,Stream s=null) {
			filePath=p;
			EpubBook book=EpubReader.ReadForPreview(ref p ,s);
			if(book==null) {
				// On failure the reader returns text in p: a LOADSTATUS name sets status from that
				// name's position, and anything else is shown as an error message.
				int detectstatus=Enum.GetNames(typeof(LOADSTATUS)).ToList().IndexOf(p);
				if(detectstatus>=0) {
					status=(LOADSTATUS)detectstatus;
					return;
				}
				status=LOADSTATUS.load_error;
				Anno=p;  
				return;
			}

			Anno=AppUtilities.MergeStrings(book.Format.Opf.Metadata.Descriptions,",",false);
			// Without descriptions, shows the HTML-encoded authors and the quoted title instead.
			if(string.IsNullOrEmpty(Anno)) {
				string desc=WebUtility.HtmlEncode(AppUtilities.MergeStrings(book?.Authors,", ",false));
				Anno="<span style=\"transform:scale(1.1)\">"+desc+"</span></br></br>\""+WebUtility.HtmlEncode(book?.Title)+"\"";
			}
			IsAnnoHtml=true;
			Images=new System.Collections.Generic.List<ImageInfo>();
			var cover_image=new ImageInfo(book.CoverImage);
			var cover_filename="";
			if(cover_image.IsOk) {
				Images.Add(cover_image);
				try {
					// If the cover path cannot be read, cover_filename stays empty and no resource
					// is skipped as a duplicate of the cover.
					cover_filename=book.Format.Opf.GetCoverPath();
					cover_image.Text=AppUtilities.GetFileName(cover_filename);
				} catch {};
			}
			foreach(EpubByteFile f in book.Resources.Images) {
				if(string.Equals(f.FileName,cover_filename)) continue;
				var img=new ImageInfo(f.Content);
				img.Text=AppUtilities.GetFileName(f.FileName);
				if(img.IsOk) Images.Add(img);
			}
			foreach(EpubChapter eChap in book.TableOfContents) {
				var cs=new ContentItem() {Title=eChap.Title?.Trim()};
				AddChapters(cs,eChap);
				ContentList.Add(cs);
			}
			IsCompleted=true;
		}

		/// <summary>
		/// Copies sub-chapter titles recursively, keeping their order and depth.
		/// </summary>
		internal static void AddChapters(ContentItem parent,EpubChapter eChapter) {
			if(eChapter.SubChapters.Count==0) return;
			foreach(EpubChapter eChap in eChapter.SubChapters) {
				var cs=new ContentItem() {Title=eChap.Title?.Trim()};
				AddChapters(cs,eChap);
				parent.Items.Add(cs);
			}
		}
	}

}

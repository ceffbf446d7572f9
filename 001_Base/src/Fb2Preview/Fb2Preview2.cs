/*
 * Builds an FB2 book preview from the given stream or from one opened by a file record. Load
 * errors go to status and Anno, and the finally block marks the preview complete on every path.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Base;

namespace Fb2Preview {
   internal class Fb2Preview2:PreviewBase {
		public Fb2Preview2(ref string p,Stream s=null) {
			try {
				filePath=p;
				if(s==null) {
					FileRec re=new FileRec(p,RecOpt.preview|RecOpt.trynested);
					s=re.previewStream;
					if(s==null) {
						 status=LOADSTATUS.file_not_found;
						 return;
					}
				}
				Fb2BookInfo Fb2=new Fb2BookInfo(s);
				string err=Fb2.Load();
				if(err!=null) {
					status=LOADSTATUS.load_error;
					Anno=err;
				}
				else {
					Images=new List<ImageInfo>(Fb2.imageList);
					Anno=Fb2.Annotation;
					IsAnnoHtml=Fb2.IsAnnoHtml;
					ContentList=Fb2.ContentItems;
				}
				s.Dispose();
				return;
			} catch (Exception e) {
				s?.Dispose();
				// The exception text also goes back to the caller through p.
				p=Anno=""+e;
				status=LOADSTATUS.load_error;
			} finally {
				IsCompleted=true;
			}
		}
   }
}

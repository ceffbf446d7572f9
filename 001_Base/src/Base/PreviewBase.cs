/*
 * Common state for a book preview: annotation, images, table of contents and load status, which
 * derived constructors fill before setting IsCompleted. initImages then decodes the images one at
 * a time in the background, and Dispose stops that work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Base {
	public class PreviewBase:IDisposable,INotifyPropertyChanged {
		string _Anno;
		List<ImageInfo> li=new List<ImageInfo>();
		public string Anno { get { return _Anno; } set { _Anno=value; OnChange("Anno"); } }

		public List<ImageInfo> Images { get { return li; } set { li=value; } }
		List<ContentItem> cli=new List<ContentItem>();
		public List<ContentItem> ContentList { get { return cli; } set { cli=value; } }
		public bool IsCompleted { get; set; }
		public bool IsAnnoHtml { get; set; }
		public LOADSTATUS status { get; set; }
		public string filePath { get; set; }
		bool fDispose=false;

		/// <summary>
		/// Setting IsCompleted releases a pending wait in initImages, and fDispose makes its loop
		/// return before the next image.
		/// </summary>
		public void Dispose() {
			IsCompleted=fDispose=true;
			Images=null;
			Anno=null;
			ContentList=null;
		}

		/// <summary>
		/// Polls every 16 ms until IsCompleted, then decodes each image through the dispatcher; any
		/// exception ends the task silently.
		/// </summary>
		public Task initImages(Dispatcher context) {
			return Task.Factory.StartNew(() => {
				try {
				while(!IsCompleted) { Thread.Sleep(16); };
				foreach(ImageInfo info in Images) {
					if(fDispose) return;
					info.LoadBitmap(context);
					Sleep(context);
				}
				} catch{};
			});
		}

		public virtual event PropertyChangedEventHandler PropertyChanged;
		void OnChange(string pName) {
			if(PropertyChanged!=null) PropertyChanged(this,new PropertyChangedEventArgs(pName));
		}
		/// <summary>
		/// Queues back_exit at Background priority on the dispatcher and pushes a nested frame that
		/// runs until that callback clears Continue.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]

		void Sleep(Dispatcher context) {
			try {
				DispatcherFrame frame=new DispatcherFrame();
				context.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(back_exit),frame);
				Dispatcher.PushFrame(frame); 
			} catch(Exception){};
		}

		private Object back_exit(object frame) {
			((DispatcherFrame)frame).Continue=false;
			return null;
		}
   }
}

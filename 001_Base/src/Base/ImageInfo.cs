/*
 * Holds one image's encoded bytes until they are decoded once into a BitmapImage, either on the
 * calling thread or through a dispatcher. It raises change notifications so bound views update
 * when the bitmap or the zoom label changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Resources;
using System.IO;

namespace Base {
	public class ImageInfo:INotifyPropertyChanged {
		public int Index { get; set; }
		public string Text { get; set; }
		public string Extension { get; set; }
		public BitmapImage BmpImage { get { return imageLoaded;} set {imageLoaded=value;OnChange("BmpImage");} }
		public bool IsOk { get; set; }
		public bool IsLoaded { get; set; }

		/// <summary>
		/// Only a non-empty byte array marks the image usable; the parameterless constructor leaves
		/// IsOk false.
		/// </summary>
		public ImageInfo(byte[] bytes) {
			if(bytes!=null && bytes.Length>0) {
				imageBytes=bytes;
				IsOk=true;
			} 
		}
		public ImageInfo() {
		}
		byte[] imageBytes;
		BitmapImage imageLoaded;

		/// <summary>
		/// Decodes on the calling thread. A failed or zero-sized decode leaves BmpImage untouched,
		/// but IsLoaded is set and the bytes are dropped either way, so it never retries.
		/// </summary>
		public void LoadSync() {
			if(IsLoaded) return;
			BitmapImage image=null;
			MemoryStream stream=new MemoryStream(imageBytes);
			stream.Seek(0L, SeekOrigin.Begin);
			try {
				image=new BitmapImage();
				image.BeginInit();
				image.CacheOption=BitmapCacheOption.OnLoad;
				image.UriSource=null;
				image.StreamSource=stream;
				image.EndInit();
				if(image.Width==0 || image.Height==0) throw new Exception("сбой при загрузке изображения.");
			}
			catch (Exception) {
				image=null;
			}
			stream.Dispose();
			imageBytes=null;
			if(image!=null) BmpImage=image;
			IsLoaded=true;
		}
		/// <summary>
		/// Runs the decode synchronously on the dispatcher's thread. Returns the exception text,
		/// null on success, or an empty string if the image is already loaded.
		/// </summary>
		public string LoadBitmap(System.Windows.Threading.Dispatcher context) {
			if(IsLoaded) return "";
			string errString=null;
			BitmapImage image=null;
			MemoryStream stream=new MemoryStream(imageBytes);
			stream.Seek(0L, SeekOrigin.Begin);
			context.Invoke( new Action(delegate() {
				try {
					image=new BitmapImage();
					image.BeginInit();
					image.CreateOptions=BitmapCreateOptions.None;
					image.CacheOption=BitmapCacheOption.OnLoad;
					image.UriSource=null;
					image.StreamSource=stream;
					image.EndInit();
					if(image.Width==0 || image.Height==0) throw new Exception("ошибка загрузки изображения.");
				}
				catch (Exception e) {
					errString=""+e;
					image=null;
				}
			}));
			stream.Dispose();
			BmpImage=image;
			IsLoaded=true;
			return	errString;
		}
		public string Zoom { get; set; }

		/// <summary>
		/// Zoom is dpizoom times wid divided by the pixel width, rounded: dpizoom 100, wid 400 and
		/// width 800 give " (50%)".
		/// </summary>
		public void resize(double wid,double dpizoom) {
			double zoom=Math.Round((dpizoom/1.0*wid) / BmpImage.Width);
			Zoom=" ("+zoom+"%)";
			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("Zoom"));
		}
		public event PropertyChangedEventHandler PropertyChanged;
		void OnChange(string pName) {
			if(PropertyChanged!=null) PropertyChanged(this,new PropertyChangedEventArgs(pName));
		}
	}
}

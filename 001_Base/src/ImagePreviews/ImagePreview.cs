using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ImagePreviews
{
    class ImagePreview : PreviewBase
    {
        /// <summary>
        /// Reads the image from the given stream when one is passed, otherwise from filename; any
        /// read failure or empty data ends with load_error and no Images list.
        /// </summary>
        public ImagePreview(string filename, Stream stream = null)
        {
            filePath = filename;

            byte[] file_data = null;
            //从文件路径读写或者从流读取
            if (stream == null)
            {
                try
                {
                    // Read errors are swallowed here and turn into the load_error status below.
                    file_data = File.ReadAllBytes(filename);
                }
                catch { file_data = null; }
            }
            else
            {
                file_data = AppUtilities.copyFromStream(stream).ToArray();
            }

            if (file_data == null || file_data.Length == 0)
            {
                status = LOADSTATUS.load_error;
                return;
            }

            Images = new List<ImageInfo>();

            var image = new ImageInfo(file_data);
            image.Text = AppUtilities.GetFileName(AppUtilities.GetFileName(filename));
            image.LoadSync();

            // Anno starts as the file name, and the size, DPI and format lines are appended after
            // it.
            Anno = image.Text;

            //获取尺寸、dpi、pixel format
            if (image.BmpImage != null)
            {
                try
                {
                    // The main window's device transform gives the screen DPI; without a source it
                    // stays at 96. The listed size below does not depend on it.
                    var source = PresentationSource.FromVisual(Application.Current.MainWindow);
                    double x = 96, y = 96;
                    if (source != null)
                    {
                        x = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                        y = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                    }

                    // Width in pixels is the DIP width scaled by image DPI over the 96 DPI of a DIP,
                    // whatever the screen's DPI, e.g. 480 DIP at 144 DPI gives 720.
                    var sizeText = "Ш х В\t = " + ((int)Math.Round(image.BmpImage.Width * (Math.Round(image.BmpImage.DpiX) / 96.0))).ToString();
                    sizeText += " x " + ((int)Math.Round(image.BmpImage.Height * (Math.Round(image.BmpImage.DpiY) / 96.0))).ToString();
                    Anno += "\r\n" + sizeText;

                    var dpiText = "Dpi\t = " + ((int)Math.Round(image.BmpImage.DpiX)).ToString();
                    Anno += "\r\n" + dpiText;

                    var formatText = "Format\t = " + image.BmpImage.Format.ToString();
                    Anno += "\r\n" + formatText;
                }
                catch { }
            }

            // An image that failed to decode is left out, so Images may be empty while IsCompleted
            // is still true.
            if (image.IsOk)
                Images.Add(image);

            IsCompleted = true;
        }
    }
}

/*
 * Event arguments that carry three column widths: image, annotation and content. Each is set in
 * the constructor and can be changed afterwards through its property.
 */
using System;

namespace Base
{
    public class ColumnSizeArgs : EventArgs
    {
        private double _imageWidth;
        private double _annoWidth;
        private double _contentWidth;
        public ColumnSizeArgs(double img,double anno,double content)
        {
            ImageWidth = img;
            AnnoWidth = anno;
            ContentWidth = content;
        }

        public double ImageWidth { get { return _imageWidth; } set { _imageWidth = value; } }
        public double AnnoWidth { get { return _annoWidth; } set { _annoWidth = value; } }
        public double ContentWidth { get { return _contentWidth; } set { _contentWidth = value; } }
    }
}

/*
 * A font entry that stands for the default font. Its header shows the default family once Family
 * is set, and its size starts at 2.
 */
using System.Windows;
using System.Windows.Media;

namespace DefaultFontModels
{
    class DefaultFontItem: FontModels.FontItem
    {
        public override System.Windows.Media.FontFamily Family
        {
            get { return base.Family; }
            set {
                // The base setter sets Header to the family name, so this header must be set
                // afterwards to replace it.
                base.Family = value;
                Header = "(по умолчанию: " + Family.ToString() + " )";
            }
        }
        public DefaultFontItem() {
            Header = "( по умолчанию )";
            Size = 2d;
        }
    }
}

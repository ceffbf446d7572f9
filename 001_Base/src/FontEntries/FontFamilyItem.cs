/*
 * A font menu entry that ignores null or blank families and, on each family it accepts, invokes
 * its execute action with itself.
 */
using FontModels;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

#pragma warning disable CS0108
namespace FontEntries {
    class FontFamilyItem : FontModels.FontItem {
        public override FontFamily Family
        {
            get
            {
                return base.Family;
            }
            set
            {
                // A null family, or one whose Source is empty or whitespace, leaves the current
                // family as it was and runs no action.
                if (value == null || string.IsNullOrWhiteSpace(value.Source)) return;
                base.Family = value;
                GetExecuteAction()?.Invoke(this);
            }
        }
        public FontFamilyItem() {
            this.IsVisible = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Size is set first; if building the family throws, the header shows the source after a
        /// not-found prefix.
        /// </summary>
        public FontFamilyItem(string source) {
            this.Size = 2;
            try {
                this.Family = new FontFamily(source);
            } catch {
                this.Header = "(not found) -" + source;
            }
        }
    }
}
#pragma warning restore CS0108

/*
 * A menu entry that opens a font dialog over the reader's window with a font preselected, and
 * passes the chosen family to a callback when the dialog is confirmed. Before Execute runs, the
 * builder gives it the current and fallback items, the callback and the reader. The dialog starts
 * from the current item's family, or from the fallback item's family when that is null.
 */
using Base;
using FontModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#pragma warning disable CS0108
namespace FontDialogMenu {
    class FontDialogMenuItem : FontModels.FontItem {
        /// <summary>
        /// The item whose family the dialog normally starts from.
        /// </summary>
        FontModels.FontItem currentFontItem;
        /// <summary>
        /// Used only when the current item's family is null.
        /// </summary>
        FontModels.FontItem fallbackFontItem;
        System.Action<System.Windows.Media.FontFamily> fontChangedCallback;
        System.Windows.Controls.FlowDocumentReader flowReader;

        public FontModels.FontItem GetCurrentFontItem() {
            return this.currentFontItem;
        }

        public void SetCurrentFontItem(FontModels.FontItem item)
        {
            this.currentFontItem = item;
        }

        public FontModels.FontItem GetFallbackFontItem()
        {
            return this.fallbackFontItem;
        }

        public void SetFallbackFontItem(FontModels.FontItem item)
        {
            this.fallbackFontItem = item;
        }

        public virtual System.Action<System.Windows.Media.FontFamily> GetFontChangedCallback()
        {
            return this.fontChangedCallback;
        }

        public virtual void SetFontChangedCallback(System.Action<System.Windows.Media.FontFamily> callback)
        {
            this.fontChangedCallback = callback;
        }

        public FlowDocumentReader reader
        {
            get
            {
                return flowReader;
            }
            set
            {
                flowReader = value;
            }
        }

        public FontDialogMenuItem()
        {
            this.Header = "Выбрать...";
            this.IsVisible = System.Windows.Visibility.Visible;
        }

        public override void Execute(object a)
        {
            FontDialog fontDialog = new FontDialog();
            ((System.Windows.Window)fontDialog).Owner = AppUtilities.FindVisualParent<Window>(reader);
            fontDialog.setCurrentFont = this.GetCurrentFontItem().Family ?? this.GetFallbackFontItem().Family;
            fontDialog.extReader = reader;
            // ShowDialog returns a nullable bool and .Value reads it directly, so the callback
            // runs only when the result is true.
            if (fontDialog.ShowDialog().Value)
            {
                // The callback is invoked without a null check, so it has to be set before Execute
                // runs.
                GetFontChangedCallback()(fontDialog.setCurrentFont);
            }
        }
    }
}
#pragma warning restore CS0108

/*
 * Keeps the list of font choices and the chosen one, saved by display name under the config key
 * epub\\font. The constructor adds a default entry and the system message font, then each listed
 * family that is installed, and finally selects the saved entry. Every entry's IsSelected change
 * goes to one handler, which saves the new name, clears the other entries and raises shemaChanged.
 */
namespace Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Ionic.Zip;
    using PackUriHelper = System.IO.Packaging.PackUriHelper;

    public class FontShemes : List<FontShema>
    {
        private ConfigFile cf;

        public FontShema current
        {
            get
            {
                // Returns the entry whose DisplayName matches the saved name, or the first entry
                // (the default) when nothing matches or nothing was saved.
                var n = this.cf.GetString("epub\\font");
                var c = this.FirstOrDefault(f => f.DisplayName == n);
                if (c != null)
                {
                    return c;
                }

                return this[0];
            }
        }

        // Событие изменения схемы шрифта
        public Action<FontShema> shemaChanged { get; set; }
        public FontShemes(ConfigFile cf)
        {
            this.cf = cf;
            var fs = new FontShema("(по умолчанию)", "default");
            fs.PropertyChanged += this.FontShemaPropertyChanged;
            this.Add(fs);
            fs = new FontShema("Windows", System.Windows.SystemFonts.MessageFontFamily.ToString());
            fs.PropertyChanged += this.FontShemaPropertyChanged;
            this.Add(fs);
            this.addFontFamily(null, "Tahoma");
            this.addFontFamily(null, "Arial");
            this.addFontFamily(null, "Georgia");
            this.addFontFamily(null, "Times New Roman");
            this.addFontFamily(null, "Segoe UI");
            this.addFontFamily(null, "Verdana");
            this.addFontFamily(null, "Lucida Console");
            this.addFontFamily(null, "Courier New");
            this.addFontFamily(null, "Consolas");
            var ns = this.cf.GetString("epub\\font");
            var fss = this.FirstOrDefault(f => f.DisplayName == ns);
            if (fss != null)
            {
                fss.IsSelected = true;
            }
            else
            {
                this[0].IsSelected = true;
            }
        }

        private void FontShemaPropertyChanged(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSelected")
            {
                return;
            }

            var fss = sender as FontShema;
            var ns = this.cf.GetString("epub\\font");
            // The entry holding the saved name is set back to selected, so it cannot be cleared
            // directly; the choice moves only when another entry is selected.
            if (fss.DisplayName == ns)
            {
                fss.IsSelected = true;
            }
            else if (fss.IsSelected)
            {
                // Saving comes before clearing because a cleared entry can come back into this
                // handler, and if the old name were still saved it would be selected again.
                // Example: Arial is saved and Tahoma is selected, so Tahoma is saved first, and
                // then clearing Arial finds no match and changes nothing.
                this.cf.SetData("epub\\font", fss.DisplayName);
                this.ForEach(cs => { if (cs != fss) cs.IsSelected = false; });
                this.shemaChanged?.Invoke(fss);
            }
        }

        private void addFontFamily(string n, string v)
        {
            // Families that are not installed are skipped, so the list shows only fonts the system
            // has.
            var ff = System.Windows.Media.Fonts.SystemFontFamilies.FirstOrDefault(f => f.ToString() == v);
            if (ff == null)
            {
                return;
            }

            // Skips a name that another entry already has as its fontName, such as the system
            // message font.
            if (this.FirstOrDefault(f => f.fontName == v) != null)
            {
                return;
            }

            var fs = new FontShema(n, v);
            fs.PropertyChanged += this.FontShemaPropertyChanged;
            this.Add(fs);
        }
    }

}

/*
 * Builds the font menu for a reader in this order: a default item taken from the document's font,
 * a separator, the dialog entry, and a custom item. Both selectable items report through
 * OnFontItemExecuted, which forwards the choice to the font-changed callback, moves the check mark
 * and stores the choice in the config. The dialog entry writes its pick into the custom item, and
 * the custom item's Family setter then runs that same handler. GetInitialFontFamily reads the
 * stored choice back to check the matching item.
 */
using Base;
using DefaultFontModels;
using FontModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

#pragma warning disable CS0108
namespace FontSettings {
    class FontMenuBuilder {
        System.Collections.ObjectModel.ObservableCollection<Object> items;
        FontEntries.FontFamilyItem customFontItem;
        DefaultFontModels.DefaultFontItem fontGroup;
        System.Action<System.Windows.Media.FontFamily> fontChangedCallback;
        Base.ConfigFile config;
        public ObservableCollection<Object> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        FontEntries.FontFamilyItem GetCustomFontItem()
        {
            return customFontItem;
        }

        void SetCustomFontItem(FontEntries.FontFamilyItem item)
        {
            customFontItem = item;
        }

        public DefaultFontItem GetFontGroup()
        {
            return fontGroup;
        }

        public void SetFontGroup(DefaultFontItem item)
        {
            fontGroup = item;
        }

        public System.Action<System.Windows.Media.FontFamily> GetFontChangedCallback()
        {
            return fontChangedCallback;
        }

        public void SetFontChangedCallback(System.Action<System.Windows.Media.FontFamily> callback)
        {
            fontChangedCallback = callback;
        }

        Base.ConfigFile GetConfig()
        {
            return config;
        }

        void SetConfig(Base.ConfigFile configFile)
        {
            config = configFile;
        }

        public FontMenuBuilder(FlowDocumentReader rdr, Base.ConfigFile ini) {
            this.SetConfig(ini);
            Items = new ObservableCollection<object>();
            this.SetFontGroup(new DefaultFontItem());
            this.GetFontGroup().Family = rdr.Document.FontFamily;
            this.GetFontGroup().SetExecuteAction(new Action<FontItem>(OnFontItemExecuted));
            this.SetCustomFontItem(new FontEntries.FontFamilyItem());
            this.GetCustomFontItem().Size = 2;
            // A missing or empty stored name falls back to Arial; if constructing the family
            // throws, Tahoma is used.
            var name = this.GetConfig().GetString("fb2\\font\\custom");
            if (string.IsNullOrEmpty(name)) name = "Arial";
            try {
                this.GetCustomFontItem().Family = new FontFamily(name);
            } catch {
                this.GetCustomFontItem().Family = new FontFamily("Tahoma");
            }
            this.GetCustomFontItem().SetExecuteAction(new Action<FontItem>(OnFontItemExecuted));
            FontDialogMenu.FontDialogMenuItem chooseItem = new FontDialogMenu.FontDialogMenuItem();
            // Picks from the dialog go through SetCustomFamily, so they land on the custom item
            // instead of going straight to the callback.
            chooseItem.SetFontChangedCallback(new Action<FontFamily>(SetCustomFamily));
            chooseItem.SetCurrentFontItem(this.GetCustomFontItem());
            // If the custom item has no family, the dialog starts from the document's own font
            // instead.
            chooseItem.SetFallbackFontItem(this.GetFontGroup());
            chooseItem.reader = rdr;
            Items.Add(this.GetFontGroup());
            Items.Add(new Separator());
            Items.Add(chooseItem);
            Items.Add(this.GetCustomFontItem());
        }

        void SetCustomFamily(FontFamily family)
        {
            this.GetCustomFontItem().Family = family;
        }

        void OnFontItemExecuted(FontModels.FontItem item)
        {
            // The default item sends null instead of its family; any other item sends its family.
            if (item == this.GetFontGroup()) this.GetFontChangedCallback()?.Invoke(null);
            else this.GetFontChangedCallback()?.Invoke(item.Family);
            // Unchecks every FontItem in Items, skipping the separator, so only the executed item
            // ends up checked.
            foreach (var entry in Items)
            {
                if (entry is FontItem min)
                {
                    min.IsChecked = false;
                }
            }
            item.IsChecked = true;
            // The custom item stores both its family name and the "custom" marker, the default
            // item stores "default", and any other item would store its family source as the
            // checked value.
            if (item == this.GetCustomFontItem())
            {
                this.GetConfig().SetData("fb2\\font\\custom", item.Family.Source);
                this.GetConfig().SetData("fb2\\font\\checked", "custom");
            }
            else if (item == this.GetFontGroup())
            {
                this.GetConfig().SetData("fb2\\font\\checked", "default");
            }
            else
            {
                this.GetConfig().SetData("fb2\\font\\checked", item.Family.Source);
            }
        }
        public FontFamily GetInitialFontFamily() {
            // Only "default" and "custom" are recognized. Any other stored value, including null
            // or a family name, is replaced with "default" on the next pass of the loop; for
            // example, a stored "Tahoma" checks the default item and returns null.
            var font = this.GetConfig().GetString("fb2\\font\\checked");
            while (true)
            {
                switch (font)
                {
                    case "default":
                        this.GetFontGroup().IsChecked = true;
                        return null;
                    case "custom":
                        this.GetCustomFontItem().IsChecked = true;
                        return this.GetCustomFontItem().Family;
                    default:
                        font = "default";
                        break;
                }
            }
        }
    }
}
#pragma warning restore CS0108

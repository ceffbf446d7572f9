/*
 * A colour scheme that WPF can bind to, holding a background and foreground brush, an index and an
 * optional caption. Schemes form a tree through Items and Parent. Brushes come from the
 * constructor, from 24-bit RGB integers in init, or from colour strings in readFromString. Brush
 * and IsChecked changes raise PropertyChanged. Checking a node also sets the same state on every
 * ancestor, and findconfigName searches the tree for a node by configName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;

namespace Base
{
    public class colorScheme : INotifyPropertyChanged
    {
        private string configName_v;
        public List<colorScheme> Items { get; set; }= new List<colorScheme>();

        private int index_v;
        private Boolean Ischecked_v;
        private Brush foreground_v;
        private Brush background_v;
        public String caption { get;  set; }
        public colorScheme(int idx, Brush bkg, Brush frg) {
            index = idx;
            background = bkg;
            foreground = frg;
        }
        public colorScheme(int idx, int bkg, int frg)
        {
            init(idx, bkg, frg);
        }
        public colorScheme()
        {
        }
        private void init(int a, int b, int c)
        {
            index = a;
            // X6 gives six hex digits, so b = 0xFF0000 becomes "#FF0000", which parses as opaque
            // red. With no alpha digits the colour is fully opaque.
            background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + b.ToString("X6")));
            foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + c.ToString("X6")));
        }
        /// <summary>
        /// When no caption is set, the display name is a fixed label followed by the index.
        /// </summary>
        public String Name { get { if (caption == null) return "цветовая схема " + index.ToString(); else return caption; } }
        /// <summary>
        /// Default schemes report null. Others report the value that was set, or else the index as
        /// text, so index 3 with nothing set gives "3".
        /// </summary>
        public String configName { get { if (IsDefault) return null; else return configName_v ?? index.ToString(); } set { configName_v = value; } }
        public int index { get { return index_v; } set { index_v = value; } }
        /// <summary>
        /// The parent is updated before this node raises its own event. Each ancestor does the
        /// same, so the value climbs to the root, and unchecking a child unchecks all its
        /// ancestors.
        /// </summary>
        public Boolean IsChecked { get { return Ischecked_v; } set { Ischecked_v = value; if (Parent != null) Parent.IsChecked = value; NotifyPropertyChanged("IsChecked"); } }

        public Brush foreground { get { return foreground_v; } set { foreground_v = value; NotifyPropertyChanged("foreground"); } }
        public Brush background { get { return background_v; } set { background_v = value; NotifyPropertyChanged("background"); } }
        public Boolean IsDefault { get; set; }
        public Boolean IsAction { get; set; }
        public Boolean HasIcon { get; set; }

        public colorScheme Parent { get; set; }
        public colorScheme findconfigName(string name)
        {
            // A pre-order search: this node is checked before its children, and the children are
            // searched in list order.
            if (configName == name)
                return this;
            // Returns the matching descendant itself, found through the first child whose subtree
            // holds it.
            return  Items.Cast<colorScheme>().Select(item => item.findconfigName(name)).FirstOrDefault(found => found != null);
        }
        public void readFromString(string bkg, string frg) {
            // Both strings are parsed before anything is assigned, so one bad string leaves both
            // brushes unchanged. Any failure is swallowed.
            try {
                Color b = (Color)ColorConverter.ConvertFromString(bkg);
                Color f = (Color)ColorConverter.ConvertFromString(frg);
                if (b.Equals(f)) //по крайней мере одно из условий - если цвета заданы неправильно или одинаковы - то не менять дефолтные; иначе - поменять по умолчанию
                    return;
                background = new SolidColorBrush(b);
                foreground = new SolidColorBrush(f);
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

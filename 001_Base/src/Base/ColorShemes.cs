/*
 * Builds a fixed list of color schemes and keeps one selected, matching the index stored under the
 * epub\\colors config key. The first scheme takes its colors from an HTML document when one is
 * given. Every scheme's PropertyChanged goes to one handler, which saves a new selection, clears
 * the other schemes and calls shemaChanged. A config must be supplied, because current, the
 * constructor and the handler all read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using mshtml;

namespace Base
{
	public class ColorShemes : List<ColorShema>
	{
		private ConfigFile _ConfigFile;
		ConfigFile cfg { get => _ConfigFile; set => _ConfigFile = value; }

		public ColorShema current {
			get { 
				// A stored index outside the list makes the indexer throw, and the catch leaves
				// the first scheme as the result.
				ColorShema col = this[0];
				var i = this.cfg.GetInt("epub\\colors", 0);
				try { 
					col = this[i];
				} catch {}					
				return col; } }

		Action<ColorShema> _shemaChanged;
		public Action<ColorShema> shemaChanged { get => this._shemaChanged; set => this._shemaChanged = value; }

		public ColorShemes(HTMLDocument doc, Base.ConfigFile cf):base()
		{
			Color tw=Colors.Black;
			Color th=Colors.White;
			this.cfg = cf;
			if (doc != null) {
				th = (Color)ColorConverter.ConvertFromString(doc.bgColor);
				tw = (Color)ColorConverter.ConvertFromString(doc.fgColor);
			}
			// Passing Count before Add makes each scheme's index equal its list position, and the
			// stored config value relies on this.
			ColorShema cs=new	ColorShema(th, tw, Count);
			cs.Name = " (по умолчанию) ";
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(System.Windows.SystemColors.WindowColor, Colors.Black,Count);
			cs.Name = "Windows";
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(207, 200, 192),Color.FromRgb(000,000,000), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(221, 221, 221), Color.FromRgb(000, 000, 000), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(224, 218, 196), Color.FromRgb(000, 000, 000), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(000, 000, 000), Color.FromRgb(208, 208, 192), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(000, 000, 000), Color.FromRgb(240, 240, 000), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(000, 000, 000), Color.FromRgb(145, 206, 060), Count); // зелёное поле
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(000, 000, 000), Color.FromRgb(187, 217, 224), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			cs = new ColorShema(Color.FromRgb(000, 000, 000), Color.FromRgb(235, 206, 045), Count);
			cs.PropertyChanged += PropertyChanged;
			Add(cs);
			var i = cfg.GetInt("epub\\colors", 0);
			try {
				// The handler finds that this scheme is already the stored one and returns early,
				// so shemaChanged is not raised at startup.
				this[i].IsSelected = true;
			} catch {	}
		}

		private void PropertyChanged(object a, PropertyChangedEventArgs b) {
			if (b.PropertyName != "IsSelected")
				return;
			ColorShema cs=a as ColorShema;
			var i = cfg.GetInt("epub\\colors", 0);
			// If the stored scheme is cleared, it is selected again, so it cannot be left
			// unselected by itself.
			if (cs.index == i) {
				cs.IsSelected = true;
				return;
			}
			if (cs.IsSelected) {
				cfg.SetData("epub\\colors", cs.index);
				// Each deselection raises PropertyChanged again and comes back into this handler.
				this.ForEach((cs2)=> { if(cs2!=cs)cs2.IsSelected=false; });
				shemaChanged?.Invoke(cs);
			}
		}
	}
}

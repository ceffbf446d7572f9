/*
 * Holds one font choice: an optional display name over a font family name, and a selection flag
 * that raises PropertyChanged only when its value actually changes. When no name is given,
 * DisplayName shows the family name instead.
 */
using System.ComponentModel;

namespace Base
{
	public class FontShema : INotifyPropertyChanged
	{
		string _Name;
		public string Name { get => this._Name; set => this._Name = value; }

		public string DisplayName { 
			get {
				if (Name == null)
					return fontName;
				else return Name;
			} 
		}

		string _fontName;
		public string fontName { get => this._fontName; set => this._fontName = value; }

		private bool _IsSelected = false;
		public bool IsSelected {
			get => this._IsSelected; set {
				if (this._IsSelected == value)
					return;
				this._IsSelected = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public FontShema(string name, string fontname) {
			Name = name;
			fontName = fontname;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}

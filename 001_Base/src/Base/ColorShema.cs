/*
 * Describes one selectable color scheme: a background and foreground brush, its list position, an
 * optional name, and a selection flag that raises PropertyChanged so an owning list can react. The
 * two color strings turn the brushes into six-digit hex text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using mshtml;

namespace Base
{
	public class ColorShema : INotifyPropertyChanged
	{
		private string _Name;

		public string Name { get => _Name; set => _Name = value; }

		public string DisplayName {
			get {
				// An unnamed scheme falls back to a label built from its position.
				if (Name == null)
					return $"цветовая схема {index}";
				else
					return Name;
			}
		}


		private int _index;
		public int index { get => _index; set => _index = value; }

		private SolidColorBrush _foreground;
		     
		public SolidColorBrush foreground { get => this._foreground; set => this._foreground = value; }

		private SolidColorBrush _background;

		public SolidColorBrush background { get => this._background; set => this._background = value; }

		public string bkgColor {
			get { return StringDo(background, Brushes.White); }
		}
		public string foreColor {
			get { return StringDo(foreground, Brushes.Black); }
		}
		private bool _IsSelected=false;
		/// <summary>
		/// The event is raised only on an actual change, so handlers that set this flag again do
		/// not loop.
		/// </summary>
		public bool IsSelected { get => this._IsSelected; set {
				if (this._IsSelected == value)
					return;
				this._IsSelected = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected")); } }

		public ColorShema(Color bkg, Color frg, int idx)
		{
			this.background =new SolidColorBrush(bkg);
			this.foreground =new SolidColorBrush(frg);
			this.index=idx;
		}

		string StringDo(Brush br, SolidColorBrush solidColorBrush)
		{
			var a = br as SolidColorBrush;
			if (a == null)
				a = solidColorBrush;
			// Color.ToString gives #AARRGGBB, and removing two characters after the # drops the
			// alpha, so #FFCFC8C0 becomes #CFC8C0. A null or non-solid brush uses the supplied
			// default.
			return a.Color.ToString().Remove(1, 2);
		}

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

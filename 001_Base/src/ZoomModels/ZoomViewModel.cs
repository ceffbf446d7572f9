using Base;
using ChooseItems;
using Microsoft.Win32;
using PercentModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZoomModels
{
	class ZoomViewModel : INotifyPropertyChanged
	{
		public ObservableCollection<object> Items { get; set; }

		Action<double> OnZoomChanged = null;
		public Action<double> GetZoomChanged()
		{
			return OnZoomChanged;
		}
		public void SetZoomChanged(Action<double> value)
		{
			OnZoomChanged = value;
		}

		Dispatcher MyFormDispatcher = null;
		public Dispatcher GetDispatcher()
		{
			return MyFormDispatcher;
		}
		public void SetDispatcher(Dispatcher value)
		{
			MyFormDispatcher = value;
		}

		FlowDocumentReader MyReader = null;
		public FlowDocumentReader GetFlowReader()
		{
			return MyReader;
		}
		public void SetFlowReader(FlowDocumentReader value)
		{
			MyReader = value;
		}

		PercentValueModel MyUser = null;
		private PercentValueModel User
		{
			get
			{
				return MyUser;
			}
			set
			{
				MyUser = value;
			}
		}

		ConfigFile MyConfig;
		private ConfigFile Data
		{
			get
			{
				return MyConfig;
			}
			set
			{
				MyConfig = value;
			}
		}

		public ZoomViewModel(ConfigFile a)
		{
			Data = a;
			Items = new ObservableCollection<object>();
			// Items ends up with indices 0 to 6 holding 90 to 120, 7 the separator, 8 the custom
			// entry and 9 the user value; Zoom depends on this order.
			List<double> mass = new List<double>() { 90, 95, 100, 105, 110, 115, 120 };
			foreach (var z in mass)
			{
				var i = new PercentValueModel() { Value = z, IsBase = true };
				Items.Add(i);
			}
			Items.Add(new Separator());
			Items.Add(new ZoomCustomItem());
			// A stored user zoom outside 80 to 200 is reset to 100, so a stored 250 becomes 100.
			double Zv = Data.GetDouble("fb2\\userzoom", 100);
			if( Zv<80 || Zv > 200 )
			{
				Zv = 100;
			}
			User = new PercentValueModel() { Value = Zv, IsBase = true, IsUser = true };
			Items.Add(User);

			// double.Equals treats NaN as equal to NaN, so a missing setting becomes 100.
			double v = Data.GetDouble("fb2\\zoom", double.NaN);
            if (v.Equals(double.NaN))
            {
                v = 100;
			}

			// The saved zoom must match an item's value exactly, and the first match wins, so a
			// saved 100 picks the fixed entry even when the user value is also 100. If nothing
			// matches, the second pass with 100 finds the fixed entry.
			for( ; ; )
			{
				this.Selected = Items.FirstOrDefault(i => (i as PercentValueModel) != null && (i as PercentValueModel).Value == v) as PercentValueModel;
					if( null != this.Selected )
				{
					break;
				}
				v = 100;
            }
		}

        PercentValueModel ss;
        public PercentValueModel Selected
        {
            // Every read of Selected also passes the current value to OnZoomChanged.
            get
            {
				if(null != ss)
                {
					OnZoomChanged?.Invoke(ss.Value);
				}
                return ss;
            }
            set
            {
                if (value == null)
                {
                    ss = null;
                    Notify("Selected");
            		return;
				}
				if (value is ZoomCustomItem)
                {
					var dlg = new ZoomWindow();
					Window my_window = Window.GetWindow(GetFlowReader());
					dlg.Owner = my_window;
					dlg.Bkg = GetFlowReader().Background;
					dlg.Frg = GetFlowReader().Foreground;
					dlg.FontName = GetFlowReader().FontFamily.Source.ToString();
					dlg.Zoom = User.Value;
					// On OK the user entry takes the new value, is saved and refreshed, and
					// becomes the selection; on cancel ss keeps the previous item.
					if (dlg.ShowDialog().Value)
					{
						User.Value = dlg.Zoom;
						Data.SetData("fb2\\userzoom", User.Value.ToString());
						User.RaisePropertyChanged("Display");
						User.RaisePropertyChanged("Value");
						ss = User;
					}
					// Setting null and then the kept item makes SetField see a change, so the
					// selection notifies again, the zoom is saved and the callback fires; after
					// 130 is chosen in the dialog, fb2\\zoom becomes 130.
					GetDispatcher().Invoke(new Action(() => { PercentValueModel z = ss; Selected = null; Selected = z; }), null);
					return;
                }
				if (SetField(ref ss, value, "Selected"))
                {
					var z = value.Value;
					Data.SetData("fb2\\zoom", z.ToString());
					OnZoomChanged?.Invoke(z);
                }
			}
        }

		/// <summary>
		/// Stepping up from 120 (index 6) skips the separator and the custom entry and lands on the
		/// user value at 9, and stepping down from 9 lands on 6. At the ends, up at 9 or down at 0
		/// keeps the same item.
		/// </summary>
		public void Zoom(bool up)
		{
            var idx = Items.IndexOf(Selected);
			if( up )
            {
                if (idx < Items.Count-1)
                { 
                    idx++;
                }

				if( Items[idx] is Separator)
                {
                    idx++;
				}
				if( Items[idx] is ZoomCustomItem)
                {
                    idx++;
				}
            }
			else
            {
                if (idx > 0)
                {
                    idx--;
                }
				if (Items[idx] is ZoomCustomItem)
				{
					idx--;
				}
				if (Items[idx] is Separator)
                {
                    idx--;
				}
            }
			Selected = Items[idx] as PercentValueModel;
        }

		public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

		void Notify(string info)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}

		public bool SetField<T>(ref T field, T value, string info)
		{
			// An unchanged value returns false without notifying, so Selected neither saves nor
			// calls back.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			if (null != PropertyChanged)
            {
				PropertyChanged(this, new PropertyChangedEventArgs(info));
				return true;
			}
			return false;
		}
	}
}

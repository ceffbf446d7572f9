/*
 * Holds a percentage for display with change notification. Value starts at 100, and Display shows
 * it followed by a percent sign, for example "100 %". Changing Value raises nothing. Assigning
 * Display raises PropertyChanged for "Display" and stores nothing, so a binding refreshes only
 * when Display is assigned after Value changes.
 */
using System.ComponentModel;

#pragma warning disable CS0108
namespace PercentModels
{
    class PercentValueModel : INotifyPropertyChanged
    {
        bool isBase;
        bool isUser;
        double value = 100;

        public bool IsBase
        {
            get
            {
                return isBase;
            }
            set
            {
                isBase = value;
            }
        }

        public bool IsUser
        {
            get
            {
                return isUser;
            }
            set
            {
                isUser = value;
            }
        }

        public double Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public virtual string Display
        {
            get
            {
                return Value.ToString() + " %";
            }
            set
            {
                RaisePropertyChanged("Display");
            }
        }

        public override string ToString()
        {
            return Value.ToString() + " %";
        }

        /// <summary>
        /// The empty delegate keeps the event non-null even when nothing subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
#pragma warning restore CS0108

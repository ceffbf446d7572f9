/*
 * Raises PropertyChanged for one or more property names so that bound views refresh. Subclasses
 * call SetProperty after they change a value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FParser
{
    public class BaseNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// Raises one event for each name, in the order given.
        /// </summary>
        protected void SetProperty(params string[] props)
        {
            foreach (var item in props)
                SetProperty(item);
        }
    }
}

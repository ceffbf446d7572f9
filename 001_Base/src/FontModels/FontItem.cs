/*
 * A font menu entry that is both bindable and usable as a command. Its properties raise change
 * notifications through SetField. Setting Family also sets the entry's visibility and header. The
 * Family and Size setters store the incoming value through SetBaseFamily and SetLastSize, so
 * GetBaseFamily and GetLastSize return the last assigned value unless those setters are called
 * separately. Execute passes the item itself to the stored action.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace FontModels
{
    class FontItem: System.ComponentModel.INotifyPropertyChanged,System.Windows.Input.ICommand
    {
        string Header_v;
        bool IsChecked_v;
        System.Windows.Media.FontFamily Family_v;
        double Size_v;

        public string Header { get { return Header_v; } set { SetField(ref Header_v, value, "Header"); } }
        public bool IsChecked { get { return IsChecked_v; } set { SetField(ref IsChecked_v, value, "IsChecked"); } }

        public virtual System.Windows.Media.FontFamily Family
        {
            get { return Family_v; }
            set {
                SetBaseFamily(value);
                SetField(ref Family_v, value, "Family");
                // A null family hides the entry and clears its header; otherwise the entry is
                // shown with the family name. Listeners therefore receive Family, then IsVisible,
                // then Header.
                if (Family == null) {
                    IsVisible = System.Windows.Visibility.Collapsed;
                    Header = "";
                }
                else {
                    IsVisible = System.Windows.Visibility.Visible;
                    Header = Family.ToString();
                }
            }
        }
        public double Size { get { return Size_v; } set { SetLastSize(value); SetField(ref Size_v, value, "Size"); } }
        double Size_prev;
        System.Windows.Media.FontFamily Family_prev;

        public double GetLastSize() { return Size_prev; }
        public void SetLastSize(double value) { Size_prev = value; }
        public System.Windows.Media.FontFamily GetBaseFamily() { return Family_prev; }
        public void SetBaseFamily(System.Windows.Media.FontFamily value) { Family_prev = value; }

        /// <summary>
        /// Hidden until a family is assigned.
        /// </summary>
        System.Windows.Visibility IsVisible_v = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility IsVisible
        {
            get { return IsVisible_v; }
            set { SetField(ref IsVisible_v, value, "IsVisible"); }
        }

        System.Action<FontItem> executeAction;
        public virtual System.Action<FontItem> GetExecuteAction() { return executeAction; }
        public virtual void SetExecuteAction(System.Action<FontItem> value) { executeAction = value; }

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no subscriber.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };


        /// <summary>
        /// Uses the type's default equality. On a change it stores the value before raising the
        /// event, so handlers see the new value, and returns true. An equal value returns false and
        /// raises nothing.
        /// </summary>
        public bool SetField<T>(ref T oldValue, T newValue, string name)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                oldValue = newValue;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                else return false;
                return true;
            }
            return false;
        }

        #region commandClass
        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested makes WPF re-check CanExecute after input
        /// events; here CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }
        public virtual void Execute(object parameter)
        {
            // The command parameter is ignored. The item passes itself, and nothing happens when
            // no action is set.
            GetExecuteAction()?.Invoke(this);
        }
        #endregion
    }
}

/*
 * Wraps delegates as a WPF ICommand that also carries display data (caption, key, tooltip, icon)
 * for menus or toolbars. Execute and CanExecute forward to the stored delegates; the parameterless
 * overloads are adapted by lambdas that drop the command parameter. CanExecuteChanged is tied to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own input events rather
 * than on calls from this class.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace WelviZa.Cleaner
{

    public class RelayCommand : ICommand, INotifyPropertyChanged
    {
        private Action<object> _execute;
        private Func<object, bool> _canexecute;
        private string cap;
        private string key;
        private string tip;
        private object ico;

        /// <summary>
        /// Caption and Icon raise PropertyChanged so bound UI refreshes; Key and ToolTip do not, so
        /// later changes to them are not pushed to bindings.
        /// </summary>
        public string Caption { get => cap; set { cap = value; SetProperty(nameof(Caption)); } }
        public string Key { get => key; set { key = value; } }
        public string ToolTip { get => tip;
                                 set { tip = value; } }
        public string sToolTip
        {
            get
            {
                // With blank tooltip text, falls back to caption and key on two lines, e.g. Open
                // and Ctrl+O give "Open\r\nCtrl+O".
                if (string.IsNullOrWhiteSpace(ToolTip)) return Caption + "\r\n" + Key;
                else return ToolTip;
            }
        }
        public object Icon
        {
            get => ico;
            set { ico = value; SetProperty(nameof(Icon)); }
        }

        #region constructors
        public RelayCommand()
        {
        }
        public RelayCommand(Action<object> exe, Func<object, bool> can) { _execute = exe; _canexecute = can; }
        public RelayCommand(Action exe, Func<bool> can)
        {
            _execute = (p) => exe();
            _canexecute = (p) => can();
        }
        #endregion

        /// <summary>
        /// No predicate means the command is always enabled; no action makes Execute a no-op.
        /// </summary>
        public virtual bool CanExecute(object param = null) => _canexecute == null ? true : _canexecute(param);
        public virtual void Execute(object param = null) => _execute?.Invoke(param);

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        #region InPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void SetProperty(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

        #endregion

        /// <summary>
        /// Replaces both delegates after construction, which is how an instance built with the
        /// parameterless constructor gets behaviour.
        /// </summary>
        public void setHandlers(Action exe, Func<bool> can)
        {
            _execute = (p) => exe();
            _canexecute = (p) => can();
        }

        public void setHandlers(Action<object> exe, Func<bool> can)
        {
            _execute = (p) => exe(p);
            _canexecute = (p) => can();
        }



    }
}

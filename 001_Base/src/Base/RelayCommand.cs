/*
 * An ICommand that runs delegates given to a constructor or later through setHandlers, and carries
 * display data (caption, key, tooltip, icon) for menus and toolbars. CanExecuteChanged is tied to
 * CommandManager.RequerySuggested, so WPF asks CanExecute again on its own schedule rather than
 * when this class calls. Setting Caption or Icon raises PropertyChanged; setting Key or ToolTip
 * does not.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Base {
    public class RelayCommand : ICommand, INotifyPropertyChanged {
        private Action<object> exec;
        private Func<object, bool> canexec;
        public string Caption { get { return caption; } set { caption = value; SetProperty(nameof(Caption)); } }
        private string caption;
        public string Key { get { return key; } set { key = value; } }
        private string key;
        public string ToolTip { get { return tooltip; } set { tooltip = value; } }
        /// <summary>
        /// Without a tooltip it falls back to caption and key, so Caption "Open" with Key "Ctrl+O"
        /// gives "Open Ctrl+O".
        /// </summary>
        public string sToolTip {
            get {
                if (string.IsNullOrEmpty(ToolTip)) {
                    return $"{Caption} {Key}";
                } else {
                    return ToolTip;
                }
            }
        }
        private string tooltip;
        public object Icon { get { return icon; } set { icon = value; SetProperty(nameof(Icon)); } }
        private object icon;
        public RelayCommand() {
        }
        public RelayCommand(Action<object> exe, Func<object, bool> can) {
            exec = exe;
            canexec = can;
        }
        public RelayCommand(Action exe, Func<bool> can) {
            exec = (param) => { exe(); };
            canexec = (param) => { return can(); };
        }
        public virtual bool CanExecute(object param = null) {
            // With no predicate set the command is always enabled, and Execute with no action does
            // nothing.
            return (canexec == null || canexec(param));
        }
        public virtual void Execute(object param = null) {
            exec?.Invoke(param);
        }
        public void setHandlers(Action exe, Func<bool> can) {
            exec = (param) => { exe(); };
            canexec = (param) => { return can(); };
        }
        /// <summary>
        /// This overload passes the command parameter to the action, but its predicate ignores the
        /// parameter.
        /// </summary>
        public void setHandlers(Action<object> exe, Func<bool> can) {
            exec = (param) => { exe(param); };
            canexec = (param) => { return can(); };
        }
        public event EventHandler CanExecuteChanged {
            add
               => CommandManager.RequerySuggested += value;
            remove
               => CommandManager.RequerySuggested -= value;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void SetProperty(string propName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

}

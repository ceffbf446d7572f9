/*
 * Adapts delegates to ICommand: Execute forwards to the stored action and CanExecute to the stored
 * predicate. A missing predicate counts as true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FParser
{
    public class RelayCommand : ICommand
    {
        private Action<object> Handler;
        private Func<object, bool> CanExecuteHandler;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            Handler = execute;
            CanExecuteHandler = canExecute;
        }

        /// <summary>
        /// In this form the delegates are wrapped so the command parameter is ignored. A null
        /// canExecute means the command can always execute.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            Handler = param => execute();
            CanExecuteHandler = param => canExecute == null || canExecute();
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// on its own triggers and not on a call from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteHandler == null || CanExecuteHandler(parameter);
        }

        public void Execute(object parameter)
        {
            Handler?.Invoke(parameter);
        }
    }
}

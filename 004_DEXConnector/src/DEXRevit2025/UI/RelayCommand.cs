/*
 * Wraps a typed action and an optional predicate as a WPF ICommand, casting the untyped command
 * parameter to T.
 */
using System;
using System.Windows.Input;

namespace RevitConnector.UI
{
    public class RelayCommand<T> : ICommand
    {

        #region Fields

        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        #endregion

        #region Ctors

        public RelayCommand(Action<T> execute)
            : this(execute, null) { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }
        #endregion

        public bool CanExecute(object parameter)
        {
            // Without a predicate, the command is always executable.
            return canExecute == null ? true : canExecute((T)parameter);
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own input events and on RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // Invalidates every command hooked to RequerySuggested, not just this one.
            CommandManager.InvalidateRequerySuggested();
        }


    }
}

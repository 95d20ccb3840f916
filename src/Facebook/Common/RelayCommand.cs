/*
 * Wraps a typed action, plus an optional predicate, as an ICommand that bound controls call with
 * an object parameter. A null parameter becomes default(T); any other parameter is cast to T.
 */
using System;
using System.Windows.Input;

namespace Facebook.Common
{
    public partial class RelayCommand<T> : ICommand
    {
        private Action<T> execute;
        private Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no predicate, the command can always run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public void Execute(object parameter)
        {
            T param = default(T);
            if (parameter != null)
            {
                param = (T)parameter;
            }

            execute(param);
        }

        /// <summary>
        /// Call this after the predicate's inputs change, so bound controls ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
    }
}

namespace Valmebex.MVVM
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command that runs a delegate, enabled while the optional predicate says so.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.m_Execute = execute;
            this.m_CanExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever its command manager suggests a requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return this.m_CanExecute == null || this.m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.m_Execute(parameter);
        }
    }
}

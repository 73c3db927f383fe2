namespace LanleTroAPI.DrawingControl.Commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Команда с делегатами выполнения и проверки. Доступность перепроверяется WPF
    /// (CommandManager.RequerySuggested), так как зависит от выбора и режима "только для чтения"
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary> Создание команды </summary>
        /// <param name="execute">Выполнение</param>
        /// <param name="canExecute">Проверка доступности</param>
        public BaseCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary> Доступность команды могла измениться </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary> Команда доступна </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary> Выполнение команды </summary>
        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }
    }
}

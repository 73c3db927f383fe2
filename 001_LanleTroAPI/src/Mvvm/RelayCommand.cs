using System;
using System.Windows.Input;

namespace LanleTroAPI.Mvvm
{
    /// <summary>Команда, выполняющая указанное действие</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        /// <summary>Команда, выполняющая указанное действие</summary>
        /// <param name="execute">Действие, получающее параметр команды</param>
        public RelayCommand(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <inheritdoc />
        /// <remarks>Команда всегда доступна, поэтому событие не возникает</remarks>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => true;

        /// <inheritdoc />
        public void Execute(object parameter) => _execute(parameter);
    }
}

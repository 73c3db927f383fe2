using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanleTroAPI.Mvvm
{
    /// <summary>Команда, выполняющая асинхронную задачу</summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;

        /// <summary>Команда, выполняющая асинхронную задачу</summary>
        /// <param name="execute">Функция, запускающая задачу</param>
        public AsyncCommand(Func<Task> execute)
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
        public async void Execute(object parameter)
        {
            await _execute();
        }
    }
}

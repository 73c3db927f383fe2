using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace LanleTroAPI.Mvvm
{
    /// <summary>Базовый класс моделей представления: уведомление об изменении свойств</summary>
    public abstract class VmBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Уведомление об изменении свойства</summary>
        /// <param name="propertyName">Имя свойства (по умолчанию - вызывающее свойство)</param>
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

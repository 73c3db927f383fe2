using System;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Проверка и установка всех обновлений: общие файлы, компоненты, обновления функций и новые функции
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Проверка и установка всех обновлений
        /// </summary>
        /// <param name="byClick">Запущено пользователем из меню</param>
        public async void CheckAndUpdateAll(bool byClick)
        {
            throw new NotImplementedException();
        }
    }
}

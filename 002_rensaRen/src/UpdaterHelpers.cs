using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using JetBrains.Annotations;

namespace rensaRen
{
    /// <summary>
    /// Общие состояния и вспомогательные методы модуля автообновления
    /// </summary>
    public static class UpdaterHelpers
    {
        /// <summary>
        /// Отмена всех циклов проверки (TimeCheckers)
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Идет процесс обновления
        /// </summary>
        public static bool IsUpdatingProcess { get; set; }

        /// <summary>
        /// Обновление отложено до закрытия зависимых программ
        /// </summary>
        public static bool UpdateAfterClosing { get; set; }

        /// <summary>
        /// Пользователю показано окно выбора новых функций
        /// </summary>
        public static bool IsAskingUserForInstallNewFunctions { get; set; }

        /// <summary>
        /// Окно с ошибкой html уже было показано
        /// </summary>
        public static bool IsShowedHtmlExceptionMessage { get; set; }

        /// <summary>
        /// Обработка исключения: отправка в статистику и запись в лог
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="sendLog">Сразу отправить лог (для циклов проверки, после которых никто лог не отправит)</param>
        public static void ProcessException(Exception exception, bool sendLog = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Важное обновление: изменилась главная или второстепенная часть версии
        /// </summary>
        /// <param name="remoteVersion">Версия на сервере</param>
        /// <param name="localVersion">Установленная версия</param>
        public static bool IsImportantUpdate(Version remoteVersion, Version localVersion)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыто ли какое-либо окно модуля
        /// </summary>
        public static bool IsAnyWindowOpen()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Подписан ли файл цифровой подписью
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        public static bool IsSigned(string fileName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Установка пакетов mpif (zip-архивы) распаковкой поверх папки программы
        /// </summary>
        /// <param name="files">Файлы пакетов</param>
        /// <param name="deleteFiles">Удалить файлы пакетов после успешной установки</param>
        /// <param name="throwOnError">Не перехватывать ошибку распаковки, а передать ее вызывающему</param>
        /// <param name="destinationDirectory">Папка установки; null - <see cref="UpdaterSettings.CurDir"/></param>
        /// <returns>True - все пакеты распакованы</returns>
        public static Task<bool> InstallMpifNoCatch(
            string[] files, bool deleteFiles, bool throwOnError = false, [CanBeNull] string destinationDirectory = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Перезапуск модуля, если в папке программы лежит более новая версия, чем запущенная
        /// </summary>
        public static void CheckNeedToRestart()
        {
            throw new NotImplementedException();
        }
    }
}

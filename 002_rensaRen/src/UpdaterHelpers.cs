using System;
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
            AppMetrica.SendException(exception, nameof(ProcessException));
            ErrorsLogger.AddExceptionToLog(exception);
            if (sendLog)
                _ = ErrorsLogger.SendLog();
        }

        /// <summary>
        /// Важное обновление: изменилась главная или второстепенная часть версии
        /// </summary>
        /// <param name="remoteVersion">Версия на сервере</param>
        /// <param name="localVersion">Установленная версия</param>
        public static bool IsImportantUpdate(Version remoteVersion, Version localVersion)
        {
            if (remoteVersion.Major != localVersion.Major)
                return remoteVersion.Major > localVersion.Major;
            return remoteVersion.Minor > localVersion.Minor;
        }

        /// <summary>
        /// Открыто ли какое-либо окно модуля
        /// </summary>
        public static bool IsAnyWindowOpen()
        {
            var application = Application.Current;
            if (application == null)
                return false;

            // Окна приложения доступны только из его потока; циклы проверки работают в других потоках
            return application.Dispatcher.Invoke(() => application.Windows.Cast<Window>().Any(w => w.IsVisible));
        }

        /// <summary>
        /// Подписан ли файл цифровой подписью
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        public static bool IsSigned(string fileName)
        {
            try
            {
                // Бросает исключение, если у файла нет подписи Authenticode
                X509Certificate.CreateFromSignedFile(fileName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Установка пакетов mpif (zip-архивы) распаковкой поверх папки программы
        /// </summary>
        /// <param name="files">Файлы пакетов</param>
        /// <param name="deleteFiles">Удалить файлы пакетов после успешной установки</param>
        /// <param name="processException">Обработать исключение распаковки (<see cref="ProcessException"/>);
        /// false - вызывающий сам сообщает об ошибке (UpdateErrors)</param>
        /// <param name="destinationDirectory">Папка установки; null - <see cref="UpdaterSettings.CurDir"/></param>
        /// <returns>True - все пакеты распакованы</returns>
        public static async Task<bool> InstallMpifNoCatch(
            string[] files, bool deleteFiles, bool processException = false, [CanBeNull] string destinationDirectory = null)
        {
            var destination = destinationDirectory ?? UpdaterSettings.CurDir;
            try
            {
                await Task.Run(() =>
                {
                    foreach (var file in files)
                    {
                        using (var archive = ZipFile.OpenRead(file))
                        {
                            archive.ExtractToDirectory(destination, true);
                        }
                    }
                });

                if (deleteFiles)
                {
                    foreach (var file in files)
                        File.Delete(file);
                }

                return true;
            }
            catch (Exception exception)
            {
                if (processException)
                    ProcessException(exception);
                return false;
            }
        }

        /// <summary>
        /// Перезапуск модуля, если в папке программы лежит более новая версия, чем запущенная
        /// </summary>
        public static void CheckNeedToRestart()
        {
            try
            {
                var exeFile = Path.Combine(UpdaterSettings.CurDir, "rensaRen.exe");
                if (!File.Exists(exeFile))
                    return;

                if (AssemblyName.GetAssemblyName(exeFile).Version > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    Process.Start(exeFile);
                    App.NotifyIcon?.Dispose();
                    Application.Current?.Shutdown();
                }
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }
    }
}

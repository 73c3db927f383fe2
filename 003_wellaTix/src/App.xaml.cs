using System.Windows;
using rensaRen;

namespace wellaTix
{
    /// <summary>
    /// Запуск конфигуратора: язык, затем главное окно
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Раздел текстов конфигуратора в языковых файлах
        /// </summary>
        public const string LangItem = "wellaTix";

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // Как при запуске rensaRen: файлы перевода (в папке UpdaterSettings.CurDir). Если их нет - показано сообщение, программа завершается
            if (!Language.Initialize())
            {
                Shutdown();
                return;
            }

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}

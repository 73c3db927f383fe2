using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace rensaRen
{
    /// <summary>
    /// Запуск программы: значок в трее, его меню и фоновые проверки
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Значок в трее (ресурс NotifyIcon из NotifyIconResources.xaml)
        /// </summary>
        public static TaskbarIcon NotifyIcon;
    }
}

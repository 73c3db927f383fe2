/*
 * Runs a tray-only application. After loading translations, startup sets up the tray icon and its
 * menu, handles a pending update notice and an immediate-check flag, then starts the background
 * checkers. The double-click and menu handlers run update checks, open a web page, install package
 * files, or exit. Exit sends the error log, cancels the shared token source and disposes the icon
 * before shutting down. NotifyIcon is a static field assigned during startup, so the handlers rely
 * on startup having completed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using rensaRen.TimeCheckers;
using rensaRen.Updaters;

namespace rensaRen
{
    /// <summary>
    /// Запуск программы: значок в трее, его меню и фоновые проверки
    /// </summary>
    public partial class App : Application
    {
        private const string LangItem = "AutoUpdater";

        /// <summary>
        /// Значок в трее (ресурс NotifyIcon из NotifyIconResources.xaml)
        /// </summary>
        public static TaskbarIcon NotifyIcon;

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // Файлы перевода. Если их нет - показано сообщение, программа завершается
            if (!Language.Initialize())
            {
                Shutdown();
                return;
            }

            // Значок в трее
            NotifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            NotifyIcon.Icon = rensaRen.Properties.Resources.iconOn;
            NotifyIcon.ToolTipText = Language.GetItem(LangItem, "tt5");
            NotifyIcon.TrayMouseDoubleClick += NotifyIcon_OnTrayMouseDoubleClick;

            // Пункты меню
            if (NotifyIcon.ContextMenu is ContextMenu menu)
            {
                // Menu items are matched by Name. Entries that are not MenuItem, or have other
                // names, are left as they are. Each matched item gets a translated header and its
                // click handler.
                foreach (var item in menu.Items)
                {
                    if (!(item is MenuItem mi))
                        continue;
                    switch (mi.Name)
                    {
                        case "MiChangeStory":
                            mi.Header = Language.GetItem(LangItem, "tt1");
                            mi.Click += MiChangeStory_OnClick;
                            break;
                        case "MiInstallFromFile":
                            mi.Header = Language.GetItem(LangItem, "tt2");
                            mi.Click += MiInstallFromFile_OnClick;
                            break;
                        case "MiExit":
                            mi.Header = Language.GetItem(LangItem, "tt3");
                            mi.Click += MiExit_OnClick;
                            break;
                    }
                }
            }

            // Модуль обновлён (файл пишет updHelper)
            var updMsgFile = Path.Combine(UpdaterSettings.CurDir, "updMsg.txt");
            // The notice file is deleted after the balloon is shown, so the message appears on one
            // start only.
            if (File.Exists(updMsgFile))
            {
                NotifyIcon.ShowBalloonTip("LanleTro", Language.GetItem(LangItem, "msg1"), BalloonIcon.Info);
                File.Delete(updMsgFile);
            }

            // После обновления модуля - сразу выполнить проверку обновлений
            using (var rk = Registry.CurrentUser.CreateSubKey(@"LanleTro\AutoUpdater"))
            {
                // The flag is compared as the string "True". It is reset to "False" before the
                // checks run, so an exception thrown by them leaves the flag cleared and the
                // immediate check does not repeat on the next start.
                if (rk?.GetValue("ImmediatelyRunCheck", string.Empty).ToString() == "True")
                {
                    rk.SetValue("ImmediatelyRunCheck", "False");
                    new ModuleUpdate().CheckAndUpdateModule(false);
                    new Updater().CheckAndUpdateAll(false);
                }
            }

            // Фоновые проверки
            new ByTimeUpdatesChecker().StartLoop();
            new UpdateAfterClosingChecker().StartLoop();
            new RunningDependentAppsChecker().StartLoop();
            new UserInfoChecker().StartLoop();
            _ = new NewsChecker().StartLoopAsync();
        }

        /// <summary>
        /// Проверка обновлений по двойному щелчку на значке
        /// </summary>
        private void NotifyIcon_OnTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Double-clicks while an update is in progress are ignored. Otherwise the module check
            // runs first, then the full check, both with true.
            if (UpdaterHelpers.IsUpdatingProcess)
                return;

            new ModuleUpdate().CheckAndUpdateModule(true);
            new Updater().CheckAndUpdateAll(true);
        }

        /// <summary>
        /// История изменений - страница на сайте
        /// </summary>
        private void MiChangeStory_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://lanletro.example/changestory");
        }

        /// <summary>
        /// Установка из файлов *.mpif
        /// </summary>
        private async void MiInstallFromFile_OnClick(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = Language.GetItem(LangItem, "msg6") + " (*.mpif)|*.mpif",
                Multiselect = true
            };
            // A cancelled or closed dialog returns without installing anything.
            if (ofd.ShowDialog() != true)
                return;
            // Файлы пользователя не удаляются; ошибка распаковки попадает в лог
            if (await UpdaterHelpers.InstallMpifNoCatch(ofd.FileNames, false, true))
            {
                // On success the message lists only the file name of every selected package, one
                // per line.
                MessageBox.Show(
                    Language.GetItem(LangItem, "msg2") + Environment.NewLine +
                    string.Join(Environment.NewLine, ofd.FileNames.Select(Path.GetFileName)),
                    "LanleTro", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(Language.GetItem(LangItem, "msg5"), "LanleTro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Выход
        /// </summary>
        private async void MiExit_OnClick(object sender, RoutedEventArgs e)
        {
            // Лог отправляется до остановки проверок и завершения программы
            await ErrorsLogger.SendLog();
            // Cancellation is signalled through the shared token source only after the log has
            // been sent. The icon is then disposed so it leaves the tray before Shutdown.
            UpdaterHelpers.CancellationTokenSource.Cancel();
            NotifyIcon.Dispose();
            Shutdown();
        }
    }
}

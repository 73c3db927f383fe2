/*
 * Updates the updater itself. CheckAndUpdateModule runs one pass: it fetches the server's
 * component list, lets CheckUpdates decide whether a newer updater build exists, and then lets
 * DoUpdates download it and start a helper executable. _appUpdatesList carries the result from the
 * first step to the second. Failures are shown on the tray icon, with a balloon only when the pass
 * was started by a click.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using rensaRen.Xaml;

namespace rensaRen.Updaters
{
    public class ModuleUpdate
    {
        private readonly string _langItem = "AutoUpdater";
        private List<UpdaterUpdateItem> _appUpdatesList;

        /// <summary>
        /// Because the method is async void, callers cannot await it or catch its exceptions, so
        /// every failure is handled inside. IsUpdatingProcess is set only for the duration. The
        /// restart check runs on every path except the early return when a window is open.
        /// </summary>
        public async void CheckAndUpdateModule(bool byClick)
        {
            if (UpdaterHelpers.IsAnyWindowOpen())
                return;

            UpdaterHelpers.IsUpdatingProcess = true;
            try
            {
                if (await WebUtils.HasAllConnectionAsync(3, 1000))
                {
                    using (var apiClient = ApiClient.CreateClient())
                    {
                        var components = await apiClient.GetAllComponentsAsync();

                        CheckUpdates(components);

                        DoUpdates();
                    }
                }
                else
                {
                    // No connection: the tray icon switches to its offline image and the tooltip
                    // keeps the message.
                    App.NotifyIcon.Icon = Properties.Resources.iconOff;
                    if (byClick)
                        App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), Language.GetItem(_langItem, "err19"), BalloonIcon.Error);

                    App.NotifyIcon.ToolTipText = Language.GetItem(_langItem, "err19");
                }
            }
            catch (Exception exception)
            {
                App.NotifyIcon.Icon = Properties.Resources.iconOff;
                if (byClick)
                    App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);

                App.NotifyIcon.ToolTipText = exception.Message;

                AppMetrica.SendException(exception, "CheckAndUpdateModule");
                ErrorsLogger.AddExceptionToLog(exception);
            }
            finally
            {
                UpdaterHelpers.IsUpdatingProcess = false;
            }

            // Check need to restart
            UpdaterHelpers.CheckNeedToRestart();
        }

        internal class UpdaterUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// Writes the helper executable and its config from embedded resources into the program
        /// folder, overwriting any existing copies. Access-denied and security exceptions are
        /// ignored; other exceptions are logged and not rethrown.
        /// </summary>
        public void ExtractUpdater()
        {
            try
            {
                File.WriteAllBytes(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe"), Properties.Resources.updHelper);
                File.WriteAllBytes(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe.config"), Properties.Resources.updHelper_exe);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (Exception exception)
            {
                AppMetrica.SendException(exception, "ExtractUpdater");
                ErrorsLogger.AddExceptionToLog(exception);
            }
        }

        private void CheckUpdates(IEnumerable<ComponentDto> components)
        {
            // Проверка обновления модуля
            var updaterLastUpdate = components.FirstOrDefault(c => c.ComponentType == ComponentType.AutoUpdater);
            // Recreated on each check, so an earlier result is never reused.
            _appUpdatesList = new List<UpdaterUpdateItem>();
            if (updaterLastUpdate != null)
            {

                var updaterVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (updaterLastUpdate.Version > updaterVersion)
                {
                    var updaterUpdateItem = new UpdaterUpdateItem
                    {
                        Name = "AutoUpdater",
                        LocalName = Language.GetFunctionLocalName("AutoUpdater", "Модуль автообновления"),
                        Version = updaterLastUpdate.Version,
                        Url = @"https://lanletro.example/Downloads/AutoUpdater/AutoUpdater_" + $"{updaterLastUpdate.Version}" + ".mpif"
                    };

                    _appUpdatesList.Add(updaterUpdateItem);
                }
            }
        }

        /// <summary>
        /// On any failure, Temp is deleted and the exception is rethrown to CheckAndUpdateModule,
        /// which shows it. The progress window is closed on every path.
        /// </summary>
        private void DoUpdates()
        {
            if (_appUpdatesList == null || !_appUpdatesList.Any())
                return;

            ProgressWindow pw = null;
            try
            {
                pw = new ProgressWindow { TbProgress = { Text = Language.GetItem(_langItem, "p1") } };
                pw.Show();
                // An empty action at Render priority makes the window draw before the synchronous
                // download begins.
                pw.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));

                var tempFolder = Path.Combine(UpdaterSettings.CurDir, "Temp");
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);

                foreach (var userName in _appUpdatesList)
                {
                    // The file is saved as the item's Name plus .mpif, without the version.
                    var fileName = Path.Combine(tempFolder, userName.Name + ".mpif");

                    using (var client = WebUtils.GetWebClient())
                    {
                        try
                        {
                            client.DownloadFile(userName.Url, fileName);

                            // extract updater
                            ExtractUpdater();

                            // Запишем в реестр, что необходимо выполнить проверку обновлений
                            using (var rk = Registry.CurrentUser.CreateSubKey(@"LanleTro\AutoUpdater"))
                            {
                                // rk is null-checked because CreateSubKey returns null when it
                                // cannot open or create the key.
                                rk?.SetValue("ImmediatelyRunCheck", "True");
                            }
                        }
                        catch (Exception)
                        {
                            if (Directory.Exists(tempFolder))
                                Directory.Delete(tempFolder, true);
                            throw;
                        }
                    }

                    if (File.Exists(fileName))
                    {
                        // The helper is started only when both the package and the helper file
                        // exist. Process.Start does not wait for it, so the loop continues at
                        // once.
                        if (File.Exists(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe")))
                        {
                            Process.Start(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe"));
                        }
                    }
                }
            }
            catch
            {
                // This also covers failures outside the download, such as creating the window or
                // the folder. The inner handler may already have removed Temp, so its existence is
                // checked first.
                if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                    Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
                throw;
            }
            finally
            {
                pw?.Close();
            }
        }
    }
}

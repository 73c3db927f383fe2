/*
 * Checks a remote configuration for a newer version of this updater. When one is found, it
 * downloads the package into a Temp folder, writes out a helper executable and starts it.
 * CheckAndUpdateModule drives the sequence and guards against concurrent runs through
 * UpdaterHelpers.IsUpdatingProcess. CheckUpdates fills the shared static update list and DoUpdates
 * consumes it, so they must run in that order. On failure the tray icon is switched off and a
 * tooltip is set; a balloon appears only when the user started the check by click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using rensaRen.Properties;
using rensaRen.Xaml;

namespace rensaRen
{
    /// <summary>
    /// Обновление надстройки
    /// </summary>
    internal class ModuleUpdate
    {
        private static readonly string _langItem = "AutoUpdater";
        private static List<UpdaterUpdateItem> _appUpdatesList;
        
        /// <summary>
        /// byClick controls only whether error balloons appear; the icon and tooltip are updated in
        /// every failure case.
        /// </summary>
        public static void CheckAndUpdateModule(bool byClick)
        {
            // Returns at once when the status check fails, without touching the flag.
            if (!UpdaterHelpers.CheckForStatus()) return;
            // Set before any work and cleared in finally, so the flag is reset even when an update
            // step throws.
            UpdaterHelpers.IsUpdatingProcess = true;
            try
            {
                if (UpdaterHelpers.CheckForInternetConnection())
                {
                    XmlDocument doc;
                    if (UpdaterHelpers.GetConfigFileFromSite(out doc))
                    {
                        // CheckUpdates must run first because DoUpdates reads the list it
                        // rebuilds.
                        CheckUpdates(doc);
                        // Обновление - при любом автозапуске и при клике
                        DoUpdates();
                    }
                    else
                    {
                        App.NotifyIcon.Icon = Resources.iconOff;
                        if (byClick)
                            App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"),
                                Language.GetItem(_langItem, "h33"), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                        App.NotifyIcon.ToolTipText = Language.GetItem(_langItem, "h33");
                    }
                }
                else
                {
                    App.NotifyIcon.Icon = Resources.iconOff;
                    if (byClick)
                        App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"),
                            Language.GetItem(_langItem, "err19"), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    App.NotifyIcon.ToolTipText = Language.GetItem(_langItem, "err19");
                }
            }
            catch (Exception exception)
            {
                // Exceptions from config parsing or the download land here; they are shown,
                // reported to analytics and not rethrown.
                App.NotifyIcon.Icon = Resources.iconOff;
                if (byClick)
                    App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"),
                        exception.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                App.NotifyIcon.ToolTipText = exception.Message;
                Yandex.Metrica.AppMetrica.SendException(exception);
            }
            finally
            {
                UpdaterHelpers.IsUpdatingProcess = false;
            }
        }

        private static void CheckUpdates(XmlDocument xmlDocument)
        {
            // Rebuilt on every check, so an earlier result never carries over.
            _appUpdatesList = new List<UpdaterUpdateItem>();

            // Only the first AutoUpdater element counts; if there is none, the list stays empty
            // and nothing is downloaded.
            if (xmlDocument.GetElementsByTagName("AutoUpdater")[0] is XmlElement updaterElement)
            {
                var needUpdate = false;
                var version = Version.Parse(updaterElement.GetAttribute("version"));
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (version > currentVersion)
                    needUpdate = true;
                if (needUpdate)
                {
                    var updateItem = new UpdaterUpdateItem
                    {
                        Name = "AutoUpdater",
                        LocalName = Language.GetFunctionLocalName("AutoUpdater", "Модуль автообновления"),
                        Version = version,
                        Url = "https://vendor.example/Downloads/AutoUpdater/AutoUpdater_" + version + ".mpif"
                    };
                    _appUpdatesList.Add(updateItem);
                }
            }
        }

        private static void DoUpdates()
        {
            // When CheckUpdates queued no item there is nothing to do, and no window is shown.
            if (!_appUpdatesList.Any()) return;
            
            ProgressWindow updateForm = null;
            try
            {
                updateForm = new ProgressWindow
                {
                    TbProgress = {Text = Language.GetItem(_langItem,"p1")}
                };
                // The window is shown on the calling thread; the empty Render-priority invoke that
                // follows lets it draw before the blocking download starts.
                updateForm.Show();
                // Refresh window
                updateForm.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate { }));

                var tempDirectory = Path.Combine(UpdaterSettings.CurDir, "Temp");
                // CreateDirectory does nothing if Temp already exists.
                Directory.CreateDirectory(tempDirectory);
                foreach (var updateItem in _appUpdatesList)
                {
                    var downloadFilePath = Path.Combine(tempDirectory, updateItem.Name + ".mpif");
                    using (var webClient = new WebClient {Proxy = Proxy.GetWebProxy()})
                    {
                        try
                        {
                            webClient.DownloadFile(updateItem.Url, downloadFilePath);
                            // The helper executable and its config are written into the program
                            // directory after each successful download; a failure there is only
                            // reported, not thrown.
                            ExtractUpdater();
                        }
                        catch(Exception)
                        {
                            // A failed download removes the whole Temp folder, including any
                            // partial file, before the exception is rethrown to the outer handler.
                            if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                                Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
                            throw;
                        }
                    }

                    // The helper is started only when the downloaded package exists and the helper
                    // file is present; it is started without arguments.
                    if(File.Exists(downloadFilePath))
                    {
                        var txtHelperPath = Path.Combine(UpdaterSettings.CurDir, "updHelper.exe");
                        if (File.Exists(txtHelperPath))
                        {
                            System.Diagnostics.Process.Start(txtHelperPath);
                        }
                    }
                }
            }
            catch
            {
                // The outer handler repeats the cleanup for failures outside the download, then
                // rethrows so CheckAndUpdateModule can report them.
                if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                    Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
                throw;
            }
            finally
            {
                // The progress window closes on both success and failure.
                updateForm?.Close();
            }
        }
        /// <summary>
        /// Writes the helper executable and its config file from embedded resources into the
        /// program directory, overwriting existing copies; exceptions are reported to analytics and
        /// swallowed.
        /// </summary>
        public static void ExtractUpdater()
        {
            try
            {
                File.WriteAllBytes(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe"), Resources.updHelper);
                File.WriteAllBytes(Path.Combine(UpdaterSettings.CurDir, "updHelper.exe.config"), Resources.updHelper_exe);
            }
            catch (Exception exception)
            {
                Yandex.Metrica.AppMetrica.SendException(exception);
            }
        }

        /// <summary>
        /// One pending update: its name, which also names the downloaded file, a localized display
        /// name, the target version and the download address.
        /// </summary>
        private class UpdaterUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
        }
    }
}

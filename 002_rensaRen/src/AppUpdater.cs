/*
 * Decides which of five application packages need updating, then downloads and installs them.
 * CheckAppUpdates reads the server's XML manifest and compares each package version with the
 * version found in the local install folder. It fills the static _appUpdatesList and adds an error
 * code for every package element the manifest lacks. UpdateApps must run after it, because it
 * reads that list. When the host or the configurator is running it only reports what is pending;
 * otherwise it downloads each item into a Temp folder and installs it. The message and
 * ProgressWindow are passed by ref so other updaters can share them.
 */
namespace rensaRen
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Xml;
    using AutoDeskProducts;
    using Hardcodet.Wpf.TaskbarNotification;
    using UpdateMessages;
    using Xaml;

    public static class AppUpdater
    {
        /// <summary>
        /// Filled anew by each CheckAppUpdates call and read by UpdateApps. It is null until the
        /// first check, so calling UpdateApps before any check throws at its Any() call.
        /// </summary>
        private static List<ApplicationsUpdateItem> _appUpdatesList;
        /// <summary>
        /// Section key passed to Language.GetItem for every localized text in this class.
        /// </summary>
        private static readonly string _langItem = "AutoUpdater";

        /// <summary>
        /// Checks five manifest elements in a fixed order, each one independently. A missing
        /// element adds ErrorReadingFileOnSite and the check moves on, so errors can gain up to
        /// five entries. Each element's version attribute goes through Version.Parse, which throws
        /// on an empty or malformed value and stops the remaining checks. Items are queued in the
        /// order the checks run.
        /// </summary>
        public static void CheckAppUpdates(XmlDocument xmlDocument, List<AutoDeskProduct> autodeskProducts, List<UpdateErrors> errors)
        {
            // Recreated on each call so that items from an earlier check are not installed again.
            _appUpdatesList = new List<ApplicationsUpdateItem>();
            #region Application check
            // Configurator
            if (xmlDocument.GetElementsByTagName("Configurator")[0] is XmlElement el)
            {
                var doIt = false;
                var newConfgVersion = Version.Parse(el.GetAttribute("version"));
                var curConfgFileName = Path.Combine(UpdaterSettings.CurDir, "wellaTix.exe");
                // A missing executable counts as not installed, so the package is queued.
                if (File.Exists(curConfgFileName))
                {
                    // Reads the FileVersion resource of the installed executable; a missing or
                    // non-numeric FileVersion makes Version.Parse throw. The package is queued
                    // only when the server version is strictly newer: server 2.1 against installed
                    // 2.0.5 queues it, while equal versions do not.
                    var curConfgVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(curConfgFileName).FileVersion);
                    if (newConfgVersion > curConfgVersion)
                        doIt = true;
                }
                else
                    doIt = true;

                if (doIt)
                {
                    var upd = new ApplicationsUpdateItem
                    {
                        Name = "Configurator",
                        LocalName = Language.GetFunctionLocalName("Configurator", "Конфигуратор"),
                        Version = newConfgVersion,
                        Url = "https://lanletro.org/Downloads/Configurator/Configurator_" + newConfgVersion + ".mpif"
                    };
                    // Optional attribute. If it is absent or empty, the default false stays;
                    // "true" in any letter case sets true; any unparsable text yields false.
                    var att = el.GetAttribute("NeedToLoadConfig");
                    if (!string.IsNullOrEmpty(att))
                        upd.NeedToLoadConfig = bool.TryParse(att, out var tmp) && tmp;
                    _appUpdatesList.Add(upd);
                }
            }
            else
            {
                // The element is absent from the manifest, so nothing can be compared for this
                // package.
                errors.Add(UpdateErrors.ErrorReadingFileOnSite);
            }
            // ExtDlls
            if (xmlDocument.GetElementsByTagName("ExtDlls")[0] is XmlElement el1)
            {
                #region AutoCAD Extensions
                bool doIt;
                var newExtDllsVersion = Version.Parse(el1.GetAttribute("version"));
                var curExtDllsFileName = string.Empty;
                // Takes the first top-level DLL in Extensions whose name has the general prefix
                // and neither of the two excluded prefixes. That first hit in directory order
                // stands for all installed general DLLs. Directory.GetFiles throws if the
                // Extensions folder does not exist.
                foreach (var file in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "*.dll", SearchOption.TopDirectoryOnly))
                {
                    var fi = new FileInfo(file);
                    if (fi.Name.Contains("LanleTro_") & !fi.Name.Contains("LanleTro_Revit_") & !fi.Name.Contains("LanleTro_Renga"))
                    {
                        curExtDllsFileName = file;
                        break;
                    }
                }

                // If no DLL matched, the name stays empty, File.Exists returns false for it, and
                // the package is queued.
                if (File.Exists(curExtDllsFileName))
                {
                    // Even when the local DLL is equal or newer, the package is still queued if
                    // any DLL needed by a detected product version is missing on disk.
                    var curExtDllsVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(curExtDllsFileName).FileVersion);
                    // Если версия плагина на сервере выше, то обновляем
                    // или если не хватает хотя бы одного dll для установленных в системе версий приложения, то обновляем
                    if (newExtDllsVersion > curExtDllsVersion)
                        doIt = true;
                    else
                        doIt = IfMissedExtDll("AutoCAD", autodeskProducts);
                }
                else
                    doIt = true;

                if (doIt)
                {
                    var upd = new ApplicationsUpdateItem
                    {
                        Name = "ExtDlls",
                        LocalName = Language.GetFunctionLocalName("AutocadDlls", "Рабочие файлы для AutoCAD"),
                        Version = newExtDllsVersion,
                        Url = "https://lanletro.org/Downloads/ExtDlls/ExtDlls_" + newExtDllsVersion + ".mpif"
                    };
                    var att = el1.GetAttribute("NeedToLoadConfig");
                    if (!string.IsNullOrEmpty(att))
                        upd.NeedToLoadConfig = bool.TryParse(att, out var tmp) && tmp;
                    _appUpdatesList.Add(upd);
                }
                #endregion
            }
            else
            {
                errors.Add(UpdateErrors.ErrorReadingFileOnSite);
            }
            // ExtRevitDlls
            if (xmlDocument.GetElementsByTagName("ExtRevitDlls")[0] is XmlElement el2)
            {
                #region Revit extensions
                bool doIt;
                var newExtDllsVersion = Version.Parse(el2.GetAttribute("version"));
                var curExtDllsFileName = string.Empty;
                // Same search as above, but it takes the first DLL whose name contains the first
                // prefix that the earlier search excluded.
                foreach (var file in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "*.dll", SearchOption.TopDirectoryOnly))
                {
                    var fi = new FileInfo(file);
                    if (fi.Name.Contains("LanleTro_Revit_"))
                    {
                        curExtDllsFileName = file;
                        break;
                    }
                }

                if (File.Exists(curExtDllsFileName))
                {
                    var curExtDllsVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(curExtDllsFileName).FileVersion);
                    // Если версия плагина на сервере выше, то обновляем
                    // или если не хватает хотя бы одного dll для установленных в системе версий приложения, то обновляем
                    if (newExtDllsVersion > curExtDllsVersion)
                        doIt = true;
                    else
                        doIt = IfMissedExtDll("Revit", autodeskProducts);
                }
                else
                    doIt = true;
                if (doIt)
                {
                    var upd = new ApplicationsUpdateItem
                    {
                        Name = "ExtRevitDlls",
                        LocalName = Language.GetFunctionLocalName("RevitDlls", "Рабочие файлы для Revit"),
                        Version = newExtDllsVersion,
                        Url = "https://lanletro.org/Downloads/ExtDlls/ExtRevitDlls_" + newExtDllsVersion + ".mpif"
                    };
                    var att = el2.GetAttribute("NeedToLoadConfig");
                    if (!string.IsNullOrEmpty(att))
                        upd.NeedToLoadConfig = bool.TryParse(att, out var tmp) && tmp;
                    _appUpdatesList.Add(upd);
                }
                #endregion
            }
            else
            {
                errors.Add(UpdateErrors.ErrorReadingFileOnSite);
            }
            // Data
            if (xmlDocument.GetElementsByTagName("Data")[0] is XmlElement el3)
            {
                var doIt = false;
                var newDataVersion = Version.Parse(el3.GetAttribute("version"));
                // The data package's installed version is taken from the FileVersion of this
                // library in the Data folder.
                var curDataFileName = Path.Combine(UpdaterSettings.CurDir, "Data", "mpBaseInt.dll");
                if (File.Exists(curDataFileName))
                {
                    var curDataVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(curDataFileName).FileVersion);
                    if (newDataVersion > curDataVersion)
                        doIt = true;
                }
                else
                    doIt = true;

                if (doIt)
                {
                    var upd = new ApplicationsUpdateItem
                    {
                        Name = "Data",
                        LocalName = Language.GetItem(_langItem, "h34"),
                        Url = "https://lanletro.org/Downloads/Data/Data_" + newDataVersion + ".mpif",
                        Version = newDataVersion
                    };
                    var att = el3.GetAttribute("NeedToLoadConfig");
                    if (!string.IsNullOrEmpty(att))
                        upd.NeedToLoadConfig = bool.TryParse(att, out var tmp) && tmp;
                    _appUpdatesList.Add(upd);
                }
            }
            else
            {
                errors.Add(UpdateErrors.ErrorReadingFileOnSite);
            }
            // DwgBase
            if (xmlDocument.GetElementsByTagName("DwgBase")[0] is XmlElement el4)
            {
                var doIt = false;
                var newDBVersion = Version.Parse(el4.GetAttribute("version"));
                // This version is stored in a root attribute of an XML file rather than in a file
                // resource. XDocument.Load throws on malformed XML, which aborts the check.
                var curDBFileName = Path.Combine(UpdaterSettings.CurDir, "Data", "DwgBase", "mpDwgBase.xml");
                if (File.Exists(curDBFileName))
                {
                    var xDoc = System.Xml.Linq.XDocument.Load(curDBFileName);
                    var docVersion = xDoc.Root?.Attribute("version")?.Value;
                    // A missing or empty version attribute is treated as out of date, so the
                    // package is queued.
                    if (!string.IsNullOrEmpty(docVersion))
                    {
                        var curDBVersion = Version.Parse(docVersion);
                        if (newDBVersion > curDBVersion)
                            doIt = true;
                    }
                    else
                        doIt = true;
                }
                else
                    doIt = true;

                if (doIt)
                {
                    var upd = new ApplicationsUpdateItem
                    {
                        Name = "DwgBase",
                        LocalName = Language.GetItem(_langItem, "h35"),
                        Url = "https://lanletro.org/Downloads/DwgBase/DwgBase_" + newDBVersion + ".mpif",
                        Version = newDBVersion
                    };
                    var att = el4.GetAttribute("NeedToLoadConfig");
                    if (!string.IsNullOrEmpty(att))
                        upd.NeedToLoadConfig = bool.TryParse(att, out var tmp) && tmp;
                    _appUpdatesList.Add(upd);
                }
            }
            else
                errors.Add(UpdateErrors.ErrorReadingFileOnSite);
            #endregion
        }

        /// <summary>
        /// Если не хватает хотя бы одного dll для установленных в системе версий приложения
        /// </summary>
        /// <param name="productFor"></param>
        /// <param name="autodeskProducts"></param>
        private static bool IfMissedExtDll(string productFor, List<AutoDeskProduct> autodeskProducts)
        {
            // Gathers the distinct External values of products whose type matches productFor and
            // returns true at the first one with no matching DLL in Extensions. Example: products
            // with External "2019" and "2020" and only the 2019 DLL present give true. An empty
            // product list, or any productFor other than the two tested strings, gives false.
            bool returnValue = false;
            if (productFor.Equals("AutoCAD"))
            {
                // Deduplicated, so products that share one External value are checked once.
                var externals = new List<string>();
                foreach (var prod in autodeskProducts)
                {
                    if (prod.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.AutoCAD)
                        if (!externals.Contains(prod.External)) externals.Add(prod.External);
                }

                foreach (var ex in externals)
                {
                    // The expected name is the general prefix plus External plus ".dll", the same
                    // prefix the version lookup in CheckAppUpdates searches for.
                    var fullFileName = Path.Combine(
                        Path.Combine(UpdaterSettings.CurDir, "Extensions"),
                        "LanleTro_" + ex + ".dll");
                    if (!File.Exists(fullFileName))
                    {
                        returnValue = true;
                        break;
                    }
                }
            }

            if (productFor.Equals("Revit"))
            {
                var externals = new List<string>();
                foreach (var prod in autodeskProducts)
                {
                    if (prod.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.Revit)
                        if (!externals.Contains(prod.External)) externals.Add(prod.External);
                }

                foreach (var ex in externals)
                {
                    // These DLLs use the longer prefix, placed before the External value.
                    var fullFileName = Path.Combine(
                        Path.Combine(UpdaterSettings.CurDir, "Extensions"),
                        "LanleTro_Revit_" + ex + ".dll");
                    if (!File.Exists(fullFileName))
                    {
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        public static void UpdateApps(bool isAcadOpen, bool isConfigOpen, List<UpdateErrors> errors, ref ProgressWindow progressWindow, ref string message, ref bool needToOpenConfig)
        {
            // If nothing is queued, message, errors and the progress window are left untouched.
            // _appUpdatesList must have been set by CheckAppUpdates, or this line throws.
            if(!_appUpdatesList.Any()) return;
            // Files in use by a running host or the configurator are not replaced, so this branch
            // only reports what is pending and which program blocks it.
            if (isAcadOpen | isConfigOpen)
            {
                // Обновление не может быть выполнено
                // Cannot be updated. AutoCAD or LanleTro Configurator is running
                if (!string.IsNullOrEmpty(message))
                    message += Environment.NewLine;
                message += Language.GetItem(_langItem, "msg9") + Environment.NewLine;
                message = _appUpdatesList.Aggregate(message, (current, item) => current + ("     " +
                    item.LocalName + " " +
                    Language.GetItem(_langItem, "version") + ": " +
                    item.Version + Environment.NewLine));
                if (isAcadOpen)
                    message += Environment.NewLine + Language.GetItem(_langItem, "msg10");
                if (isConfigOpen)
                    message += Environment.NewLine + Language.GetItem(_langItem, "msg11");
            }
            else
            {
                // With auto-install set, the question is skipped. Otherwise a No answer produces
                // the same pending report as the blocked case and installs nothing.
                var answer = UpdaterSettings.UpdatesAutoInstall;
                if (!answer)
                {
                    // Do you want to update the application?
                    if (MessageBox.Show(
                            Language.GetItem(_langItem, "msg12"),
                            "LanleTro",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        answer = true; // Выполнить
                    else
                    {
                        if (!string.IsNullOrEmpty(message))
                            message += Environment.NewLine;
                        message += Language.GetItem(_langItem, "msg9") + Environment.NewLine;
                        message = _appUpdatesList.Aggregate(message, (current, item) => current + ("     " +
                            item.LocalName + " " +
                            Language.GetItem(_langItem, "version") + ": " +
                            item.Version + Environment.NewLine));
                    }
                }

                if (answer)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(message))
                            message += Environment.NewLine;
                        // Установка обновлений:
                        message += Language.GetItem(_langItem, "msg13") + Environment.NewLine;
                        // Downloads go into a Temp subfolder of the install folder.
                        // CreateDirectory does nothing if it already exists, and the finally block
                        // deletes the folder with all its contents whatever the outcome.
                        var tempFolder = Path.Combine(UpdaterSettings.CurDir, "Temp");
                        Directory.CreateDirectory(tempFolder);

                        // The window is shared by ref. Only the caller that creates it sets
                        // Maximum, so a window passed in keeps the Maximum its creator set.
                        if (progressWindow == null)
                        {
                            progressWindow = new ProgressWindow();
                            progressWindow.Show();
                            progressWindow.ProgressBar.Maximum = _appUpdatesList.Count;
                        }
                        var i = 0;
                        foreach (var item in _appUpdatesList)
                        {
                            i++;
                            // Загрузка ...
                            progressWindow.TbProgress.Text = Language.GetItem(_langItem, "msg14") + " " + item.LocalName;
                            progressWindow.ProgressBar.Value = i;
                            // The loop runs on the UI thread. Invoking an empty delegate at Render
                            // priority lets WPF draw the new text and bar value before the
                            // blocking download. Next, needToOpenConfig is raised once any
                            // processed item asks for it and is never lowered here, even if that
                            // item's download then fails.
                            progressWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate { }));
                            // Если требуется выполнить загрузку конфига, то отметка выполняется
                            if (!needToOpenConfig)
                                if (item.NeedToLoadConfig)
                                    needToOpenConfig = true;
                            // download
                            var tempFilename = Path.Combine(tempFolder, item.Name + ".mpif");
                            // Each item gets its own WebClient, using the proxy from
                            // Proxy.GetWebProxy, which is disposed after the download. The temp
                            // name is the item Name plus ".mpif", so item names must stay
                            // distinct.
                            using (var wc = new WebClient { Proxy = Proxy.GetWebProxy() })
                            {
                                try
                                {
                                    // A failed download is recorded as an error code chosen by
                                    // item name, and the loop goes on to the next item.
                                    wc.DownloadFile(item.Url, tempFilename);
                                }
                                catch (Exception)
                                {
                                    if (item.Name.Equals("Configurator"))
                                        errors.Add(UpdateErrors.ConfiguratorErrorDownload);
                                    if (item.Name.Equals("ExtDlls") || item.Name.Equals("ExtRevitDlls"))
                                        errors.Add(UpdateErrors.ExtDllsErrorDownload);
                                    if (item.Name.Equals("Data") || item.Name.Equals("DwgBase"))
                                        errors.Add(UpdateErrors.DataErrorDownload);
                                }
                            }

                            // Installation is attempted only when a downloaded file is on disk.
                            if (File.Exists(tempFilename))
                            {
                                // Установка ...
                                // installation
                                if (UpdaterHelpers.InstallFunctionsNoCatch(new[] { tempFilename }))
                                {
                                    // Only items that installed successfully are listed under the
                                    // installing header.
                                    message += ("     " +
                                                item.LocalName + " " +
                                                Language.GetItem(_langItem, "version") + ": " +
                                                item.Version + Environment.NewLine);
                                }
                                else
                                {
                                    errors.Add(UpdateErrors.ErrorUnpackingFiles);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any exception that leaves the loop is shown as an error balloon on the
                        // tray icon and reported through SendException.
                        App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);
                        AppMetrica.SendException(exception);
                    }
                    finally
                    {
                        if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                            Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
                    }
                }
            }
        }

        /// <summary>
        /// One queued package. Name selects the error code and the temp file name, LocalName is
        /// what the user sees, Version goes into messages and the URL, and NeedToLoadConfig feeds
        /// the needToOpenConfig flag.
        /// </summary>
        private class ApplicationsUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
            public bool NeedToLoadConfig { get; set; }
        }
    }
}

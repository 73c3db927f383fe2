/*
 * Finds installed function modules that have a newer build on the server and installs those
 * builds. CheckFunctionsUpdates turns every Function element of the manifest into one item per
 * listed product version. It keeps only items whose installed DLL reports an older product
 * version, storing them in the static _funcUpdateList. UpdateFunctions must run after it. It
 * either reports pending items when a host or the configurator is running or, after auto-install
 * or a Yes answer, downloads and installs each item, then writes the new version into the user
 * configuration file.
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
    using System.Xml.Linq;
    using Hardcodet.Wpf.TaskbarNotification;
    using UpdateMessages;
    using Xaml;

    public static class FunctionsUpdater
    {
        /// <summary>
        /// Rebuilt by each CheckFunctionsUpdates call. It is null before the first call, which
        /// makes UpdateFunctions throw.
        /// </summary>
        private static List<FunctionsUpdateItem> _funcUpdateList;
        private static readonly string _langItem = "AutoUpdater";

        /// <summary>
        /// Adds nothing to errors. A Function element whose LastVersion is missing or unparsable
        /// makes Version.Parse throw, which ends the whole check.
        /// </summary>
        public static void CheckFunctionsUpdates(XmlDocument xmlDocument, List<UpdateErrors> errors)
        {
            _funcUpdateList = new List<FunctionsUpdateItem>();
            var nodeListFunctions = xmlDocument.GetElementsByTagName("Function");
            foreach (XmlElement node in nodeListFunctions)
            {
                // Product versions are separated by '$', so "2019$2020" yields two items of the
                // same function. An absent attribute gives one empty string; because every path
                // contains the empty string, the version test then matches any file with the
                // function name.
                var externalsVersions = node.GetAttribute("AvailProductExternalVersion").Split('$');
                foreach (var externalsVersion in externalsVersions)
                {
                    var fUpd = new FunctionsUpdateItem
                    {
                        ProductFor = node.GetAttribute("ProductFor"),
                        Name = node.GetAttribute("Name"),
                        AvailProductExternalVersion = externalsVersion,
                        LocalName = UpdaterHelpers.DecodeFromUtf8(node.GetAttribute("LName")),
                        Version = Version.Parse(node.GetAttribute("LastVersion"))
                    };
                    // Only the two tested ProductFor values get a URL; any other value leaves Url
                    // null.
                    if (fUpd.ProductFor.Equals("AutoCAD"))
                        fUpd.Url = "https://lanletro.org/Downloads/Functions/" + node.GetAttribute("Name") + "/" +
                                   node.GetAttribute("Name") + "_" + externalsVersion + "_" +
                                   node.GetAttribute("LastVersion") + ".mpif";
                    if (fUpd.ProductFor.Equals("Revit"))
                        fUpd.Url = "https://lanletro.org/Downloads/Functions/Revit/" + node.GetAttribute("Name") + "/" +
                                   node.GetAttribute("Name") + "_" + externalsVersion + "_" +
                                   node.GetAttribute("LastVersion") + ".mpif";

                    var cDir = UpdaterSettings.CurDir;

                    // Scans all DLLs under Functions, including subfolders, for a lower-cased path
                    // that contains the lower-cased function name and the product version text,
                    // which is not lower-cased. Directory.GetFiles throws if Functions is missing.
                    foreach (var file in Directory.GetFiles(Path.Combine(cDir, "Functions"), "*.dll", SearchOption.AllDirectories))
                    {
                        if (file.ToLower().Contains(fUpd.Name.ToLower()) && file.ToLower().Contains(externalsVersion))
                            if ("LanleTro".Equals(System.Diagnostics.FileVersionInfo.GetVersionInfo(file).ProductName))
                            {
                                // Если текущая версия приложения ниже, чем указанная на странице, то создаем эелемент
                                var curInstalledVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(file).ProductVersion);
                                if (curInstalledVersion < fUpd.Version)
                                {
                                    _funcUpdateList.Add(fUpd);
                                    break;
                                }
                            }
                    }
                }
            }
        }

        public static void UpdateFunctions(bool isAcadOpen, bool isRevitOpen, bool isConfigOpen, List<UpdateErrors> errors, ref ProgressWindow progressWindow, ref string message)
        {
            // Returns at once when nothing is queued, leaving message, errors and the window
            // unchanged.
            if (!_funcUpdateList.Any()) return;
            // Any running host or the configurator blocks all function updates. Each product note
            // is added only when a queued item targets that product and its host is running.
            if (isAcadOpen | isRevitOpen | isConfigOpen)
            {
                // Обновление не может быть выполнено
                // Cannot be updated. AutoCAD or LanleTro Configurator is running
                if (!string.IsNullOrEmpty(message)) message += Environment.NewLine + Environment.NewLine;
                message += Language.GetItem(_langItem, "msg15") + Environment.NewLine;
                // One indented line per item, giving the product, product version, localized
                // function name and new version. Blank lines before the header separate it from
                // text that earlier updaters added.
                message = _funcUpdateList.Aggregate(message, (current, item) =>
                    current +
                    ("     " + Language.GetItem(_langItem, "product") + ": " +
                     item.ProductFor + " " +
                     Language.GetItem(_langItem, "productVersion") + ": " +
                     item.AvailProductExternalVersion + " " +
                     Language.GetItem(_langItem, "function") + ": " +
                     Language.GetFunctionLocalName(item.Name, item.LocalName) + " " +
                     Language.GetItem(_langItem, "functionVersion") + ": " +
                     item.Version + Environment.NewLine));
                if (_funcUpdateList.Any(x => x.ProductFor.Equals("AutoCAD")))
                    if (isAcadOpen)
                        message += Environment.NewLine + Language.GetItem(_langItem, "msg10");
                if (_funcUpdateList.Any(x => x.ProductFor.Equals("Revit")))
                    if (isRevitOpen)
                        message += Environment.NewLine + Language.GetItem(_langItem, "msg16");
                if (isConfigOpen)
                    message += Environment.NewLine + Language.GetItem(_langItem, "msg11");
            }
            else
            {
                // Same gate as in UpdateApps: auto-install skips the question, and No yields the
                // pending report only.
                var answer = UpdaterSettings.UpdatesAutoInstall;
                if (!answer)
                {
                    // Do you want to update the application?
                    if (MessageBox.Show(
                            Language.GetItem(_langItem, "msg17"),
                            "LanleTro",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        answer = true; // Выполнить
                    else
                    {
                        if (!string.IsNullOrEmpty(message)) message += Environment.NewLine + Environment.NewLine;
                        message += Language.GetItem(_langItem, "msg15") + Environment.NewLine;
                        message = _funcUpdateList.Aggregate(message, (current, item) =>
                            current +
                            ("     " + Language.GetItem(_langItem, "product") + ": " +
                             item.ProductFor + " " +
                             Language.GetItem(_langItem, "productVersion") + ": " +
                             item.AvailProductExternalVersion + " " +
                             Language.GetItem(_langItem, "function") + ": " +
                             Language.GetFunctionLocalName(item.Name, item.LocalName) + " " +
                             Language.GetItem(_langItem, "functionVersion") + ": " +
                             item.Version + Environment.NewLine));
                    }
                }

                if (answer)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(message)) message += Environment.NewLine;
                        //Установка обновлений:
                        message += Language.GetItem(_langItem, "msg18") + Environment.NewLine;
                        var tempFolder = Path.Combine(UpdaterSettings.CurDir, "Temp");
                        Directory.CreateDirectory(tempFolder);

                        if (progressWindow == null)
                        {
                            progressWindow = new ProgressWindow();
                            progressWindow.Show();
                            // Set only when this call creates the window; a window passed in keeps
                            // its earlier Maximum.
                            progressWindow.ProgressBar.Maximum = _funcUpdateList.Count;
                        }
                        var i = 0;
                        foreach (var funcUpdItem in _funcUpdateList)
                        {
                            i++;
                            // Загрузка ...
                            progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p2") + " " + funcUpdItem.Name;
                            progressWindow.ProgressBar.Value = i;
                            // Lets WPF render the new label and bar value before the blocking
                            // download on the UI thread. The label shows Name, not the localized
                            // name.
                            progressWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate { }));
                            // download
                            var tempFilename = Path.Combine(
                                tempFolder,
                                funcUpdItem.Name + "_" + funcUpdItem.AvailProductExternalVersion + "_" + funcUpdItem.Version + ".mpif");
                            // Temp names combine the name, product version and function version,
                            // so builds of one function for different product versions do not
                            // overwrite each other. Any download failure is recorded as
                            // FunctionsErrorDownload, and the loop continues.
                            using (var wc = new WebClient { Proxy = Proxy.GetWebProxy() })
                            {
                                try
                                {
                                    wc.DownloadFile(funcUpdItem.Url, tempFilename);
                                }
                                catch (Exception)
                                {
                                    errors.Add(UpdateErrors.FunctionsErrorDownload);
                                }
                            }

                            if (File.Exists(tempFilename))
                            {
                                // Установка ...
                                // installation
                                if (UpdaterHelpers.InstallFunctionsNoCatch(new[] { tempFilename }))
                                {
                                    message += ("     " + Language.GetItem(_langItem, "product") + ": " +
                                                funcUpdItem.ProductFor + " " +
                                                Language.GetItem(_langItem, "productVersion") + ": " +
                                                funcUpdItem.AvailProductExternalVersion + " " +
                                                Language.GetItem(_langItem, "function") + ": " +
                                                Language.GetFunctionLocalName(funcUpdItem.Name, funcUpdItem.LocalName) + " " +
                                                Language.GetItem(_langItem, "functionVersion") + ": " +
                                                funcUpdItem.Version + Environment.NewLine);
                                    // After a successful install, the matching configuration entry
                                    // gets the new version; a false result is recorded as
                                    // FunctionErrorUpdateConfigFile.
                                    if (!RepareFunctionsInConfigFile(
                                        funcUpdItem.Name,
                                        funcUpdItem.Version.ToString(),
                                        funcUpdItem.AvailProductExternalVersion,
                                        funcUpdItem.ProductFor))
                                        errors.Add(UpdateErrors.FunctionErrorUpdateConfigFile);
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
                        // An exception leaving the loop skips the remaining items; it is shown as
                        // a balloon and reported through SendException.
                        App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);
                        AppMetrica.SendException(exception);
                    }
                    finally
                    {
                        // Temp is removed with all its contents whether the loop finished or
                        // threw.
                        var cDir = UpdaterSettings.CurDir;
                        if (Directory.Exists(Path.Combine(cDir, "Temp")))
                            Directory.Delete(Path.Combine(cDir, "Temp"), true);
                    }
                }
            }
        }

        /// <summary>
        /// Исправить версию функции в файле конфигурации
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <param name="availProductExternalVersion"></param>
        /// <param name="productFor"></param>
        private static bool RepareFunctionsInConfigFile(string name, string version, string availProductExternalVersion, string productFor)
        {
            // Returns false only when the configuration file is absent. A missing Config or
            // Functions element, or no matching entry, still returns true with nothing written.
            var configFileName = Path.Combine(UpdaterSettings.CurDir, "UserData", "wellaTix.mpcf");
            if (!File.Exists(configFileName))
                return false;
            XElement doc;
            // Read through a stream that is closed before Save writes back to the same path.
            using (var fs = new FileStream(configFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                doc = XElement.Load(fs);
            var config = doc.Element("Config");
            var functions = config?.Element("Functions");
            if (functions != null)
            {
                foreach (var func in functions.Elements("function"))
                {
                    var attrName = func.Attribute("Name");
                    var attrExtVersion = func.Attribute("AvailProductExternalVersion");
                    var attrProductFor = func.Attribute("ProductFor");
                    // An entry matches only when Name, AvailProductExternalVersion and ProductFor
                    // are all present and equal to the arguments, compared ordinally and
                    // case-sensitively.
                    if (attrName != null & attrExtVersion != null & attrProductFor != null)
                        if (attrName.Value.Equals(name) &
                            attrExtVersion.Value.Equals(availProductExternalVersion) &
                            attrProductFor.Value.Equals(productFor))
                        {
                            // обновляем
                            func.SetAttributeValue("Version", version);
                            // Saves right after the first match and returns, so each call changes
                            // one entry; later duplicates keep their old Version.
                            doc.Save(configFileName);
                            return true;
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// One function build for one product version. Several items may share a Name and differ
        /// only in AvailProductExternalVersion.
        /// </summary>
        private class FunctionsUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public string AvailProductExternalVersion { get; set; }
            public string ProductFor { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
        }
    }
}

/*
 * Finds add-on functions on the update server that fit the locally installed AutoCAD and Revit
 * versions but are not yet in the local settings file. It then asks the user about them and
 * downloads, installs and records the chosen ones. CheckForNewFunctions fills the shared static
 * _funcNewList; AskingForInstall may replace it with the dialog's copy, and DoInstall acts on it,
 * so the three must run in that order. When any of the three open flags is set, the later two
 * steps only add a localized summary to the caller's message. FillStandardCui separately rebuilds
 * the CUI section of the settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using rensaRen.Xaml;

namespace rensaRen
{
    public static class FunctionsInstaller
    {
        /// <summary>
        /// Null until CheckForNewFunctions runs. AskingForInstall and DoInstall call Any() on it,
        /// so that call has to come first.
        /// </summary>
        private static List<FunctionsInstallItem> _funcNewList;
        /// <summary>
        /// Section name passed to Language.GetItem for every localized string in this class.
        /// </summary>
        private static readonly string _langItem = "AutoUpdater";

        public static void CheckForNewFunctions(System.Xml.XmlDocument xmlDocument, List<UpdateMessages.UpdateErrors> errors, List<AutoDeskProducts.AutoDeskProduct> autoDeskProducts)
        {
            try
            {
                // Replaced at the start of each check, before anything can throw, so later steps
                // see only this run's findings, even if the scan fails partway.
                _funcNewList = new List<FunctionsInstallItem>();
                    // Local settings file whose Config/Functions/function elements record
                    // functions already installed or already answered.
                    var fileName = Path.Combine(UpdaterSettings.CurDir, "UserData", "wellaTix.mpcf");
                if (File.Exists(fileName))
                {
                    // Keys of the form Name$version, e.g. Foo$2020, for functions that must not be
                    // offered again.
                    var installedFunctionList = new List<string>();
                    XElement xdoc;
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        xdoc = XElement.Load(fs);
                    }
                    var mpcf = xdoc.Element("Config");
                    // A missing Config or Functions element leaves this key list empty, so every
                    // supported server function gets offered.
                    var functs = mpcf?.Element("Functions");
                    if (functs != null)
                        foreach (var fun in functs.Elements("function"))
                        {
                            var remindAttribute = fun.Attribute("Remind");
                            var fileAttribute = fun.Attribute("File");
                            // Remind="true" counts the entry as known whether or not its File
                            // exists. Remind="false" counts it only when the File path exists on
                            // disk. bool.Parse throws on any text other than true or false, which
                            // aborts the whole check through the outer catch.
                            if (remindAttribute != null)
                            {
                                if (bool.Parse(remindAttribute.Value).Equals(false))
                                {
                                    if (!string.IsNullOrEmpty(fileAttribute?.Value))
                                        if (File.Exists(fileAttribute.Value))
                                            if (bool.Parse(remindAttribute.Value).Equals(false))
                                            {
                                                var version2 = string.Empty;
                                                var fileAttribute2 = fun.Attribute("AvailProductExternalVersion");
                                                if (fileAttribute2 != null) version2 = fileAttribute2.Value;
                                                // An entry without a product version produces no key
                                                // and so never blocks an offer.
                                                if (!string.IsNullOrEmpty(version2))
                                                {
                                                    var s = fun.Attribute("Name")?.Value + "$" + version2;
                                                    if (!installedFunctionList.Contains(s))
                                                        installedFunctionList.Add(s);
                                                }
                                            }
                                }
                                else
                                {
                                    var version = string.Empty;
                                    var versionAttribute = fun.Attribute("AvailProductExternalVersion");
                                    if (versionAttribute != null) version = versionAttribute.Value;
                                    if (!string.IsNullOrEmpty(version))
                                    {
                                        var s = fun.Attribute("Name")?.Value + "$" + version;
                                        if (!installedFunctionList.Contains(s)) installedFunctionList.Add(s);
                                    }
                                }
                            }
                            else
                            {
                                // Without a Remind attribute the rule is the same as Remind false:
                                // the entry counts only if its File exists.
                                if (!string.IsNullOrEmpty(fileAttribute?.Value))
                                    if (File.Exists(fileAttribute.Value))
                                    {
                                        var version = string.Empty;
                                        var fileAttribute2 = fun.Attribute("AvailProductExternalVersion");
                                        if (fileAttribute2 != null) version = fileAttribute2.Value;
                                        if (!string.IsNullOrEmpty(version))
                                        {
                                            var s = fun.Attribute("Name")?.Value + "$" + version;
                                            if (!installedFunctionList.Contains(s))
                                                installedFunctionList.Add(s);
                                        }
                                    }
                            }
                        }
                    // Only product versions whose HasLanleTroSupport is set are eligible. Their
                    // External values, taken once each, are later matched against the server's
                    // version lists.
                    var acadProducts = autoDeskProducts.Where(x => x.TypeOfAutoDeskProduct == AutoDeskProducts.TypeOfAutoDeskProduct.AutoCAD).ToList();
                    var autoCadExternalVersions = new List<string>();
                    foreach (var acadProduct in acadProducts)
                    {
                        if (acadProduct.HasLanleTroSupport)
                            if (!autoCadExternalVersions.Contains(acadProduct.External))
                                autoCadExternalVersions.Add(acadProduct.External);
                    }

                    // Same filtering as for AutoCAD, applied to Revit products.
                    var revitProducts = autoDeskProducts.Where(x => x.TypeOfAutoDeskProduct == AutoDeskProducts.TypeOfAutoDeskProduct.Revit).ToList();
                    var revitExternalVersions = new List<string>();
                    foreach (var revitProduct in revitProducts)
                    {
                        if (revitProduct.HasLanleTroSupport)
                            if (!revitExternalVersions.Contains(revitProduct.External))
                                revitExternalVersions.Add(revitProduct.External);
                    }

                    // Server catalogue in which each Function element names one product and a
                    // $-separated list of the versions it supports.
                    foreach (System.Xml.XmlElement func in xmlDocument.GetElementsByTagName("Function"))
                    {
                        if (func.GetAttribute("ProductFor").Equals("AutoCAD"))
                        {
                            // Example: AvailProductExternalVersion "2019$2020" with only 2020
                            // supported locally and Foo$2020 not yet known yields one item for
                            // 2020. A single function can yield one item per supported version.
                            var availProductVersions = func.GetAttribute("AvailProductExternalVersion").Split('$');
                            foreach (var versionItem in availProductVersions)
                            {
                                if (autoCadExternalVersions.Contains(versionItem))
                                {
                                    if (!installedFunctionList.Contains(func.GetAttribute("Name") + "$" + versionItem))
                                    {
                                        // Version.Parse throws on a malformed LastVersion, ending
                                        // the scan with only the items added so far. The download
                                        // file name joins Name, version and LastVersion, e.g.
                                        // Foo_2020_1.2.0.0.mpif. A Price that does not parse
                                        // becomes 0.
                                        var item = new FunctionsInstallItem
                                        {
                                            ProductFor = "AutoCAD",
                                            Name = func.GetAttribute("Name"),
                                            AvailProductExternalVersion = versionItem,
                                            LocalName = Language.GetFunctionLocalName(func.GetAttribute("Name"), UpdaterHelpers.DecodeFromUtf8(func.GetAttribute("LName"))),
                                            Version = Version.Parse(func.GetAttribute("LastVersion")),
                                            Url = "https://updates.example/Downloads/Functions/" + func.GetAttribute("Name") + "/" + func.GetAttribute("Name") + "_" + versionItem + "_" + func.GetAttribute("LastVersion") + ".mpif",
                                            Price = double.TryParse(func.GetAttribute("Price"), out double p) ? p : 0.0,
                                            VideoUrl = func.GetAttribute("VideoUrl"),
                                            Description = Language.GetFunctionShortDescrition(func.GetAttribute("Name"), func.GetAttribute("Description")),
                                            Author = func.GetAttribute("Author")
                                        };
                                        _funcNewList.Add(item);
                                    }
                                }
                            }
                        }

                        if (func.GetAttribute("ProductFor").Equals("Revit"))
                        {
                            var availProductVersions = func.GetAttribute("AvailProductExternalVersion").Split('$');
                            foreach (var versionItem in availProductVersions)
                            {
                                if (revitExternalVersions.Contains(versionItem))
                                {
                                    if (!installedFunctionList.Contains(func.GetAttribute("Name") + "$" + versionItem))
                                    {
                                        // Revit items also carry AddInId and AppFullClassName,
                                        // which DoInstall needs to register the add-in. Their
                                        // LocalName is the decoded LName without the Language
                                        // lookup used for AutoCAD, and their download path has an
                                        // extra Revit folder.
                                        var item = new FunctionsInstallItem
                                        {
                                            ProductFor = "Revit",
                                            Name = func.GetAttribute("Name"),
                                            AvailProductExternalVersion = versionItem,
                                            LocalName = UpdaterHelpers.DecodeFromUtf8(func.GetAttribute("LName")),
                                            Version = Version.Parse(func.GetAttribute("LastVersion")),
                                            Url = "https://updates.example/Downloads/Functions/Revit/" + func.GetAttribute("Name") + "/" + func.GetAttribute("Name") + "_" + versionItem + "_" + func.GetAttribute("LastVersion") + ".mpif",
                                            Price = double.TryParse(func.GetAttribute("Price"), out double p) ? p : 0.0,
                                            VideoUrl = func.GetAttribute("VideoUrl"),
                                            Description = Language.GetFunctionShortDescrition(func.GetAttribute("Name"), func.GetAttribute("Description")),
                                            Author = func.GetAttribute("Author"),
                                            AppFullClassName = func.GetAttribute("AppFullClassName"),
                                            AddInId = func.GetAttribute("AddInId")
                                        };
                                        _funcNewList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                    errors.Add(UpdateMessages.UpdateErrors.NoSettingsFile);
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed settings file or catalogue value, is only
                // reported to metrics. The caller gets no error entry, and the list keeps whatever
                // was added before the failure.
                AppMetrica.SendException(ex);
            }
        }

        /// <summary>
        /// Sets doInstall to true only when the dialog is accepted. The message is extended in
        /// place so the caller can show one combined notice.
        /// </summary>
        public static void AskingForInstall(bool isAcadOpen,
            bool isRevitOpen,
            bool isConfigOpen,
            List<UpdateMessages.UpdateErrors> errors,
            ref string message, 
            out bool doInstall)
        {
            doInstall = false;
            // With nothing new, no message is added and no dialog is shown.
            if (!_funcNewList.Any())
                return;

            // The | operator evaluates all three flags. While any of these programs is open, the
            // offer is only described in the message.
            if (isAcadOpen | isRevitOpen | isConfigOpen)
            {
                // A blank line separates this block from text already in the message.
                if (!string.IsNullOrEmpty(message))
                    message = message + Environment.NewLine + Environment.NewLine;
                message = message + Language.GetItem(_langItem, "msg19") + Environment.NewLine;
                // Aggregate starts from the current message and adds one indented line per item:
                // product, product version, function name from Language.GetFunctionLocalName, and
                // function version.
                message = _funcNewList.Aggregate(message, (current, item) => current + ("     " + Language.GetItem(_langItem, "product") + ": " + item.ProductFor + " " + Language.GetItem(_langItem, "productVersion") + ": " + item.AvailProductExternalVersion + " " + Language.GetItem(_langItem, "function") + ": " + Language.GetFunctionLocalName(item.Name, item.LocalName) + " " + Language.GetItem(_langItem, "functionVersion") + ": " + item.Version + Environment.NewLine));
                                                                                                               
                // msg20, msg21 and msg22 are added for each flag that is set, so two open programs
                // add two lines.
                if (isAcadOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg20");
                if (isRevitOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg21");
                if (isConfigOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg22");
            }
            else
            {
                // Set just before the modal dialog is shown.
                UpdaterHelpers.IsAskingUserForInstallNewFunctions = true;
                var askWindow = new NewFunctions { Functions = _funcNewList };
                if (askWindow.ShowDialog() == true)
                {
                    // The dialog's list, carrying each item's Install and Remind choices, replaces
                    // the shared list so DoInstall acts on the user's answers.
                    _funcNewList = askWindow.Functions;
                    doInstall = true;
                    UpdaterHelpers.IsAskingUserForInstallNewFunctions = false;
                }
                else
                {
                    // A declined dialog still leaves the offer listed in the message.
                    if (!string.IsNullOrEmpty(message))
                        message = message + Environment.NewLine + Environment.NewLine;
                    message = message + Language.GetItem(_langItem, "msg19") + Environment.NewLine;
                    message = _funcNewList.Aggregate(message, (current, item) => current + ("     " + Language.GetItem(_langItem, "product") + ": " + item.ProductFor + " " + Language.GetItem(_langItem, "productVersion") + ": " + item.AvailProductExternalVersion + " " + Language.GetItem(_langItem, "function") + ": " + Language.GetFunctionLocalName(item.Name, item.LocalName) + " " + Language.GetItem(_langItem, "functionVersion") + ": " + item.Version + Environment.NewLine));
                }
            }
        }

        /// <summary>
        /// Installs the listed items whose Install flag is set and records every item in the
        /// settings file. progressWindow is passed by ref so a window the caller already shows is
        /// reused, and a new one is handed back. installedNewFunctions becomes true once any item
        /// installs.
        /// </summary>
        public static void DoInstall(bool isAcadOpen, bool isRevitOpen, bool isConfigOpen, List<UpdateMessages.UpdateErrors> errors, ref ProgressWindow progressWindow, ref string message, out bool installedNewFunctions)
        {
            installedNewFunctions = false;
            if (!_funcNewList.Any())
                return;

            if (isAcadOpen | isRevitOpen | isConfigOpen)
            {
                if (!string.IsNullOrEmpty(message))
                    message = message + Environment.NewLine + Environment.NewLine;
                message = message + Language.GetItem(_langItem, "msg19") + Environment.NewLine;
                message = _funcNewList.Aggregate(message, (current, item) => current + ("     " + Language.GetItem(_langItem, "product") + ": " + item.ProductFor + " " + Language.GetItem(_langItem, "productVersion") + ": " + item.AvailProductExternalVersion + " " + Language.GetItem(_langItem, "function") + ": " + Language.GetFunctionLocalName(item.Name, item.LocalName) + " " + Language.GetItem(_langItem, "functionVersion") + ": " + item.Version + Environment.NewLine));
                                                                                                               
                if (isAcadOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg20");
                if (isRevitOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg21");
                if (isConfigOpen)
                    message = message + Environment.NewLine + Language.GetItem(_langItem, "msg22");
            }
            else
            {
                try
                {
                    // Only a single newline separates this text, unlike the blank line used in the
                    // summary branches.
                    if (!string.IsNullOrEmpty(message))
                        message = message + Environment.NewLine;
                    message = message + Language.GetItem(_langItem, "msg23") + Environment.NewLine;

                    // Downloads go to a Temp folder under the program folder. The finally block
                    // deletes that folder and all its contents whatever happens.
                    var tempFolder = Path.Combine(UpdaterSettings.CurDir, "Temp");
                    Directory.CreateDirectory(tempFolder);
                    if (progressWindow == null)
                    {
                        progressWindow = new ProgressWindow();
                        progressWindow.Show();
                        // The maximum counts every item in the list, including those not selected
                        // for install.
                        progressWindow.ProgressBar.Maximum = _funcNewList.Count;
                    }

                    var j = 0;
                    foreach (var funcInstall in _funcNewList)
                    {
                        // Unselected items are still recorded. CheckForNewFunctions then skips
                        // them if Remind is true, and otherwise only once the recorded File
                        // exists.
                        if (!funcInstall.Install)
                        {
                            AddFunctionToSettingsFile(funcInstall);
                            continue;
                        }

                        // j counts only the items being installed and sets the bar's position.
                        j++;
                        progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p3") + " " + funcInstall.Name;
                        progressWindow.ProgressBar.Value = j;
                        // Invoking an empty delegate at Render priority makes the dispatcher
                        // process pending work down to that priority. This draws the new text and
                        // bar value before the blocking download starts.
                        progressWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action) delegate { });

                        // The local file name mirrors the server file, e.g. Foo_2020_1.2.0.0.mpif.
                        var tempFilePath = Path.Combine(tempFolder, funcInstall.Name + "_" + funcInstall.AvailProductExternalVersion + "_" + funcInstall.Version + ".mpif");

                        using (var wc = new System.Net.WebClient())
                        {
                            wc.Proxy = Proxy.GetWebProxy();
                            try
                            {
                                // A failed download only adds FunctionsErrorDownload. The loop
                                // then moves on to the next item.
                                wc.DownloadFile(funcInstall.Url, tempFilePath);
                            }
                            catch (Exception)
                            {
                                errors.Add(UpdateMessages.UpdateErrors.FunctionsErrorDownload);
                            }

                        }

                        if (File.Exists(tempFilePath))
                        {
                            // Success adds the item's line to the message and records the item in
                            // the settings file.
                            if (UpdaterHelpers.InstallFunctionsNoCatch(new []{tempFilePath}))
                            {
                                message = message + ("     " + Language.GetItem(_langItem, "product") + ": " + funcInstall.ProductFor + " " + Language.GetItem(_langItem, "productVersion") + ": " + funcInstall.AvailProductExternalVersion + " " + Language.GetItem(_langItem, "function") + ": " + Language.GetFunctionLocalName(funcInstall.Name, funcInstall.LocalName) + " " + Language.GetItem(_langItem, "functionVersion") + ": " + funcInstall.Version + Environment.NewLine);

                                if (!AddFunctionToSettingsFile(funcInstall))
                                    errors.Add(UpdateMessages.UpdateErrors.FunctionErrorUpdateConfigFile);

                                // Only Revit items carry both values. The dll found by
                                // FindFunctionFile is registered for that Revit version, and
                                // registration problems go into errors.
                                if (!string.IsNullOrEmpty(funcInstall.AddInId) && !string.IsNullOrEmpty(funcInstall.AppFullClassName))
                                {
                                    var fileSettingsLocation = FindFunctionFile(funcInstall);
                                    if (File.Exists(fileSettingsLocation))
                                        AutoDeskProducts.RegestryRevitApplicationFunction(funcInstall.AvailProductExternalVersion,
                                            funcInstall.Name,
                                            fileSettingsLocation,
                                            funcInstall.AddInId,
                                            funcInstall.AppFullClassName,
                                            funcInstall.Author, ref errors);
                                }

                                // Stays true once set, even if a later item fails.
                                installedNewFunctions = true;
                            }
                            else
                            {
                                // An item that fails to unpack is not recorded, so the next check
                                // can offer it again.
                                errors.Add(UpdateMessages.UpdateErrors.ErrorUnpackingFiles);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure skips the remaining items, shows an error balloon with the
                    // exception text and reports the exception to metrics.
                    App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), ex.Message, BalloonIcon.Error);
                    AppMetrica.SendException(ex);
                }
                finally
                {
                    if (Directory.Exists(Path.Combine(UpdaterSettings.CurDir, "Temp")))
                        Directory.Delete(Path.Combine(UpdaterSettings.CurDir, "Temp"), true);
                }
            }
        }

        /// <summary>
        /// Adds or refreshes the settings entry for one item and saves the whole file. Returns
        /// false when the file or its Config/Functions element is missing.
        /// </summary>
        private static bool AddFunctionToSettingsFile(FunctionsInstallItem func)
        {
            var configDoc = Path.Combine(UpdaterSettings.CurDir, "UserData", "wellaTix.mpcf");
            if (!File.Exists(configDoc))
                return false;

            XElement xdoc;
            using (var fs = new FileStream(configDoc, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                xdoc = XElement.Load(fs);
            }

            var functions = xdoc.Element("Config")?.Element("Functions");
            if (functions != null)
            {
                // Keys here join Name and version with no separator, e.g. Foo2020, unlike the
                // Name$version keys built in CheckForNewFunctions.
                var installedFunctionList = new List<string>();
                foreach (var fun in functions.Elements("function"))
                {
                    var version = string.Empty;
                    var versionAttribute = fun.Attribute("AvailProductExternalVersion");
                    if (versionAttribute != null) version = versionAttribute.Value;
                    var s = fun.Attribute("Name")?.Value + version;
                    if (!installedFunctionList.Contains(s)) installedFunctionList.Add(s);
                }

                if (!installedFunctionList.Contains(func.Name + func.AvailProductExternalVersion))
                {
                    // A new entry is switched on with an empty ActiveKey. File is the path
                    // FindFunctionFile finds now, or empty when no matching dll exists yet.
                    var el = new XElement("function");
                    el.SetAttributeValue("Name", func.Name);
                    el.SetAttributeValue("OnOff", true);
                    el.SetAttributeValue("ProductFor", func.ProductFor);
                    el.SetAttributeValue("AvailProductExternalVersion", func.AvailProductExternalVersion);
                    el.SetAttributeValue("ActiveKey", string.Empty);
                    el.SetAttributeValue("File", FindFunctionFile(func));
                    el.SetAttributeValue("Remind", func.Remind);
                    el.SetAttributeValue("Version", func.Version);
                    el.SetAttributeValue("VideoUrl", func.VideoUrl);
                    functions.Add(el);
                    // FileMode.Create truncates the file, then the whole document is written back.
                    using (var fs = new FileStream(configDoc, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        xdoc.Save(fs);
                    }
                }
                else
                {
                    // Only the first entry whose Name and version both match is updated and saved;
                    // the loop then stops.
                    foreach (var fun in functions.Elements("function"))
                    {
                        var version = fun.Attribute("AvailProductExternalVersion")?.Value;
                        if (fun.Attribute("Name").Value.Equals(func.Name) & version?.Equals(func.AvailProductExternalVersion) == true)
                        {
                            // A non-empty ActiveKey is kept. A missing or empty one is set to
                            // empty, so the attribute exists afterwards.
                            var attributeActiveKey = fun.Attribute("ActiveKey");
                            var activeKey = attributeActiveKey?.Value;
                            if (attributeActiveKey != null)
                            {
                                if (string.IsNullOrEmpty(activeKey))
                                    fun.SetAttributeValue("ActiveKey", string.Empty);
                            }
                            else
                            {
                                fun.SetAttributeValue("ActiveKey", string.Empty);
                            }

                            fun.SetAttributeValue("Name", func.Name);
                            fun.SetAttributeValue("OnOff", true);
                            fun.SetAttributeValue("ProductFor", func.ProductFor);
                            fun.SetAttributeValue("AvailProductExternalVersion", func.AvailProductExternalVersion);
                            fun.SetAttributeValue("File", FindFunctionFile(func));
                            fun.SetAttributeValue("Remind", func.Remind);
                            fun.SetAttributeValue("Version", func.Version);
                            fun.SetAttributeValue("VideoUrl", func.VideoUrl);
                            using (var fs = new FileStream(configDoc, FileMode.Create, FileAccess.Write, FileShare.Read))
                            {
                                xdoc.Save(fs);
                            }
                            break;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches the Functions folder and all subfolders for a file named Name_version.dll, e.g.
        /// Foo_2020.dll. Returns the first match's full path, or an empty string if there is none.
        /// Directory.GetFiles throws if the Functions folder is absent.
        /// </summary>
        private static string FindFunctionFile(FunctionsInstallItem func)
        {
            var allFiles = Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Functions"), "*.dll", SearchOption.AllDirectories);
            foreach (var f in allFiles)
            {
                var file = new FileInfo(f);
                if (file.Name.Equals(func.Name + "_" + func.AvailProductExternalVersion + ".dll"))
                    return file.FullName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the CUI section, or CUIRevit when productFor is "Revit", from the server's
        /// standard template. Only functions that are switched on and whose file exists are kept.
        /// </summary>
        public static void FillStandardCui(string productFor, ref List<UpdateMessages.UpdateErrors> errors)
        {
            try
            {
                try
                {
                    var url = "https://updates.example/Downloads/StandardCUI.xml";
                    // Any other productFor value uses the general template and the CUI section.
                    if (productFor.Equals("Revit"))
                        url = "https://updates.example/Downloads/StandardCUIRevit.xml";
                    string content;
                    using (var wc = new System.Net.WebClient())
                    {
                        wc.Proxy = Proxy.GetWebProxy();
                        content = wc.DownloadString(url);
                    }

                    var scui = XElement.Parse(content);
                    var fileName = Path.Combine(UpdaterSettings.CurDir, "UserData", "wellaTix.mpcf");
                    XElement xdoc;
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        xdoc = XElement.Load(fs);
                    }

                    var functs = xdoc.Element("Config")?.Element("Functions");
                    if (functs != null)
                    {
                        var usingFunctionList = new List<string>();
                        foreach (var function in functs.Elements("function"))
                        {
                            // A missing or unparsable OnOff counts as off.
                            var value = bool.TryParse(function.Attribute("OnOff")?.Value, out bool b) && b;
                            // Check file exists
                            var fileValue = function.Attribute("File")?.Value;
                            // File.Exists returns false for a null or empty path, so entries
                            // without a File are dropped. The & operator evaluates all three
                            // parts. Each name is collected once.
                            if (value & File.Exists(fileValue) & !usingFunctionList.Contains(function.Attribute("Name")?.Value))
                                usingFunctionList.Add(function.Attribute("Name")?.Value);
                        }

                        // When no function is in use, the existing section is left as it is and
                        // nothing is saved.
                        if (usingFunctionList.Any())
                        {
                            var cuiField = productFor.Equals("Revit") ? "CUIRevit" : "CUI";
                            var cuiEls = new XElement(cuiField);
                            // Groups keep the template's order. A group is written only if at
                            // least one of its functions is in use, with each such function's WH
                            // value and SubFunction names copied.
                            foreach (var group in scui.Elements("Group"))
                            {
                                var cuiEl = new XElement("Group");
                                cuiEl.SetAttributeValue("GroupName", group.Attribute("GroupName")?.Value);

                                // Functions
                                foreach (var funcElement in group.Elements("Function"))
                                {
                                    if (usingFunctionList.Contains(funcElement.Attribute("Name")?.Value))
                                    {
                                        var elF = new XElement("Function");
                                        elF.SetAttributeValue("Name", funcElement.Attribute("Name")?.Value);
                                        elF.SetAttributeValue("WH", funcElement.Attribute("WH")?.Value);
                                        foreach (var subFunc in funcElement.Elements("SubFunction"))
                                        {
                                            var elSubF = new XElement("SubFunction");
                                            elSubF.SetAttributeValue("Name", subFunc.Attribute("Name")?.Value);
                                            elF.Add(elSubF);
                                        }
                                        cuiEl.Add(elF);
                                    }
                                }
                                if (cuiEl.HasElements)
                                    cuiEls.Add(cuiEl);

                            }

                            // The old section is removed before the new one is added, so the file
                            // keeps exactly one section of that name.
                            var deleteCui = xdoc?.Element("Config")?.Element(cuiField);
                            deleteCui?.Remove();
                            xdoc.Element("Config")?.Add(cuiEls);
                            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                            {
                                xdoc.Save(fs);
                            }
                        }
                    }
                    else
                        errors.Add(UpdateMessages.UpdateErrors.FunctionErrorUpdateConfigFile);
                }
                catch
                {
                    // Any failure in the download, the parsing or the file access is reported as
                    // ErrorReadingFileOnSite.
                    errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}

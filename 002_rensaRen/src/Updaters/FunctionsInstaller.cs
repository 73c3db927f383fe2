/*
 * Finds published remote functions that the detected AutoCAD, Revit or Renga installations do not
 * yet have, asks the user which to install, downloads and installs the chosen packages, records
 * each listed item in the registry, and rebuilds the per-product CUI layout from the functions
 * that are present and enabled. CheckForNewFunctions fills a static candidate list by comparing
 * the remote catalogue against the functions subkey under HKCU and the external version keys of
 * supported products. AskingForInstall, DoInstall and AddToRegistry all read that list, so the
 * scan must run first. AskingForInstall may replace the list with the dialog's edited copy, and
 * DoInstall then downloads, installs and registers each item marked Install. Whenever
 * DependencyAppsWorkStatus reports an open host application, the candidates become update messages
 * instead of being shown or installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using JetBrains.Annotations;
using rensaRen.Helpers;
using rensaRen.Products;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using rensaRen.Xaml;
using RengaProduct = rensaRen.Products.RengaProduct;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Функции
    /// </summary>
    public class FunctionsInstaller
    {
        /// <summary>
        /// Candidate list built by CheckForNewFunctions. Because it is static, every instance
        /// shares it, so a later scan on any instance replaces what earlier ones found. It is null
        /// until the first scan, and the other public methods dereference it.
        /// </summary>
        private static List<FunctionsInstallItem> _funcNewList;
        /// <summary>
        /// Resource group passed to Language.GetItem for the progress and balloon texts.
        /// </summary>
        private readonly string _langItem = "AutoUpdater";
        /// <summary>
        /// Caller-owned error list. Download, unpack, registry, Revit registration and CUI failures
        /// are appended here rather than thrown.
        /// </summary>
        private readonly List<UpdateMessages.UpdateErrors> _errors;
        /// <summary>
        /// Remote catalogue. Only entries with IsPublished are considered by the scan.
        /// </summary>
        private readonly List<FunctionDto> _remoteFunctions;
        /// <summary>
        /// Detected Autodesk products. Only AutoCAD and Revit entries with the support flag
        /// contribute external version keys.
        /// </summary>
        private readonly List<AutoDeskProduct> _autoDeskProducts;
        /// <summary>
        /// Detected Renga products. Only their presence matters; no version is compared.
        /// </summary>
        private readonly List<RengaProduct> _rengaProducts;
        /// <summary>
        /// Shared message object. The scan sets HasImportantUpdates on it, and DoInstall adds
        /// installed or available messages to it.
        /// </summary>
        private readonly UpdateMessage _updateMessage;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionsInstaller"/> class.
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="remoteFunctions"></param>
        /// <param name="autoDeskProducts"></param>
        /// <param name="rengaProducts"></param>
        /// <param name="updateMessage"></param>
        public FunctionsInstaller(
            List<UpdateMessages.UpdateErrors> errors,
            List<FunctionDto> remoteFunctions,
            List<AutoDeskProduct> autoDeskProducts,
            List<RengaProduct> rengaProducts,
            UpdateMessage updateMessage)
        {
            // The lists are stored by reference, so errors added by this class are visible to the
            // caller through the same list.
            _errors = errors;
            _remoteFunctions = remoteFunctions;
            _autoDeskProducts = autoDeskProducts;
            _rengaProducts = rengaProducts;
            _updateMessage = updateMessage;
        }

        /// <summary>
        /// Поиск новых функций, которые необходимо установить
        /// </summary>
        public void CheckForNewFunctions()
        {
            // Any exception during the scan goes to UpdaterHelpers.ProcessException and is
            // swallowed. Candidates added before the failure stay in the list.
            try
            {
                // Reset on every call so candidates from a previous scan do not carry over.
                _funcNewList = new List<FunctionsInstallItem>();

                // Registry names of functions whose library file exists. These are "Name$Version"
                // for the versioned layout and the bare name otherwise.
                var installedFuncs = new List<string>();

                // Registry names whose Remind value parses as true. Such functions are never
                // offered again by this scan.
                var funcDisabled = new List<string>();

                // Функции
                var functionsSubKey = Registry.CurrentUser.OpenSubKey("LanleTro\\Functions");

                // A missing subkey leaves both lists empty, so every matching published function
                // becomes a candidate.
                if (functionsSubKey != null)
                {
                    using (functionsSubKey)
                    {
                        foreach (var func in functionsSubKey.GetSubKeyNames())
                        {
                            using var funcSubKey = functionsSubKey.OpenSubKey(func);
                            // Child keys that cannot be opened are skipped.
                            if (funcSubKey == null)
                                continue;

                            // Если ключ не содержит значение ProductFor - это значит, что эта функция для AutoCAD, 
                            // В этом случае разворачиваем ключ
                            var productFor = funcSubKey.GetValue("ProductFor");
                            if (productFor == null)
                            {
                                // In the versioned layout, each child key is a product external
                                // version. For example, key Foo with child 2020 gives the registry
                                // name Foo$2020, the same form the remote matching below builds.
                                foreach (var version in funcSubKey.GetSubKeyNames())
                                {
                                    using var funcVersionSubKey = funcSubKey.OpenSubKey(version);
                                    if (funcVersionSubKey == null)
                                        continue;

                                    var regName = func + "$" + version;

                                    // Remind is stored as a string. A missing or unparsable value
                                    // counts as false, and bool.TryParse ignores case, so "True"
                                    // and "true" both disable the function.
                                    var remind = bool.TryParse(funcVersionSubKey.GetValue("Remind") as string, out var r) && r;

                                    if (remind)
                                        funcDisabled.Add(regName);
                                    else
                                    {
                                        // A function counts as installed only if its File value
                                        // names an existing file. An entry whose file was deleted
                                        // is treated as absent and offered again.
                                        var file = funcVersionSubKey.GetValue("File") as string;
                                        if (string.IsNullOrEmpty(file) || !File.Exists(file))
                                            continue;
                                        // The Contains check keeps duplicates out; only membership
                                        // is tested later in this method.
                                        if (!installedFuncs.Contains(regName))
                                            installedFuncs.Add(regName);
                                    }
                                }
                            }
                            else
                            {
                                // In the flat layout, used when ProductFor is present, there is
                                // one entry per function with no version. It is matched later by
                                // bare name, as Renga functions are.
                                var remind = bool.TryParse(funcSubKey.GetValue("Remind") as string, out var r) && r;

                                if (remind)
                                {
                                    if (!funcDisabled.Contains(func))
                                        funcDisabled.Add(func);
                                }
                                else
                                {
                                    var file = funcSubKey.GetValue("File") as string;
                                    if (string.IsNullOrEmpty(file) || !File.Exists(file))
                                        continue;

                                    var regName = func;
                                    if (!installedFuncs.Contains(regName))
                                        installedFuncs.Add(regName);
                                }
                            }
                        }
                    }
                }

                // Collects the distinct External keys of supported AutoCAD products. Remote
                // versions are matched against these strings exactly.
                var autocadAdskProducts = _autoDeskProducts.Where(x => x.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.AutoCAD)
                    .ToList();

                var autocadExternals = new List<string>();
                foreach (var adskProduct in autocadAdskProducts)
                {
                    // Products without the support flag are ignored, so a function is never
                    // offered for an unsupported release.
                    if (adskProduct.HasLanleTroSupport)
                        if (!autocadExternals.Contains(adskProduct.External))
                            autocadExternals.Add(adskProduct.External);
                }

                // Same collection for Revit products, kept separate so an AutoCAD external never
                // matches a Revit function.
                var revitAdskProducts = _autoDeskProducts.Where(x => x.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.Revit)
                    .ToList();

                var revitExternals = new List<string>();
                foreach (var adskProduct in revitAdskProducts)
                {
                    if (adskProduct.HasLanleTroSupport)
                        if (!revitExternals.Contains(adskProduct.External))
                            revitExternals.Add(adskProduct.External);
                }

                var rengaAdskProducts = _rengaProducts;
                // Renga functions are not versioned, so one detected Renga product is enough to
                // offer all of them.
                var hasRenga = rengaAdskProducts.Any();

                // Each published remote function is handled only by the branch matching its
                // ProductFor; any other value produces no candidate.
                foreach (var remotefunction in _remoteFunctions.Where(f => f.IsPublished))
                {
                    #region For AutoCAD
                    // Для AutoCAD
                    if (remotefunction.ProductFor == ProductFor.AutoCAD)
                    {
                        // Produces one candidate per matching external version. A function listing
                        // 2020 and 2021, with both supported and neither installed or disabled,
                        // yields two items.
                        foreach (var extVersion in remotefunction.AvailProductExternalVersion)
                        {
                            if (autocadExternals.Contains(extVersion))
                            {
                                // Отключена
                                if (funcDisabled.Contains(remotefunction.Name + "$" + extVersion))
                                {
                                    // This continue skips only this version; other versions of the
                                    // same function are still checked.
                                    continue;
                                }

                                // Отсутствует в реестре
                                if (!installedFuncs.Contains(remotefunction.Name + "$" + extVersion))
                                {
                                    // Two download addresses are built: Url in the older flat
                                    // layout and UrlNew under the product folder. DoInstall tries
                                    // UrlNew first and falls back to Url. A null Version gives an
                                    // empty last segment, for example Name_2020_.mpif.
                                    var func = new FunctionsInstallItem
                                    {
                                        ProductFor = "AutoCAD",
                                        Name = remotefunction.Name,
                                        AvailProductExternalVersion = extVersion,
                                        LocalName = Language.GetFunctionLocalName(remotefunction.Name, remotefunction.DisplayNameRu),
                                        Version = remotefunction.Version,
                                        Url = "https://lanletro.org/Downloads/Functions/" 
                                              + remotefunction.Name + "/" 
                                              + remotefunction.Name + "_"
                                              + extVersion + "_"
                                              + remotefunction.Version?.ToString() + ".mpif",
                                        UrlNew = "https://lanletro.org/Downloads/Functions/AutoCAD/"
                                                 + remotefunction.Name + "/"
                                                 + remotefunction.Name + "_"
                                                 + extVersion + "_"
                                                 + remotefunction.Version?.ToString() + ".mpif",
                                        Price = remotefunction.Price,
                                        Description = Language.GetFunctionShortDescrition(remotefunction.Name, remotefunction.Description),
                                        Author = remotefunction.Author
                                    };

                                    _funcNewList.Add(func);

                                    // Any new candidate marks the update as important.
                                    _updateMessage.HasImportantUpdates = true;
                                }
                            }
                        }
                    }
                    #endregion

                    #region For Revit
                    // Для Revit
                    if (remotefunction.ProductFor == ProductFor.Revit)
                    {
                        foreach (var extVersion in remotefunction.AvailProductExternalVersion)
                        {
                            if (revitExternals.Contains(extVersion))
                            {
                                // Отключена
                                if (funcDisabled.Contains(remotefunction.Name + "$" + extVersion))
                                {
                                    continue;
                                }

                                // Отсутствует в реестре
                                if (!installedFuncs.Contains(remotefunction.Name + "$" + extVersion))
                                {
                                    // Revit items also carry AddInId and AppFullClassName, which
                                    // DoInstall uses to register the application. Only Url is set
                                    // here.
                                    var func = new FunctionsInstallItem
                                    {
                                        ProductFor = "Revit",
                                        Name = remotefunction.Name,
                                        AvailProductExternalVersion = extVersion,
                                        LocalName = Language.GetFunctionLocalName(remotefunction.Name, remotefunction.DisplayNameRu),
                                        Version = remotefunction.Version,
                                        Url = "https://lanletro.org/Downloads/Functions/Revit/"
                                              + remotefunction.Name + "/"
                                              + remotefunction.Name + "_"
                                              + extVersion + "_"
                                              + remotefunction.Version?.ToString() + ".mpif",
                                        Price = remotefunction.Price,
                                        Description = Language.GetFunctionShortDescrition(remotefunction.Name, remotefunction.Description),
                                        Author = remotefunction.Author,
                                        AddInId = remotefunction.AddInId,
                                        AppFullClassName = remotefunction.AppFullClassName
                                    };

                                    _funcNewList.Add(func);
                                    
                                    _updateMessage.HasImportantUpdates = true;
                                }
                            }
                        }
                    }
                    #endregion

                    #region For Renga
                    // Для Renga
                    if (remotefunction.ProductFor == ProductFor.Renga)
                    {
                        if (hasRenga)
                        {
                            // Отключена
                            if (funcDisabled.Contains(remotefunction.Name))
                            {
                                // Here continue moves on to the next remote function, since the
                                // Renga branch is the last one in the loop body.
                                continue;
                            }

                            // Отсутствует в реестре
                            if (!installedFuncs.Contains(remotefunction.Name))
                            {
                                // AvailProductExternalVersion is empty for Renga, so the local
                                // file name built in DoInstall has two adjacent underscores, for
                                // example Name__<version>.mpif.
                                var func = new FunctionsInstallItem
                                {
                                    ProductFor = "Renga",
                                    Name = remotefunction.Name,
                                    AvailProductExternalVersion = string.Empty,
                                    LocalName = Language.GetFunctionLocalName(remotefunction.Name, remotefunction.DisplayNameRu),
                                    Version = remotefunction.Version,
                                    Url = "https://lanletro.org/Downloads/Functions/Renga/" 
                                          + remotefunction.Name + "/" 
                                          + remotefunction.Name + "_"
                                          + remotefunction.Version?.ToString() + ".mpif",
                                    Price = remotefunction.Price,
                                    Description = Language.GetFunctionShortDescrition(remotefunction.Name, remotefunction.Description),
                                    Author = remotefunction.Author
                                };

                                _funcNewList.Add(func);
                                
                                _updateMessage.HasImportantUpdates = true;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception, false);
            }
        }

        /// <summary>
        /// Запрос у пользователя разрешения на установку новых функций
        /// </summary>
        /// <returns></returns>
        public bool AskingForInstall(UpdateMessage updateMessage)
        {
            // Returns true only when the user confirms the dialog. An empty list, an open host
            // application or a cancelled dialog all give false.
            var status = false;
            if (!_funcNewList.Any())
                return false;
            
            // Сразу добавим сообщения, чтобы не запрашивать дважды
            if (DependencyAppsWorkStatus.IsAnyOpen())
            {
                // With a host application open, nothing is shown. Each candidate becomes an
                // available-function message on the passed object, which may differ from the one
                // held in _updateMessage.
                _funcNewList.ForEach(f => updateMessage.AddMessageAboutAvailableNewFunction(f.Name, f.LocalName, f.Version.ToString(), f.ProductFor, f.AvailProductExternalVersion));
            }
            else
            {
                // Global flag raised before the dialog is shown. This method clears it in the
                // confirmed branch.
                UpdaterHelpers.IsAskingUserForInstallNewFunctions = true;
                
                var win = new NewFunctions { Functions = _funcNewList };
                // ShowDialog returns a nullable bool, and only an explicit true counts as
                // confirmation.
                var showDialog = win.ShowDialog();
                if (showDialog != null && showDialog.Value)
                {
                    // The dialog's list replaces the candidates, so per-item Install and Remind
                    // choices made there drive DoInstall and AddToRegistry.
                    _funcNewList = win.Functions;
                    status = true;

                    UpdaterHelpers.IsAskingUserForInstallNewFunctions = false;
                }
                else
                {
                    // On cancel, the candidates are reported as available instead, so they still
                    // reach the user through the update messages.
                    _funcNewList.ForEach(f => updateMessage.AddMessageAboutAvailableNewFunction(f.Name, f.LocalName, f.Version.ToString(), f.ProductFor, f.AvailProductExternalVersion));
                }
            }

            return status;
        }

        /// <summary>
        /// Установка новых функций
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DoInstall([CanBeNull] ProgressWindow progressWindow)
        {
            // Becomes true once at least one package installs successfully. Per-item failures are
            // recorded in _errors and do not change the result.
            var installedNewFunctions = false;

            try
            {
                if (!_funcNewList.Any())
                    return false;
                
                // Сразу добавим сообщения, чтобы не запрашивать дважды
                if (DependencyAppsWorkStatus.IsAnyOpen())
                {
                    // Same fallback as in AskingForInstall, but the messages go to the
                    // _updateMessage field. Nothing is downloaded, and the installation directory
                    // is left untouched.
                    _funcNewList.ForEach(f => _updateMessage.AddMessageAboutAvailableNewFunction(f.Name, f.LocalName, f.Version.ToString(), f.ProductFor, f.AvailProductExternalVersion));
                }
                else
                {
                    try
                    {
                        // The window is optional. Every UI update is guarded, so installation also
                        // runs without it.
                        if (progressWindow != null)
                        {
                            // Maximum counts all items, but the counter advances only for items
                            // being installed. The bar can therefore stop short of full when some
                            // items are unchecked.
                            progressWindow.ProgressBar.Maximum = _funcNewList.Count;
                        }

                        var i = 0;

                        foreach (var func in _funcNewList)
                        {
                            // Unchecked items are not downloaded but are still written to the
                            // registry with their Remind value. A Remind of true then keeps them
                            // out of future scans.
                            if (!func.Install)
                            {
                                AddFunctionToRegistry(func);
                            }
                            else
                            {
                                // Установка
                                i++;
                                if (progressWindow != null)
                                {
                                    // Progress text is the localized p3 item followed by the
                                    // function name.
                                    progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p3") + " " + func.Name;
                                    progressWindow.ProgressBar.Value = i;
                                    // A synchronous Invoke of an empty action at Render priority
                                    // lets the dispatcher process queued rendering first. This
                                    // makes the new text and value appear before the blocking
                                    // download starts.
                                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                }

                                var url = func.Url;
                                var newUrl = func.UrlNew;
                                // The local file is Name_External_Version.mpif in the installation
                                // directory, for example Foo_2020_1.2.mpif. For Renga, the empty
                                // external gives Foo__1.2.mpif.
                                var newFile = Path.Combine(UpdaterSettings.InstallationDirectory, func.Name + "_" + func.AvailProductExternalVersion + "_" + func.Version?.ToString() + ".mpif");
                                // One web client serves both download attempts and is disposed
                                // before installation begins.
                                using (var client = WebUtils.GetWebClient())
                                {
                                    var hasNewUrl = true;
                                    
                                    try
                                    {
                                        // Any failure on the newer address is swallowed and only
                                        // triggers the fallback to Url.
                                        client.DownloadFile(newUrl, newFile);
                                    }
                                    catch
                                    {
                                        hasNewUrl = false;
                                    }

                                    if (!hasNewUrl)
                                    {
                                        try
                                        {
                                            // A failure of the fallback is recorded as a download
                                            // error, reported to AppMetrica and logged. Processing
                                            // then continues with the existence check below.
                                            client.DownloadFile(url, newFile);
                                        }
                                        catch (Exception exception)
                                        {
                                            _errors.Add(UpdateMessages.UpdateErrors.FunctionsErrorDownload);

                                            AppMetrica.SendException(exception, "DoInstall");
                                            ErrorsLogger.AddExceptionToLog(exception);
                                        }
                                    }
                                }

                                // Installation is attempted only when a file is present at the
                                // target path.
                                if (File.Exists(newFile))
                                {
                                    // Exceptions from this call are not caught per item. One
                                    // therefore reaches the surrounding catch and ends the loop
                                    // for all remaining items.
                                    var success = await UpdaterHelpers.InstallMpifNoCatch(new[] { newFile }, true);
                                    if (success)
                                    {
                                        _updateMessage.AddMessageAboutInstalledNewFunction(func.Name, func.LocalName, func.Version.ToString(), func.ProductFor, func.AvailProductExternalVersion);

                                        // A registry write failure does not undo the install; it
                                        // only adds a config-file error.
                                        if (!AddFunctionToRegistry(func))
                                            _errors.Add(UpdateMessages.UpdateErrors.FunctionErrorUpdateConfigFile);
                                        
                                        // Registry revit application
                                        if (!string.IsNullOrEmpty(func.AddInId) && !string.IsNullOrEmpty(func.AppFullClassName))
                                        {
                                            // In CheckForNewFunctions, only Revit items receive
                                            // these two values. The library is located after
                                            // unpacking because its path goes into the
                                            // registration.
                                            var filePath = FindFunctionFile(func);
                                            // FindFunctionFile returns an empty string when
                                            // nothing matches, which File.Exists reports as false,
                                            // so registration is skipped.
                                            if (File.Exists(filePath))
                                            {
                                                AutodeskProductsService.RegistryRevitApplicationFunction(
                                                    func.AvailProductExternalVersion, 
                                                    func.Name, 
                                                    filePath, 
                                                    func.AddInId,
                                                    func.AppFullClassName, 
                                                    func.Author,
                                                    _errors);
                                            }
                                        }
                                        
                                        installedNewFunctions = true;
                                    }
                                    else
                                    {
                                        // The package was downloaded but not installed, so nothing
                                        // is written to the registry for this item.
                                        _errors.Add(UpdateMessages.UpdateErrors.ErrorUnpackingFiles);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // An unexpected exception stops the rest of the batch. It is shown as an
                        // error balloon with the exception message, then reported and logged.
                        App.NotifyIcon.ShowBalloonTip(
                            Language.GetItem(_langItem, "h32"),
                            exception.Message,
                            BalloonIcon.Error);

                        AppMetrica.SendException(exception, "DoInstall");
                        ErrorsLogger.AddExceptionToLog(exception);
                    }
                    finally
                    {
                        // The installation directory is deleted recursively whether the loop
                        // finished or failed, which removes every downloaded package.
                        if (Directory.Exists(UpdaterSettings.InstallationDirectory))
                            Directory.Delete(UpdaterSettings.InstallationDirectory, true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures outside the inner handler, such as a null candidate list, are passed to
                // ProcessException and the method returns false.
                UpdaterHelpers.ProcessException(exception, false);
            }

            return installedNewFunctions;
        }

        /// <summary>
        /// Добавление функции из списка на добавление в реестр
        /// </summary>
        public void AddToRegistry()
        {
            // Writes every candidate, installed or not, to the registry. Individual failures are
            // handled inside AddFunctionToRegistry and do not stop the others.
            _funcNewList.ForEach(f => { AddFunctionToRegistry(f); });
        }

        /// <summary>
        /// Returns false instead of throwing, so DoInstall can record a config-file error and
        /// continue.
        /// </summary>
        private bool AddFunctionToRegistry(FunctionsInstallItem func)
        {
            try
            {
                // The enabled flag is always the string form of true. The path comes from
                // FindFunctionFile and is empty when no library was found; with Remind false, the
                // next scan then treats the function as not installed.
                RegistryData.SaveFunctionData(
                        func.Name, 
                        true.ToString(), 
                        func.ProductFor, 
                        func.AvailProductExternalVersion, 
                        FindFunctionFile(func),
                        func.Remind.ToString(), 
                        func.Version.ToString());
                return true;
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception, false);
                return false;
            }
        }

        /// <summary>
        /// Заполнение CUI файла для MP Functions
        /// </summary>
        /// <param name="productFor"></param>
        public void FillStandardCui(string productFor)
        {
            // The outer try only swallows anything thrown by the inner catch block itself.
            try
            {
                try
                {
                    // XML файл, в котором перечислены все функции 
                    var url = "https://lanletro.org/Downloads/StandardCUI.xml";
                    // Equals is case-sensitive, so only the exact string Revit selects the Revit
                    // list. Any other value, including Renga, uses the default list and saves
                    // under AutoCAD. A null productFor throws here and is recorded as a read
                    // error.
                    if (productFor.Equals("Revit"))
                        url = "https://lanletro.org/Downloads/StandardCUIRevit.xml";

                    var downloadString = string.Empty;
                    using (var client = WebUtils.GetWebClient())
                    {
                        // The whole XML is fetched into memory before parsing; a network failure
                        // lands in the inner catch.
                        downloadString = client.DownloadString(url);
                    }

                    // XElement.Parse throws on empty or malformed content, and the inner catch
                    // then records a read error.
                    var allCui = XElement.Parse(downloadString);

                    var cuiRootName = productFor.Equals("Revit") ? "CUIRevit" : "CUI";
                    // The result is rebuilt from scratch under a product-specific root name.
                    // Functions that are not available locally are dropped rather than marked.
                    var resultCui = new XElement(cuiRootName);

                    // Групы
                    foreach (var xGroup in allCui.Elements("Group"))
                    {
                        var group = new XElement("Group");
                        // A missing GroupName yields null, and SetAttributeValue with null leaves
                        // the attribute off.
                        group.SetAttributeValue("GroupName", xGroup.Attribute("GroupName")?.Value);

                        // Функции
                        foreach (var xFunction in xGroup.Elements("Function"))
                        {
                            // Если dll файл существует и функция включена
                            if (RegistryData.FunctionFileExistAndOn(xFunction.Attribute("Name")?.Value))
                            {
                                // Only Name and WH are copied; any other attributes on the source
                                // element are not carried over.
                                var function = new XElement("Function");
                                function.SetAttributeValue("Name", xFunction.Attribute("Name")?.Value);
                                function.SetAttributeValue("WH", xFunction.Attribute("WH")?.Value);

                                // Подфункции
                                foreach (var xSub in xFunction.Elements("SubFunction"))
                                {
                                    // Subfunctions are copied by name only, and all of them are
                                    // kept whenever their parent function is.
                                    var sub = new XElement("SubFunction");
                                    sub.SetAttributeValue("Name", xSub.Attribute("Name")?.Value);

                                    function.Add(sub);
                                }

                                group.Add(function);
                            }
                        }

                        // Groups with no kept functions are dropped. For example, a group listing
                        // three functions of which one is present and enabled is kept with that
                        // single entry, while a group with none disappears.
                        if (group.HasElements)
                            resultCui.Add(group);
                    }

                    // The filtered tree is stored through RegistryData under the product key Revit
                    // or AutoCAD.
                    RegistryData.SaveCuiFromXElement(productFor.Equals("Revit") ? "Revit" : "AutoCAD", resultCui);
                }
                catch (Exception exception)
                {
                    // Download, parse and save failures all end up as the same read error for the
                    // caller.
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);

                    UpdaterHelpers.ProcessException(exception, false);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Поиск файла библиотеки функции в папке функций
        /// </summary>
        /// <param name="func"></param>
        public static string FindFunctionFile(FunctionsInstallItem func)
        {
            // Searched recursively under the Functions folder of UpdaterSettings.CurDir.
            var functionsDir = Path.Combine(UpdaterSettings.CurDir, "Functions");
            if (Directory.Exists(functionsDir))
            {
                // Returns the first match in the order Directory.GetFiles yields the files, with
                // both candidate names tried against each file.
                foreach (var file in Directory.GetFiles(functionsDir, "*.dll", SearchOption.AllDirectories))
                {
                    var fileInfo = new FileInfo(file);

                    // The versioned name is tried first, for example Foo_2020.dll for external
                    // 2020, or Foo_.dll for a Renga item with an empty external.
                    if (fileInfo.Name.Equals(func.Name + "_" + func.AvailProductExternalVersion + ".dll"))
                        return fileInfo.FullName;

                    // The unversioned Foo.dll also matches. If both Foo.dll and Foo_2020.dll
                    // exist, whichever is enumerated first is returned.
                    if (fileInfo.Name.Equals(func.Name + ".dll"))
                        return fileInfo.FullName;
                }
            }

            // Returns an empty string, not null, when the folder or a matching file is missing.
            return string.Empty;
        }
    }
}

/*
 * Finds which published function packages from the server are newer than the copies installed
 * under the Functions folder, then downloads and installs them. CheckFunctionsUpdates fills
 * _funcUpdateList, so it must run before UpdateFunctions, which reads that list and does nothing
 * when it is null or empty. An installed version is read from the DLL's file version info first
 * and from registry data as a fallback. Both methods write into the caller's error list and
 * UpdateMessage, which collect what was found or installed and whether any update counts as
 * important.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using JetBrains.Annotations;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Xaml;

// ReSharper disable InconsistentNaming
namespace rensaRen.Updaters
{
    public class FunctionsUpdater
    {
        /// <summary>
        /// Candidates found by the last CheckFunctionsUpdates run, one per function and product
        /// version pair that needs updating. It is null until that method runs and is replaced, not
        /// appended to, on each run.
        /// </summary>
        private List<FunctionsUpdateItem> _funcUpdateList;
        private readonly string _langItem = "AutoUpdater";
        /// <summary>
        /// Owned by the caller. Download, unpacking and config-saving failures are appended here
        /// and nothing is removed.
        /// </summary>
        private readonly List<UpdateMessages.UpdateErrors> _errors;
        private readonly List<FunctionDto> _remoteFunctions;
        private readonly UpdateMessage _updateMessage;

        public FunctionsUpdater(
            List<UpdateMessages.UpdateErrors> errors,
            List<FunctionDto> remoteFunctions,
            UpdateMessage updateMessage)
        {
            _errors = errors;
            _remoteFunctions = remoteFunctions;
            _updateMessage = updateMessage;
        }

        /// <summary>
        /// Functions with product versions yield one candidate per version, matched against DLLs
        /// whose path contains both the name and that version. Functions without product versions
        /// yield one candidate matched by name alone. Any exception ends the whole check and goes
        /// to ProcessException, and candidates added before it stay in the list. For example, a
        /// missing Functions folder makes Directory.GetFiles throw.
        /// </summary>
        public void CheckFunctionsUpdates()
        {
            try
            {
                // The list is reset first so that an early return or exception leaves an empty or
                // partial list, not results from a previous call.
                _funcUpdateList = new List<FunctionsUpdateItem>();
                if (_remoteFunctions == null)
                    return;
                foreach (var mpFunction in _remoteFunctions.Where(f => f.IsPublished))
                {
                    // A non-empty list means the function has a separate build per host product
                    // version. An empty or null list takes the else branch below.
                    var locVersionList = mpFunction.AvailProductExternalVersion;
                    if (locVersionList != null &&
                        locVersionList.Any())
                    {
                        foreach (var locVersion in locVersionList)
                        {
                            // ProductFor holds the product's ToString text, and each branch below
                            // compares that text exactly and case-sensitively.
                            var updFunc = new FunctionsUpdateItem
                            {
                                ProductFor = mpFunction.ProductFor.ToString(),
                                Name = mpFunction.Name,
                                AvailProductExternalVersion = locVersion,
                                LocalName = Language.GetFunctionLocalName(mpFunction.Name, mpFunction.DisplayNameRu),
                                Version = mpFunction.Version
                            };
                            if (updFunc.ProductFor.Equals("AutoCAD"))
                            {
                                updFunc.Url = string.Format(@"https://lanletro.example/Downloads/Functions/{0}/{1}_{2}_{3}.mpif",
                                    updFunc.Name, updFunc.Name, locVersion, updFunc.Version);
                                updFunc.UrlNew = string.Format(
                                    @"https://lanletro.example/Downloads/Functions/AutoCAD/{0}/{1}_{2}_{3}.mpif",
                                    updFunc.Name, updFunc.Name, locVersion, updFunc.Version);
                            }

                            // This product gets only Url. A product text that matches neither
                            // branch leaves both addresses unset.
                            if (updFunc.ProductFor.Equals("Revit"))
                            {
                                updFunc.Url = string.Format(@"https://lanletro.example/Downloads/Functions/Revit/{0}/{1}_{2}_{3}.mpif",
                                    updFunc.Name, updFunc.Name, locVersion, updFunc.Version);
                            }

                            // The folder is rescanned for every candidate. A path qualifies when
                            // its lower-cased form contains the lower-cased name and the product
                            // version text, for example ...\functions\foo\foo_2020.dll for Foo and
                            // 2020.
                            foreach (var locFunc in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Functions"), "*.dll", SearchOption.AllDirectories))
                            {
                                if (locFunc.ToLower().Contains(updFunc.Name.ToLower()) &&
                                    locFunc.ToLower().Contains(locVersion))
                                {
                                    var myFileVersionInfo = FileVersionInfo.GetVersionInfo(locFunc);
                                    if (!string.IsNullOrEmpty(myFileVersionInfo.ProductName) &&
                                        myFileVersionInfo.ProductName.Equals("LanleTro") &&
                                        Version.TryParse(myFileVersionInfo.ProductVersion, out var locFuncVers) &&
                                        updFunc.Version > locFuncVers)
                                    {
                                        _funcUpdateList.Add(updFunc);
                                        if (UpdaterHelpers.IsImportantUpdate(updFunc.Version, locFuncVers))
                                            _updateMessage.HasImportantUpdates = true;
                                        // Stopping at the first qualifying file adds the candidate
                                        // at most once.
                                        break;
                                    }
                                    // try check by registry
                                    else if (NeedUpdateByRegistryCheck(updFunc.Name, updFunc.AvailProductExternalVersion, updFunc.Version, out var localVersion))
                                    {
                                        // Reached when the file info did not show an older copy
                                        // but the registry record does.
                                        _funcUpdateList.Add(updFunc);
                                        if (UpdaterHelpers.IsImportantUpdate(updFunc.Version, localVersion))
                                            _updateMessage.HasImportantUpdates = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // AvailProductExternalVersion stays empty here. Because of that, the
                        // downloaded file name later contains a double underscore and the result
                        // message shows no version list.
                        var updFunc = new FunctionsUpdateItem
                        {
                            ProductFor = mpFunction.ProductFor.ToString(),
                            Name = mpFunction.Name,
                            AvailProductExternalVersion = string.Empty,
                            LocalName = Language.GetFunctionLocalName(mpFunction.Name, mpFunction.DisplayNameRu),
                            Version = mpFunction.Version
                        };
                        if (updFunc.ProductFor.Equals("Renga"))
                        {
                            updFunc.Url = $@"https://lanletro.example/Downloads/Functions/Renga/{updFunc.Name}/{updFunc.Name}_{updFunc.Version}.mpif";
                        }
                        foreach (var locFunc in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Functions"), "*.dll", SearchOption.AllDirectories))
                        {
                            // Matched by name alone. Files are checked in order until one shows an
                            // older version by file info or by registry data.
                            if (locFunc.ToLower().Contains(updFunc.Name.ToLower()))
                            {
                                var myFileVersionInfo = FileVersionInfo.GetVersionInfo(locFunc);
                                if (!string.IsNullOrEmpty(myFileVersionInfo.ProductName) &&
                                    myFileVersionInfo.ProductName.Equals("LanleTro") &&
                                    Version.TryParse(myFileVersionInfo.ProductVersion, out var locFuncVers) &&
                                    updFunc.Version > locFuncVers)
                                {
                                    _funcUpdateList.Add(updFunc);
                                    if (UpdaterHelpers.IsImportantUpdate(updFunc.Version, locFuncVers))
                                        _updateMessage.HasImportantUpdates = true;
                                    break;
                                }
                                // try check by registry
                                else if (NeedUpdateByRegistryCheck(updFunc.Name, updFunc.AvailProductExternalVersion, updFunc.Version, out var localVersion))
                                {
                                    // Same registry fallback as above, with the empty product
                                    // version passed to the lookup unchanged.
                                    _funcUpdateList.Add(updFunc);
                                    if (UpdaterHelpers.IsImportantUpdate(updFunc.Version, localVersion))
                                        _updateMessage.HasImportantUpdates = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdaterHelpers.ProcessException(ex, false);
            }
        }

        /// <summary>
        /// When a dependent application is open, or automatic install is off and the user answers
        /// No, each candidate is only recorded as available. Otherwise each package is downloaded
        /// into InstallationDirectory and installed, and its version and DLL path are saved to
        /// registry data. progressWindow may be null, in which case no progress is shown.
        /// </summary>
        public async Task UpdateFunctions([CanBeNull]ProgressWindow progressWindow)
        {
            try
            {
                if (_funcUpdateList != null &&
                    _funcUpdateList.Any())
                {
                    // Nothing is installed while a dependent application is open. The updates are
                    // reported instead, so they appear in the result message.
                    if (Helpers.DependencyAppsWorkStatus.IsAnyOpen())
                    {
                        _funcUpdateList.ForEach(f => _updateMessage.AddMessageAboutAvailableFunctionUpdate(f.Name, f.LocalName, f.Version.ToString(), f.ProductFor, f.AvailProductExternalVersion));
                        return;
                    }

                    // With auto-install off, the user is asked once for the whole list, not once
                    // per function.
                    var doUpdate = UpdaterSettings.UpdatesAutoInstall;
                    if (!doUpdate)
                    {
                        if (MessageBox.Show(Language.GetItem(_langItem, "msg17"), "LanleTro", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            doUpdate = true;
                        }
                        else
                        {
                            _funcUpdateList.ForEach(f => _updateMessage.AddMessageAboutAvailableFunctionUpdate(f.Name, f.LocalName, f.Version.ToString(), f.ProductFor, f.AvailProductExternalVersion));
                            return;
                        }
                    }

                    if (doUpdate)
                    {
                        try
                        {
                            if (progressWindow != null)
                            {
                                // The maximum is the item count and the value is the 1-based index
                                // set before each download, so item 2 of 4 shows half the bar.
                                progressWindow.ProgressBar.Maximum = _funcUpdateList.Count;
                            }

                            var i = 0;
                            foreach (var function in _funcUpdateList)
                            {
                                i++;
                                if (progressWindow != null)
                                {
                                    progressWindow.TbProgress.Text = Language.GetItem(_langItem, "p2") + " " + function.Name;
                                    progressWindow.ProgressBar.Value = i;
                                    // Invoking an empty action at Render priority lets the
                                    // dispatcher process pending work down to rendering. This
                                    // draws the new text and bar value before the synchronous
                                    // download starts.
                                    progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                }

                                var newFile = Path.Combine(UpdaterSettings.InstallationDirectory, function.Name + "_" + $"{function.AvailProductExternalVersion}" + $"_{function.Version}" + ".mpif");
                                using (var client = WebUtils.GetWebClient())
                                {
                                    bool hasNewUrl;
                                    // Any exception from the UrlNew attempt switches to Url. Only
                                    // a failure of Url counts as a download error.
                                    try
                                    {
                                        client.DownloadFile(function.UrlNew, newFile);
                                        hasNewUrl = true;
                                    }
                                    catch
                                    {
                                        hasNewUrl = false;
                                    }

                                    if (!hasNewUrl)
                                    {
                                        try
                                        {
                                            client.DownloadFile(function.Url, newFile);
                                        }
                                        catch (Exception exception)
                                        {
                                            // The error is recorded and the loop goes on. The
                                            // File.Exists check below decides whether this item is
                                            // installed.
                                            _errors.Add(UpdateMessages.UpdateErrors.FunctionsErrorDownload);
                                            AppMetrica.SendException(exception, "UpdateFunctions");
                                            ErrorsLogger.AddExceptionToLog(exception);
                                        }
                                    }
                                }

                                if (File.Exists(newFile))
                                {
                                    // Only a successful install is reported as installed and gets
                                    // its registry data updated. A false result counts as an
                                    // unpacking error.
                                    if (await UpdaterHelpers.InstallMpifNoCatch(new[] { newFile }, true, false))
                                    {
                                        _updateMessage.AddMessageAboutInstalledFunctionUpdate(function.Name, function.LocalName, function.Version.ToString(), function.ProductFor, function.AvailProductExternalVersion);

                                        // Update local config data
                                        if (!RegistryData.SaveFunctionVersionData(function.Name, function.AvailProductExternalVersion, function.Version.ToString()))
                                            _errors.Add(UpdateMessages.UpdateErrors.FunctionErrorUpdateConfigFile);

                                        // Update local function path
                                        var localFilePath = FindInstalledFile(function);
                                        // FindInstalledFile returns an empty string when no DLL is
                                        // found, which fails this check, so no path is saved.
                                        if (File.Exists(localFilePath))
                                        {
                                            if (!RegistryData.SaveFunctionFileData(function.Name, function.AvailProductExternalVersion, localFilePath))
                                                _errors.Add(UpdateMessages.UpdateErrors.FunctionErrorUpdateConfigFile);
                                        }
                                    }
                                    else
                                    {
                                        _errors.Add(UpdateMessages.UpdateErrors.ErrorUnpackingFiles);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // An exception stops the remaining items. It is shown as a tray
                            // balloon and processed, and the finally block still removes the
                            // download directory.
                            App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);
                            UpdaterHelpers.ProcessException(exception, false);
                        }
                        finally
                        {
                            // The recursive delete removes every downloaded package, including any
                            // that failed to install.
                            if (Directory.Exists(UpdaterSettings.InstallationDirectory))
                                Directory.Delete(UpdaterSettings.InstallationDirectory, true);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception, false);
            }
        }

        /// <summary>
        /// Looks for the installed DLL in the product's folder layout. For the first product it
        /// tries the product subfolder and then the layout without it. Any other product text, or
        /// no file found, gives an empty string.
        /// </summary>
        private string FindInstalledFile(FunctionsUpdateItem function)
        {
            // auto cad
            if (function.ProductFor == "AutoCAD")
            {
                var file = Path.Combine(UpdaterSettings.CurDir, "Functions", "AutoCAD", function.Name, $"{function.Name}_{function.AvailProductExternalVersion}.dll");
                if (File.Exists(file)) return file;

                file = Path.Combine(UpdaterSettings.CurDir, "Functions", function.Name, $"{function.Name}_{function.AvailProductExternalVersion}.dll");
                if (File.Exists(file)) return file;
            }

            // revit
            if (function.ProductFor == "Revit")
            {
                var file = Path.Combine(UpdaterSettings.CurDir, "Functions", "Revit", function.Name, $"{function.Name}_{function.AvailProductExternalVersion}.dll");
                if (File.Exists(file)) return file;
            }

            // renga
            if (function.ProductFor == "Renga")
            {
                var file = Path.Combine(UpdaterSettings.CurDir, "Functions", "Renga", function.Name, $"{function.Name}.dll");
                if (File.Exists(file)) return file;
            }

            return string.Empty;
        }

        /// <summary>
        /// One candidate update. UrlNew is the preferred address and Url the fallback; depending on
        /// the product, either may be unset.
        /// </summary>
        internal class FunctionsUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public string AvailProductExternalVersion { get; set; }
            public string ProductFor { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
            public string UrlNew { get; set; }
        }

        private bool NeedUpdateByRegistryCheck(string funcName, string availProductVersion, Version remoteVersion, out Version localVersion)
        {
            localVersion = RegistryData.GetFunctionVersion(funcName, availProductVersion);
            if (localVersion != null && remoteVersion > localVersion)
                return true;
            return false;
        }
    }
}

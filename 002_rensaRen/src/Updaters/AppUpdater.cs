/*
 * Works out which of six downloadable components need installing, then downloads and installs
 * them. CheckAppUpdates must run first. It rebuilds the static _appUpdatesList by comparing each
 * remote ComponentDto version with a version read from disk: a file version, or an XML attribute
 * for DwgBase. An ApplicationsUpdateItem is queued when the remote version is newer, the local
 * file is missing, or an expected per-product extension DLL is absent, and HasImportantUpdates may
 * be raised on the shared UpdateMessage. UpdateApps then either only reports the queued items, or
 * downloads each .mpif package and passes it to UpdaterHelpers.InstallMpifNoCatch. Failures go to
 * the caller's _errors list, and caught exceptions go to UpdaterHelpers.ProcessException.
 */
namespace rensaRen.Updaters
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using JetBrains.Annotations;
    using Helpers;
    using Hardcodet.Wpf.TaskbarNotification;
    using Products;
    using Web;
    using Web.Dto;
    using Web.Dto.Enums;
    using Xaml;
    using System.Xml.Linq;

    /// <summary>
    /// Класс проверки и установки обновлений приложений
    /// </summary>
    public class AppUpdater
    {
        /// <summary>
        /// Section key passed to every Language.GetItem call in this class, such as "msg12",
        /// "msg14", "h32", "h34" and "h35".
        /// </summary>
        private static readonly string _langItem = "AutoUpdater";
        /// <summary>
        /// Caller-owned list that this class only appends to and never clears. It receives
        /// ErrorReadingFileOnSite from the checks, and download and unpacking errors from
        /// UpdateApps.
        /// </summary>
        private readonly List<UpdateMessages.UpdateErrors> _errors;
        /// <summary>
        /// Read only by IfMissedExtDll, to learn which per-product extension DLLs ought to exist in
        /// the Extensions folder.
        /// </summary>
        private readonly List<AutoDeskProduct> _autodeskProducts;
        /// <summary>
        /// Remote component descriptors. Each check takes only the first entry with its
        /// ComponentType, so any later duplicates of a type are ignored.
        /// </summary>
        private readonly List<ComponentDto> _components;
        /// <summary>
        /// Collects the "available" and "installed" messages, and carries the HasImportantUpdates
        /// flag that the checks set but never reset.
        /// </summary>
        private readonly UpdateMessage _updateMessage;
        /// <summary>
        /// Static, so it is shared by every AppUpdater instance: a CheckAppUpdates call on any
        /// instance replaces the list that every instance's UpdateApps will read.
        /// </summary>
        private static List<ApplicationsUpdateItem> _appUpdatesList;

        /// <summary>
        /// Stores the caller's list references as given, so errors appended here are visible to the
        /// caller through the same list objects.
        /// </summary>
        public AppUpdater(
            List<UpdateMessages.UpdateErrors> errors,
            List<AutoDeskProduct> autodeskProducts,
            List<ComponentDto> components,
            UpdateMessage updateMessage)
        {
            _errors = errors;
            _autodeskProducts = autodeskProducts;
            _components = components;
            _updateMessage = updateMessage;
        }

        /// <summary>
        /// Проверка доступности обновлений. Заполняет список _appUpdatesList
        /// </summary>
        public void CheckAppUpdates()
        {
            // A fresh list on each call keeps repeated checks from queuing the same component
            // twice. The order of the six checks below is also the order in which UpdateApps
            // installs them.
            _appUpdatesList = new List<ApplicationsUpdateItem>();

            // Each check has its own try/catch, so one failing component does not stop the rest.
            // This outer catch handles failures in the lookups themselves; a null _components, for
            // example, makes FirstOrDefault throw and skips the remaining checks.
            try
            {
                // Конфигуратор
                CheckConfiguratorVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.Configurator));

                // Менеджер расширений для AutoCAD
                CheckExtAutocadDllsVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtAutocadDlls));

                // Менеджер расширений для Revit
                CheckExtRevitDllsVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtRevitDlls));

                // Менеджер расширений для Renga
                CheckExtRengaDllsVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.ExtRengaDlls));

                // Data
                CheckDataVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.Data));

                // DwgBase
                CheckDwgBaseVersion(
                    _components.FirstOrDefault(c => c.ComponentType == ComponentType.DwgBase));
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Обновление приложения
        /// </summary>
        public async Task UpdateApps([CanBeNull] ProgressWindow progressWindow)
        {
            // Expects CheckAppUpdates to have run. Before that the static list is null, the Any()
            // call throws, and the outer catch routes the exception to ProcessException.
            try
            {
                // With nothing queued, the method returns without prompting, and the installation
                // directory is not deleted, because that cleanup sits inside the doUpdate branch.
                if (_appUpdatesList.Any())
                {
                    // While any dependent application is open, nothing is installed; every queued
                    // item is only reported as available.
                    if (DependencyAppsWorkStatus.IsAnyOpen())
                    {
                        _appUpdatesList.ForEach(item =>
                            _updateMessage.AddMessageAboutAvailableComponent(item.LocalName, item.Version.ToString()));
                    }
                    else
                    {
                        // When the auto-install setting is on, the prompt is skipped and
                        // installation proceeds directly.
                        var doUpdate = UpdaterSettings.UpdatesAutoInstall;

                        if (!doUpdate)
                        {
                            // Any answer other than Yes, including closing the box, falls to the
                            // else branch and only reports the items.
                            if (MessageBox.Show(
                                    Language.GetItem(_langItem, "msg12"),
                                    "LanleTro",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question)
                                == MessageBoxResult.Yes)
                            {
                                doUpdate = true;
                            }
                            else
                            {
                                _appUpdatesList.ForEach(item =>
                                    _updateMessage.AddMessageAboutAvailableComponent(item.LocalName, item.Version.ToString()));
                            }
                        }

                        if (doUpdate)
                        {
                            try
                            {
                                if (progressWindow != null)
                                {
                                    // The bar's range equals the item count, and Value is set to
                                    // the 1-based index. For example, with 3 items the bar steps
                                    // through 1, 2 and 3, reaching full just before the last
                                    // package installs.
                                    progressWindow.ProgressBar.Maximum = _appUpdatesList.Count;
                                }

                                var index = 0;
                                foreach (var app in _appUpdatesList)
                                {
                                    index++;
                                    if (progressWindow != null)
                                    {
                                        progressWindow.TbProgress.Text = Language.GetItem(_langItem, "msg14") + " " + app.LocalName;
                                        progressWindow.ProgressBar.Value = index;

                                        // Invoking an empty action at Render priority processes
                                        // the pending layout and render work first, so the new
                                        // text and bar value appear before the synchronous
                                        // download blocks this thread.
                                        progressWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
                                    }

                                    // The file is named from the item's Name, e.g. "Data" gives
                                    // Data.mpif in the installation directory. The six Names
                                    // differ, so packages never overwrite each other.
                                    var newFile = Path.Combine(UpdaterSettings.InstallationDirectory, app.Name + ".mpif");

                                    // A new client is created and disposed for each item, so a
                                    // failed download does not leave a client to be reused by the
                                    // next item.
                                    using (var client = WebUtils.GetWebClient())
                                    {
                                        try
                                        {
                                            // A synchronous download that blocks until the whole
                                            // package is written or an exception is raised.
                                            client.DownloadFile(app.Url, newFile);
                                        }
                                        catch (Exception e)
                                        {
                                            // The extension DLLs of every product map to the
                                            // ExtDlls download error, DwgBase to the Data one.
                                            if (app.Name.Equals("Configurator"))
                                                _errors.Add(UpdateMessages.UpdateErrors.ConfiguratorErrorDownload);

                                            if (app.Name.Equals("ExtDlls") || app.Name.Equals("ExtRevitDlls") || app.Name.Equals("ExtRengaDlls"))
                                                _errors.Add(UpdateMessages.UpdateErrors.ExtDllsErrorDownload);

                                            if (app.Name.Equals("Data") || app.Name.Equals("DwgBase"))
                                                _errors.Add(UpdateMessages.UpdateErrors.DataErrorDownload);

                                            // Send error to Yandex AppMetrica and log
                                            AppMetrica.SendException(e, nameof(UpdateApps));
                                            // The failure is recorded and logged, but the loop
                                            // goes on to the next item. The File.Exists test below
                                            // then installs nothing for this item if no file was
                                            // written.
                                            ErrorsLogger.AddExceptionToLog(e);
                                        }
                                    }

                                    if (File.Exists(newFile))
                                    {
                                        // The package is installed as a one-element array. A true
                                        // result yields an "installed" message with the item's
                                        // localized name and version.
                                        if (await UpdaterHelpers.InstallMpifNoCatch(new[] { newFile }, true))
                                        {
                                            _updateMessage.AddMessageAboutInstalledComponent(app.LocalName, app.Version.ToString());
                                        }
                                        else
                                        {
                                            // A false result from the installer is reported as an
                                            // unpacking error, with no "installed" message for
                                            // that item.
                                            _errors.Add(UpdateMessages.UpdateErrors.ErrorUnpackingFiles);
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // An exception here ends the loop, so items after the failing one
                                // are neither downloaded nor reported. The user sees a balloon tip
                                // with the exception text.
                                App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);
                                UpdaterHelpers.ProcessException(exception);
                            }
                            finally
                            {
                                // Runs whether or not installation succeeded, and removes the
                                // whole installation directory with every downloaded package in
                                // it. Failures while deleting are swallowed so cleanup cannot
                                // replace the original outcome.
                                try
                                {
                                    if (Directory.Exists(UpdaterSettings.InstallationDirectory))
                                        Directory.Delete(UpdaterSettings.InstallationDirectory, true);
                                }
                                catch
                                {
                                    // ignore
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches anything outside the install loop, such as a failing prompt or a null
                // list.
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Reads the installed DwgBase version from the root "version" attribute of mpDwgBase.xml.
        /// It queues an update when that version is older, empty or missing, or when the XML file
        /// itself is absent.
        /// </summary>
        private void CheckDwgBaseVersion([CanBeNull] ComponentDto dwgBaseComponent)
        {
            try
            {
                if (dwgBaseComponent != null)
                {
                    var needUpdate = false;
                    var remoteVersion = dwgBaseComponent.Version;
                    var installed = Path.Combine(UpdaterSettings.DwgBaseDirectory, "mpDwgBase.xml");
                    if (File.Exists(installed))
                    {
                        var xDoc = XDocument.Load(installed);
                        // The null-conditional chain gives null when the document has no root or
                        // the root lacks the attribute; both then take the empty-version branch.
                        var installedVersion = xDoc.Root?.Attribute("version")?.Value;
                        if (!string.IsNullOrEmpty(installedVersion))
                        {
                            // Unlike the TryParse used elsewhere, Parse throws on a malformed
                            // attribute such as "abc". The method's catch then handles it, and no
                            // item is queued.
                            var ver = Version.Parse(installedVersion);
                            // Example: installed "1.2.3" and remote 1.3.0 queue an update, while
                            // equal versions queue nothing.
                            if (remoteVersion > ver)
                            {
                                needUpdate = true;

                                if (UpdaterHelpers.IsImportantUpdate(remoteVersion, ver))
                                    _updateMessage.HasImportantUpdates = true;
                            }
                        }
                        else
                        {
                            // An unreadable installed version is treated as needing an important
                            // update.
                            needUpdate = true;
                            _updateMessage.HasImportantUpdates = true;
                        }
                    }
                    else
                    {
                        // A missing XML file queues the update but, unlike the other checks,
                        // leaves HasImportantUpdates unchanged.
                        needUpdate = true;
                    }

                    if (needUpdate)
                    {
                        // The URL embeds remoteVersion.ToString(), so remote 1.3.0 gives a file
                        // named DwgBase_1.3.0.mpif.
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "DwgBase",
                            LocalName = Language.GetItem(_langItem, "h35"),
                            Version = remoteVersion,
                            Url = "https://updates.example/Downloads/DwgBase/DwgBase_" + remoteVersion + ".mpif"
                        });
                    }
                }
                else
                {
                    // A missing remote entry for this component is reported as a site reading
                    // error, and nothing is queued.
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Проверка обновлений Data
        /// </summary>
        /// <param name="dataComponent"></param>
        private void CheckDataVersion([CanBeNull] ComponentDto dataComponent)
        {
            try
            {
                if (dataComponent != null)
                {
                    var needUpdate = false;
                    var remoteVersion = dataComponent.Version;
                    // The Data component's installed version is taken from the file version of
                    // mpBaseInt.dll in the Data subfolder.
                    var installedDllFile = Path.Combine(UpdaterSettings.CurDir, "Data", "mpBaseInt.dll");
                    if (File.Exists(installedDllFile))
                    {
                        // A missing or unparsable FileVersion makes TryParse return false, so that
                        // case neither queues an update nor raises the flag.
                        if (Version.TryParse(FileVersionInfo.GetVersionInfo(installedDllFile).FileVersion, out var mpBaseInt))
                        {
                            if (remoteVersion > mpBaseInt)
                            {
                                needUpdate = true;

                                if (UpdaterHelpers.IsImportantUpdate(remoteVersion, mpBaseInt))
                                    _updateMessage.HasImportantUpdates = true;
                            }
                        }
                    }
                    else
                    {
                        // No DLL means the component is absent, so it is queued and marked
                        // important.
                        needUpdate = true;
                        _updateMessage.HasImportantUpdates = true;
                    }

                    if (needUpdate)
                    {
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "Data",
                            LocalName = Language.GetItem(_langItem, "h34"),
                            Version = remoteVersion,
                            Url = "https://updates.example/Downloads/Data/Data_" + remoteVersion + ".mpif"
                        });
                    }
                }
                else
                {
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Проверка обновлений рабочих файлов для Revit
        /// </summary>
        /// <param name="revitComponent"></param>
        private void CheckExtRevitDllsVersion([CanBeNull] ComponentDto revitComponent)
        {
            try
            {
                if (revitComponent != null)
                {
                    var needUpdate = false;
                    var remoteVersion = revitComponent.Version;
                    var installedDllFile = string.Empty;
                    
                    // Only the top level of Extensions is searched, and the first name containing
                    // "LanleTro_Revit_" wins. If the folder is missing, GetFiles throws, the catch
                    // handles it, and nothing is queued.
                    foreach (var dllFile in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "*.dll", SearchOption.TopDirectoryOnly))
                    {
                        var fileInfo = new FileInfo(dllFile);
                        if (fileInfo.Name.Contains("LanleTro_Revit_"))
                        {
                            installedDllFile = dllFile;
                            break;
                        }
                    }

                    // If no file matched, installedDllFile is still empty and File.Exists returns
                    // false for it, so the component counts as not installed.
                    if (File.Exists(installedDllFile))
                    {
                        var fileVersionInfo = FileVersionInfo.GetVersionInfo(installedDllFile);
                        // Logs the local file version and the remote version, so a wrong
                        // comparison result can be traced afterwards.
                        ErrorsLogger.AddVariableToLog("FileVersion " + installedDllFile, fileVersionInfo.FileVersion);
                        ErrorsLogger.AddVariableToLog("CheckExtRevitDllsVersion remote version", remoteVersion);

                        if (Version.TryParse(fileVersionInfo.FileVersion, out var exisitngVersion))
                        {
                            if (remoteVersion > exisitngVersion)
                            {
                                needUpdate = true;
                                if (UpdaterHelpers.IsImportantUpdate(remoteVersion, exisitngVersion))
                                    _updateMessage.HasImportantUpdates = true;
                            }
                            else
                            {
                                // An up-to-date DLL still triggers a reinstall when any Revit
                                // product listed in _autodeskProducts lacks its own
                                // LanleTro_Revit_<External>.dll.
                                needUpdate = IfMissedExtDll("Revit");
                            }
                        }
                    }
                    else
                    {
                        needUpdate = true;
                        _updateMessage.HasImportantUpdates = true;
                    }

                    if (needUpdate)
                    {
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "ExtRevitDlls",
                            LocalName = Language.GetFunctionLocalName("RevitDlls", "Рабочие файлы для Revit"),
                            Version = remoteVersion,
                            Url = "https://updates.example/Downloads/ExtDlls/ExtRevitDlls_" + remoteVersion + ".mpif"
                        });
                    }
                }
                else
                {
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Проверка обновлений рабочих файлов для Renga
        /// </summary>
        /// <param name="rengaComponent"></param>
        private void CheckExtRengaDllsVersion([CanBeNull] ComponentDto rengaComponent)
        {
            try
            {
                if (rengaComponent != null)
                {
                    var needUpdate = false;
                    var remoteVersion = rengaComponent.Version;
                    var installedDllFile = string.Empty;
                    
                    foreach (var dllFile in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "*.dll", SearchOption.TopDirectoryOnly))
                    {
                        var fileInfo = new FileInfo(dllFile);
                        // No trailing underscore here, so any name starting with LanleTro_Renga
                        // counts as the Renga DLL.
                        if (fileInfo.Name.Contains("LanleTro_Renga"))
                        {
                            installedDllFile = dllFile;
                            break;
                        }
                    }

                    // Same logic as the Revit check. It compares against the first matching Renga
                    // DLL, or treats the component as absent when none matched.
                    if (File.Exists(installedDllFile))
                    {
                        if (Version.TryParse(FileVersionInfo.GetVersionInfo(installedDllFile).FileVersion, out var lanleTroDllVersion))
                        {
                            if (remoteVersion > lanleTroDllVersion)
                            {
                                needUpdate = true;

                                if (UpdaterHelpers.IsImportantUpdate(remoteVersion, lanleTroDllVersion))
                                    _updateMessage.HasImportantUpdates = true;
                            }
                            else
                            {
                                // When no newer version exists, the update is still queued if the
                                // exact file LanleTro_Renga.dll is absent, even though a
                                // differently named match was found above.
                                needUpdate = IfMissedExtRengaDll();
                            }
                        }
                    }
                    else
                    {
                        needUpdate = true;
                        _updateMessage.HasImportantUpdates = true;
                    }

                    if (needUpdate)
                    {
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "ExtRengaDlls",
                            LocalName = Language.GetFunctionLocalName("RengaDlls", "Рабочие файлы для Renga"),
                            Version = remoteVersion,
                            Url = "https://updates.example/Downloads/ExtDlls/ExtRengaDlls_" + remoteVersion + ".mpif"
                        });
                    }
                }
                else
                {
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Проверка обновлений рабочих файлов для AutoCAD
        /// </summary>
        /// <param name="extAutocadComponent"></param>
        private void CheckExtAutocadDllsVersion([CanBeNull] ComponentDto extAutocadComponent)
        {
            try
            {
                if (extAutocadComponent != null)
                {
                    var needUpdate = false;
                    var installedDllFile = string.Empty;

                    foreach (var dllFile in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "*.dll", SearchOption.TopDirectoryOnly))
                    {
                        var fileInfo = new FileInfo(dllFile);
                        // Non-short-circuit & evaluates both sides, same result as && here. The
                        // filter excludes the Revit and Renga DLLs, so only an AutoCAD one is found.
                        if (fileInfo.Name.Contains("LanleTro_") &
                            !fileInfo.Name.Contains("LanleTro_Revit_") & !fileInfo.Name.Contains("LanleTro_Renga"))
                        {
                            installedDllFile = dllFile;
                            break;
                        }
                    }

                    // The located AutoCAD extension DLL supplies the installed version. Without
                    // one, the component is queued and marked important.
                    if (File.Exists(installedDllFile))
                    {
                        var fileVersionInfo = FileVersionInfo.GetVersionInfo(installedDllFile);
                        ErrorsLogger.AddVariableToLog("FileVersion " + installedDllFile, fileVersionInfo.FileVersion);
                        ErrorsLogger.AddVariableToLog("CheckExtAutocadDllsVersion remote version", extAutocadComponent.Version);

                        if (Version.TryParse(fileVersionInfo.FileVersion, out var exisitngVersion))
                        {
                            // The remote version is read from extAutocadComponent.Version each
                            // time instead of being held in a local variable. The comparison is
                            // the same as in the other checks.
                            if (extAutocadComponent.Version > exisitngVersion)
                            {
                                needUpdate = true;
                                if (UpdaterHelpers.IsImportantUpdate(extAutocadComponent.Version, exisitngVersion))
                                    _updateMessage.HasImportantUpdates = true;
                            }
                            else
                            {
                                // An up-to-date DLL is still reinstalled when any AutoCAD
                                // product's LanleTro_<External>.dll is missing.
                                needUpdate = IfMissedExtDll("AutoCAD");
                            }
                        }
                    }
                    else
                    {
                        needUpdate = true;
                        _updateMessage.HasImportantUpdates = true;
                    }

                    if (needUpdate)
                    {
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "ExtDlls",
                            LocalName = Language.GetFunctionLocalName("AutocadDlls", "Рабочие файлы для AutoCAD"),
                            Version = extAutocadComponent.Version,
                            Url = "https://updates.example/Downloads/ExtDlls/ExtDlls_" + extAutocadComponent.Version + ".mpif"
                        });
                    }
                }
                else
                {
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Проверка обновлений конфигуратора LanleTro
        /// </summary>
        /// <param name="configuratorComponent"></param>
        private void CheckConfiguratorVersion([CanBeNull] ComponentDto configuratorComponent)
        {
            try
            {
                if (configuratorComponent != null)
                {
                    var needUpdate = false;
                    var remoteVersion = configuratorComponent.Version;
                    // The configurator's installed version comes from the file version of
                    // wellaTix.exe in the current directory.
                    var installedFile = Path.Combine(UpdaterSettings.CurDir, "wellaTix.exe");
                    if (File.Exists(installedFile))
                    {
                        var fileVersionInfo = FileVersionInfo.GetVersionInfo(installedFile);
                        ErrorsLogger.AddVariableToLog("FileVersion " + installedFile, fileVersionInfo.FileVersion);
                        ErrorsLogger.AddVariableToLog("CheckConfiguratorVersion remote version", remoteVersion);

                        if (Version.TryParse(fileVersionInfo.FileVersion, out var exisitngVersion))
                        {
                            // The importance test is outside this comparison, so it runs for every
                            // parsable installed version, whether or not the remote one is newer.
                            if (remoteVersion > exisitngVersion) needUpdate = true;
                            if (UpdaterHelpers.IsImportantUpdate(remoteVersion, exisitngVersion))
                                _updateMessage.HasImportantUpdates = true;
                        }
                    }
                    else
                    {
                        // A missing executable queues the configurator and marks it important.
                        needUpdate = true;
                        _updateMessage.HasImportantUpdates = true;
                    }

                    if (needUpdate)
                    {
                        _appUpdatesList.Add(new ApplicationsUpdateItem
                        {
                            Name = "Configurator",
                            LocalName = Language.GetFunctionLocalName("Configurator", "Конфигуратор"),
                            Version = remoteVersion,
                            Url = "https://updates.example/Downloads/Configurator/Configurator_" + remoteVersion + ".mpif"
                        });
                    }
                }
                else
                {
                    _errors.Add(UpdateMessages.UpdateErrors.ErrorReadingFileOnSite);
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }
        }

        /// <summary>
        /// Returns true when at least one product of the requested type lacks its extension DLL. It
        /// returns false for an empty product list or for any productFor other than "AutoCAD" or
        /// "Revit".
        /// </summary>
        private bool IfMissedExtDll(string productFor)
        {
            var res = false;

            // Ordinal, case-sensitive comparisons, so only the exact strings passed by the two
            // callers select a branch.
            if (productFor.Equals("AutoCAD"))
            {
                // Список надстроек на компе у юзера
                var aList = new List<string>();
                foreach (var item in _autodeskProducts)
                {
                    if (item.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.AutoCAD)
                    {
                        // Several installed products can share one External value, so each value
                        // is added once and its file checked once.
                        if (!aList.Contains(item.External)) aList.Add(item.External);
                    }
                }

                foreach (var ext in aList)
                {
                    // AutoCAD DLLs are named LanleTro_<External>.dll, Revit ones
                    // LanleTro_Revit_<External>.dll; e.g. External "2022" gives LanleTro_2022.dll
                    // versus LanleTro_Revit_2022.dll.
                    var path = Path.Combine(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "LanleTro_" + ext + ".dll");
                    // The first missing file is enough to require reinstalling the whole package,
                    // so the search stops there.
                    if (!File.Exists(path))
                    {
                        res = true;
                        break;
                    }
                }
            }

            if (productFor.Equals("Revit"))
            {
                // Список модулей на компе у юзера
                var aList = new List<string>();
                foreach (var item in _autodeskProducts)
                {
                    if (item.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.Revit)
                    {
                        // Builds the distinct External values for Revit products, as the AutoCAD
                        // branch does.
                        if (!aList.Contains(item.External)) aList.Add(item.External);
                    }
                }

                foreach (var ext in aList)
                {
                    // Each Revit product expects LanleTro_Revit_<External>.dll in the Extensions
                    // folder.
                    var path = Path.Combine(Path.Combine(UpdaterSettings.CurDir, "Extensions"), "LanleTro_Revit_" + ext + ".dll");
                    if (!File.Exists(path))
                    {
                        res = true;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Checks one fixed file name, independent of _autodeskProducts. It returns true only when
        /// LanleTro_Renga.dll is not present in Extensions.
        /// </summary>
        private bool IfMissedExtRengaDll()
        {
            var res = false;
            var path = Path.Combine(
                Path.Combine(UpdaterSettings.CurDir, "Extensions"), "LanleTro_Renga.dll");
            if (!File.Exists(path))
            {
                res = true;
            }

            return res;
        }

        /// <summary>
        /// One queued download. Name drives the download file name and the error mapping in
        /// UpdateApps, LocalName and Version feed the user messages, and Url is the package source.
        /// </summary>
        internal class ApplicationsUpdateItem
        {
            public string Name { get; set; }
            public string LocalName { get; set; }
            public Version Version { get; set; }
            public string Url { get; set; }
        }
    }
}

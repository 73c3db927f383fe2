/*
 * Finds installed AutoCAD, Revit and Renga editions in the registry and reports, for each one,
 * whether LanleTro is connected to it. AutoCAD and Revit come from HKLM SOFTWARE\Autodesk,
 * filtered by the ProductHelpers support lists with LT editions dropped. Renga comes from the HKLM
 * Uninstall entries named in ProductHelpers.RengaKeys. The connection check differs by product:
 * HKCU Applications\LanleTro values for AutoCAD, a LanleTro.addin file in the user's Revit Addins
 * folder for Revit, and a LanleTro.rndesc plugin file for Renga. RegistryRevitApplicationFunction
 * edits that same addin file, which ties registration to the check HasRegistryMpForRevit performs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using rensaRen.UpdateMessages;
using wellaTix.Products;

namespace rensaRen.Products
{
    /// <summary>
    /// Поиск установленных продуктов и регистрация функций в них
    /// </summary>
    public static class AutodeskProductsService
    {
        /// <summary>
        /// Поиск всех установленных продуктов AutoDesk из списка поддерживаемых
        /// </summary>
        public static List<AutoDeskProduct> FindAutodeskProducts()
        {
            var autodeskProducts = new List<AutoDeskProduct>();
            // Any exception during the scan is caught below, and products collected before the
            // failure are still returned.
            try
            {
                // OpenSubKey returns null for a missing key, and the null-conditional calls carry
                // that null forward, so a machine without SOFTWARE\Autodesk yields an empty list
                // rather than an exception.
                using var autodeskSoft = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk");

                // AutoCAD ==========================================================================================
                using var regKeyAutoCad = autodeskSoft?.OpenSubKey("AutoCAD");
                if (regKeyAutoCad != null)
                    foreach (var cad in regKeyAutoCad.GetSubKeyNames())
                    {
                        // Only subkeys whose names appear in SupportedAutocadInternalVersions are
                        // examined; all other AutoCAD releases are ignored.
                        if (ProductHelpers.SupportedAutocadInternalVersions.Contains(cad))
                        {
                            // The product is built before its editions are known and is kept only
                            // if at least one edition is added to it (see the check after the
                            // loop).
                            var a = new AutoDeskProduct(cad, string.Empty, TypeOfAutoDeskProduct.AutoCAD);
                            using var keyOfCad = regKeyAutoCad.OpenSubKey(cad);
                            if (keyOfCad != null)
                            {
                                // Only edition subkeys whose names contain "ACAD" qualify, and the
                                // match is case-sensitive.
                                foreach (var sversion in keyOfCad.GetSubKeyNames())
                                if (sversion.Contains("ACAD"))
                                {
                                    using var keyOfAcad = keyOfCad.OpenSubKey(sversion);
                                    if (keyOfAcad != null)
                                    {
                                        // `as string` turns a non-string value into null, so both
                                        // a missing name and a non-text name skip the edition.
                                        var productName = keyOfAcad.GetValue("ProductName", string.Empty) as string;
                                        // An edition is skipped when its lower-cased product name
                                        // contains "lt" anywhere in the text.
                                        if (!string.IsNullOrEmpty(productName))
                                        if (!productName.ToLower().Contains("lt"))
                                        {
                                            // AcadLocation and Location are converted with
                                            // ToString without a null check, so a missing value
                                            // throws and the outer catch ends the whole scan.
                                            var p = new AcadProduct
                                            {
                                                ProductName = productName,
                                                AcadLocation = keyOfAcad.GetValue("AcadLocation").ToString(),
                                                Location = keyOfAcad.GetValue("Location").ToString(),
                                                SubVersion = sversion
                                            };
                                            // The expected loader directory is CurDir\Extensions.
                                            // regPath receives the HKCU edition key name whenever
                                            // that key exists, even if the result is false.
                                            p.Connected = HasRegistryMpForAcad(Path.Combine(UpdaterSettings.CurDir, "Extensions"),
                                                a.Internal, p.SubVersion, out var regPath);
                                            p.RegistryPath = regPath;
                                            a.AutocadProducts?.Add(p);
                                        }
                                    }
                                }
                            }

                            // A supported release with no qualifying editions is left out of the
                            // result.
                            if (a.AutocadProducts != null && a.AutocadProducts.Any())
                                autodeskProducts.Add(a);
                        }
                    }

                // Revit ============================================================================================
                using var regKeyRevit = autodeskSoft?.OpenSubKey("Revit");
                if (regKeyRevit != null)
                    foreach (var revit in regKeyRevit.GetSubKeyNames())
                    {
                        // Revit folder names are matched against SupportedRevitVersions, and the
                        // product carries only this external version.
                        if (ProductHelpers.SupportedRevitVersions.Contains(revit))
                        {
                            var a = new AutoDeskProduct(string.Empty, revit, TypeOfAutoDeskProduct.Revit);
                            using var folderKeyRevit = regKeyRevit.OpenSubKey(revit);
                            if (folderKeyRevit != null)
                            {
                                // Only subkeys containing "REVIT" are considered, and this match
                                // is case-sensitive.
                                foreach (var sVersion in folderKeyRevit.GetSubKeyNames())
                                    if (sVersion.Contains("REVIT"))
                                    {
                                        using var keyRevit = folderKeyRevit.OpenSubKey(sVersion);

                                        // A missing subkey leaves keyRevit null, so productName
                                        // becomes null and the edition is skipped.
                                        var productName = keyRevit?.GetValue("ProductName", string.Empty) as string;
                                        // The name must contain "revit" and must not contain "lt",
                                        // both checked in lower case; `&` evaluates both sides,
                                        // which is harmless here because both are plain
                                        // comparisons.
                                        if (!string.IsNullOrEmpty(productName))
                                        if (productName.ToLower().Contains("revit") & !productName.ToLower().Contains("lt"))
                                        {
                                            // Connected depends only on the external version, so
                                            // every edition under one Revit release gets the same
                                            // value.
                                            var p = new RevitProduct
                                            {
                                                ProductName = productName,
                                                InstallationLocation = keyRevit.GetValue("InstallationLocation").ToString(),
                                                Connected = HasRegistryMpForRevit(a.External)
                                            };

                                            a.RevitProducts?.Add(p);
                                        }
                                    }
                            }

                            if (a.RevitProducts != null && a.RevitProducts.Any())
                                autodeskProducts.Add(a);
                        }
                    }
            }
            catch (Exception exception)
            {
                // The error is reported, and the method still returns the partial list built so
                // far.
                UpdaterHelpers.ProcessException(exception);
            }

            return autodeskProducts;
        }

        /// <summary>
        /// Поиск установленных редакций Renga (разделы удаления программ с ключами <see cref="ProductHelpers.RengaKeys"/>)
        /// </summary>
        public static List<RengaProduct> FindRengaProducts()
        {
            var rengaProducts = new List<RengaProduct>();
            try
            {
                // Each configured key is looked up independently; a missing key is skipped without
                // an error.
                foreach (var rengaKey in ProductHelpers.RengaKeys)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + rengaKey))
                    {
                        var location = key?.GetValue("InstallLocation") as string;
                        // An edition counts as installed only if InstallLocation is set and that
                        // directory exists on disk.
                        if (string.IsNullOrEmpty(location) || !Directory.Exists(location))
                            continue;

                        // DisplayName falls back to "Renga" when the value is absent. Connected
                        // means the LanleTro.rndesc file exists under Plugins\LanleTro in the
                        // install location.
                        rengaProducts.Add(new RengaProduct(location, key.GetValue("DisplayName", "Renga") as string)
                        {
                            Connected = File.Exists(Path.Combine(location, "Plugins", "LanleTro", "LanleTro.rndesc"))
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
            }

            return rengaProducts;
        }

        /// <summary>
        /// Подключен ли LanleTro к AutoCAD: раздел Applications\LanleTro версии AutoCAD у пользователя
        /// </summary>
        private static bool HasRegistryMpForAcad(string mppath, string internalVersion, string subVersion, out string regPath)
        {
            regPath = string.Empty;
            try
            {
                // The check reads the current user's hive, so a product may be connected for one
                // Windows user and not for another.
                using var regKeyAutoCad = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD");
                if (regKeyAutoCad == null) return false;
                foreach (var cad in regKeyAutoCad.GetSubKeyNames())
                {
                    // Both the internal version and the subversion must match the HKLM names
                    // exactly, with case-sensitive string equality.
                    if (!cad.Equals(internalVersion))
                        continue;
                    using var keyOfCad = regKeyAutoCad.OpenSubKey(cad);
                    if (keyOfCad == null) continue;
                    foreach (var sversion in keyOfCad.GetSubKeyNames())
                    {
                        if (!sversion.Equals(subVersion))
                            continue;
                        var keyOfAcad = keyOfCad.OpenSubKey(sversion);
                        if (keyOfAcad == null) continue;
                        // regPath is set before the Applications check, so the caller gets the key
                        // path even when the result is false.
                        regPath = keyOfAcad.Name;
                        using (keyOfAcad)
                        {
                            // keyApp may be null; `using` accepts null, and the null-conditional
                            // call below then yields a null appMp, so the result is false.
                            var keyApp = keyOfAcad.OpenSubKey("Applications");
                            using (keyApp)
                            {
                                using var appMp = keyApp?.OpenSubKey("LanleTro");
                                if (appMp == null) return false;
                                // All five values must match. A missing value makes GetValue
                                // return null, and calling Equals on it throws, which the catch
                                // turns into false. FIRSTLAUNCH and DESCRIPTION must be stored as
                                // strings, while LOADCTRLS and MANAGED pass as either a number or
                                // a string because ToString is applied first.
                                if (!appMp.GetValue("FIRSTLAUNCH").Equals("True")) return false;
                                if (!appMp.GetValue("DESCRIPTION").Equals("LanleTro")) return false;
                                if (!appMp.GetValue("LOADCTRLS").ToString().Equals("2")) return false;
                                if (!appMp.GetValue("MANAGED").ToString().Equals("1")) return false;
                                // LOADER must be exactly mppath, a backslash, and the library name
                                // for this internal version. For example, CurDir C:\Tools expects
                                // C:\Tools\Extensions\ followed by that name.
                                if (!appMp.GetValue("LOADER").Equals(mppath + "\\" + ProductHelpers.GetAutocadLibraryNameByInternalVersion(internalVersion))) return false;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Any failure, such as denied access or a missing value, counts as not connected.
                return false;
            }
        }

        /// <summary>
        /// Подключен ли LanleTro к Revit: файл LanleTro.addin в папке надстроек версии Revit
        /// </summary>
        private static bool HasRegistryMpForRevit(string externalVersion)
        {
            // Connection is decided by the file's existence alone; its content is not read.
            var res = false;
            // Путь для поиска файла addin
            var path = GetRevitAddinsDirectory(externalVersion);
            if (Directory.Exists(path))
            {
                var pathLanleTroAddin = Path.Combine(path, "LanleTro.addin");
                res = File.Exists(pathLanleTroAddin);
            }
            return res;
        }

        /// <summary>
        /// Папка надстроек пользователя для версии Revit: %AppData%\Autodesk\Revit\Addins\[версия]
        /// </summary>
        private static string GetRevitAddinsDirectory(string externalVersion)
        {
            // For example, externalVersion "2023" gives the path
            // %AppData%\Autodesk\Revit\Addins\2023 for the current user.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk",
                "Revit",
                "Addins",
                externalVersion);
        }

        /// <summary>
        /// Добавление функции в файл LanleTro.addin указанной версии Revit
        /// </summary>
        /// <param name="externalVersion">Версия Revit</param>
        /// <param name="functionName">Имя функции</param>
        /// <param name="functionPath">Путь к сборке функции</param>
        /// <param name="functionAddInId">Идентификатор надстройки</param>
        /// <param name="functionAppFullClassName">Полное имя класса приложения</param>
        /// <param name="functionAuthor">Автор</param>
        /// <param name="errors">Список ошибок обновления</param>
        public static void RegistryRevitApplicationFunction(
            string externalVersion,
            string functionName,
            string functionPath,
            string functionAddInId,
            string functionAppFullClassName,
            string functionAuthor,
            List<UpdateErrors> errors)
        {
            try
            {
                // Путь для добавления файла addin
                var path = GetRevitAddinsDirectory(externalVersion);
                // Registration works only on an existing LanleTro.addin; if the folder or file is
                // missing, nothing is written and no error is added.
                if (Directory.Exists(path))
                {
                    var pathLanleTroAddin = Path.Combine(path, "LanleTro.addin");
                    if (File.Exists(pathLanleTroAddin))
                    {
                        XElement lanleTroAddin;
                        // FileShare.None makes the open fail while another process holds the file,
                        // and the catch reports that as an error.
                        using (var stream = new FileStream(pathLanleTroAddin, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            lanleTroAddin = XElement.Load(stream);
                        }

                        // Duplicates are detected by the Name of the direct AddIn children; if the
                        // function is already listed, the file is not rewritten.
                        if (!lanleTroAddin.Elements("AddIn")
                            .Any(x => x.Element("Name")?.Value == functionName))
                        {
                            // When the id or class name is empty, no element is added, but the
                            // file is still rewritten below with the loaded content.
                            if (!string.IsNullOrEmpty(functionAddInId) && !string.IsNullOrEmpty(functionAppFullClassName))
                            {
                                var newAddIn = new XElement("AddIn");
                                newAddIn.SetAttributeValue("Type", "Application");
                                newAddIn.Add(new XElement("Name") { Value = functionName });
                                newAddIn.Add(new XElement("Assembly") { Value = functionPath });
                                newAddIn.Add(new XElement("AddInId") { Value = functionAddInId });
                                newAddIn.Add(new XElement("FullClassName") { Value = functionAppFullClassName });
                                newAddIn.Add(new XElement("VendorId") { Value = functionAuthor });
                                newAddIn.Add(new XElement("VendorDescription") { Value = "LanleTro, https://vendor.example" });
                                lanleTroAddin.Add(newAddIn);
                            }

                            // FileMode.Create truncates the file and writes the whole document
                            // back, not only the new element.
                            using (var fs = new FileStream(pathLanleTroAddin, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                lanleTroAddin.Save(fs);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every failure, including an unreadable or malformed addin file, becomes
                // ErrorAddingRevitApp; errors must be non-null, or this line throws instead.
                errors.Add(UpdateErrors.ErrorAddingRevitApp);
            }
        }
    }
}

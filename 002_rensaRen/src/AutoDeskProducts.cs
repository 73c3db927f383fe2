/*
 * Scans the local-machine registry for installed AutoCAD and Revit releases named in SupportedCads
 * and SupportedRevits. It fills the shared static AutodeskProducts list with one AutoDeskProduct
 * per release that has at least one qualifying product entry. For each product it also records
 * whether the add-in is already registered for the current user: for AutoCAD through an
 * Applications subkey in the current-user profile, for Revit through an .addin file in the roaming
 * Addins folder. AutodeskProducts is null until FindAutodeskProducts has run.
 * RegestryRevitApplicationFunction separately appends an AddIn entry to an existing Revit .addin
 * manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace rensaRen
{
    /// <summary>
    /// Данные об установленных продуктах AutoDesk
    /// </summary>
    public static class AutoDeskProducts
    {
        /// <summary>
        /// Поддерживаемые версии автокада
        /// </summary>
        public static readonly IList<string> SupportedCads = new List<string>
        {
            "R19.0", "R19.1", "R20.0", "R20.1", "R21.0", "R22.0", "R23.0"
        };
        /// <summary>
        /// Поддерживаемые версии Revit
        /// </summary>
        public static readonly IList<string> SupportedRevits = new List<string>
        {
            "2015", "2016", "2017", "2018","2019"
        };

        /// <summary>
        /// Установленные продукты AutoDesk.
        /// </summary>
        public static List<AutoDeskProduct> AutodeskProducts;

        /// <summary>
        /// Поиск всех продуктов AutoDesk из списка поддерживаемых
        /// </summary>
        public static void FindAutodeskProducts()
        {
            // Any exception from the registry reads ends the whole scan: the catch shows an error
            // balloon and reports the exception, and AutodeskProducts keeps only the releases
            // added before the failure.
            try
            {
                // The list is recreated on each call, so a rescan replaces earlier results instead
                // of appending to them; from here on it is non-null even if nothing is found or
                // the scan fails.
                AutodeskProducts = new List<AutoDeskProduct>();

                // OpenSubKey returns null when the Autodesk key is absent; the null-conditional
                // opens below then yield null, both product loops are skipped, and the list stays
                // empty.
                using var autodeskSoft = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk");
                
                // AutoCAD ==========================================================================================
                using var regKeyAutoCad = autodeskSoft?.OpenSubKey("AutoCAD");
                if (regKeyAutoCad != null)
                    foreach (var cad in regKeyAutoCad.GetSubKeyNames())
                    {
                        // Subkey names under AutoCAD are internal release codes such as R22.0;
                        // only those listed in SupportedCads are examined, by exact string match.
                        if (SupportedCads.Contains(cad))
                        {
                            // For AutoCAD the constructor derives the external year from the
                            // internal code, so R22.0 gives External 2018.
                            var a = new AutoDeskProduct(cad, string.Empty, TypeOfAutoDeskProduct.AutoCAD);
                            using var keyOfCad = regKeyAutoCad.OpenSubKey(cad);
                            if (keyOfCad != null)
                            {
                                // Only subkeys whose names contain ACAD (case-sensitive) are
                                // treated as installed product entries; other subkeys under the
                                // release key are ignored.
                                foreach (var sversion in keyOfCad.GetSubKeyNames())
                                if (sversion.Contains("ACAD"))
                                {
                                    using var keyOfAcad = keyOfCad.OpenSubKey(sversion);
                                    if (keyOfAcad != null)
                                    {
                                        // A missing ProductName reads as the empty default, and
                                        // the entry is skipped.
                                        var productName = keyOfAcad.GetValue("ProductName", string.Empty) as string;
                                        // Names containing lt in any case are excluded, which
                                        // drops LT editions; the test is a plain substring match
                                        // on the lowercased name.
                                        if (!string.IsNullOrEmpty(productName))
                                        if (!productName.ToLower().Contains("lt"))
                                        {
                                            // AcadLocation and Location are read through ToString,
                                            // so an entry lacking either value throws and ends the
                                            // scan through the outer catch.
                                            var p = new AcadProduct
                                            {
                                                ProductName = productName,
                                                AcadLocation = keyOfAcad.GetValue("AcadLocation").ToString(),
                                                Location = keyOfAcad.GetValue("Location").ToString(),
                                                SubVersion = sversion
                                            };
                                            // The loader path is checked against the Extensions
                                            // folder under the program directory. regPath receives
                                            // the current-user registry key name whenever that key
                                            // exists, even if the later checks fail.
                                            p.NeedMP = HasRegistryMpForAcad(Path.Combine(UpdaterSettings.CurDir, "Extensions"), 
                                                a.Internal, p.SubVersion, out var regPath);
                                            p.RegistryPath = regPath;
                                            // HelpString joins type, internal version, external
                                            // version, subversion and location with $ separators,
                                            // for example
                                            // AutoCAD$R22.0$2018$<subversion>$<location>.
                                            p.HelpString = "AutoCAD$" +
                                                           a.Internal + "$" +
                                                           a.External + "$" +
                                                           p.SubVersion + "$" +
                                                           p.Location;
                                            a.acadProducts.Add(p);
                                        }
                                    }
                                }
                            }

                            // A release with no qualifying product entries is not added, so every
                            // AutoCAD item in the list has a non-empty acadProducts.
                            if (a.acadProducts.Any())
                                AutodeskProducts.Add(a);
                        }
                    }

                // Revit ============================================================================================
                using var regKeyRevit = autodeskSoft?.OpenSubKey("Revit");
                if (regKeyRevit != null)
                    foreach (var revit in regKeyRevit.GetSubKeyNames())
                    {
                        // Revit subkey names are compared directly with the year strings in
                        // SupportedRevits.
                        if (SupportedRevits.Contains(revit))
                        {
                            // Revit items have no internal code; External holds the year taken
                            // from the key name.
                            var a = new AutoDeskProduct(string.Empty, revit, TypeOfAutoDeskProduct.Revit);
                            using var folderKeyRevit = regKeyRevit.OpenSubKey(revit);
                            if (folderKeyRevit != null)
                            {
                                // Only subkeys whose names contain REVIT (case-sensitive) are
                                // considered.
                                foreach (var sVersion in folderKeyRevit.GetSubKeyNames())
                                    if(sVersion.Contains("REVIT"))
                                    {
                                        using var keyRevit = folderKeyRevit.OpenSubKey(sVersion);

                                        // keyRevit may be null here; the null-conditional turns
                                        // that into a null name, which the next check skips.
                                        var productName = keyRevit?.GetValue("ProductName", string.Empty) as string;
                                        // The name must contain revit and must not contain lt,
                                        // both compared in lowercase.
                                        if (!string.IsNullOrEmpty(productName))
                                        if (productName.ToLower().Contains("revit") & !productName.ToLower().Contains("lt"))
                                        {
                                            // InstallationLocation is read through ToString, so a
                                            // missing value throws into the outer catch. NeedMP
                                            // depends only on the year, so every product of the
                                            // same release gets the same flag.
                                            var p = new RevitProduct
                                            {
                                                ProductName = productName,
                                                InstallationLocation = keyRevit.GetValue("InstallationLocation").ToString(),
                                                NeedMP = HasRegistryMpForRevit(a.External)
                                            };
                                            // HelpString has three $-separated parts:
                                            // Revit$<year>$<installation location>.
                                            p.HelpString = "Revit$" + a.External + "$" + p.InstallationLocation;

                                            a.revitProducts.Add(p);
                                        }
                                    }
                            }

                            // As in the AutoCAD branch, a release is added only when at least one
                            // product entry qualified.
                            if (a.revitProducts.Any())
                                AutodeskProducts.Add(a);
                        }
                    }
            }
            catch(Exception exception)
            {
                // The exception message is shown in the balloon; the exception is then sent to the
                // analytics service and is not rethrown.
                App.NotifyIcon.ShowBalloonTip("Ошибка LanleTro", exception.Message, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                Yandex.Metrica.AppMetrica.SendException(exception);
            }
        }

        /// <summary>
        /// Looks in the current-user AutoCAD key for release internalVersion and product subkey
        /// subVersion. It returns true only when that key's Applications subkey holds the add-in
        /// entry with every expected value. regPath is set to the product key's full name once that
        /// key is found and stays empty otherwise. Any exception, including a missing value read
        /// through Equals or ToString, yields false.
        /// </summary>
        private static bool HasRegistryMpForAcad(string mppath, string internalVersion, string subVersion, out string regPath)
		{
            regPath = string.Empty;
			try
			{
                using var regKeyAutoCad = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD");
			    if (regKeyAutoCad == null) return false;
			    foreach (var cad in regKeyAutoCad.GetSubKeyNames())
			    {
			        // Exact, case-sensitive match on the internal code; other releases are
			        // skipped.
			        if (!cad.Equals(internalVersion))
			            continue;
			        using var keyOfCad = regKeyAutoCad.OpenSubKey(cad);
                    if (keyOfCad == null) continue;
			        foreach (var sversion in keyOfCad.GetSubKeyNames())
			        {
			            if (!sversion.Equals(subVersion))
			                continue;
			            // Opened without using so that its Name can be captured first; the using
			            // block below disposes it.
			            var keyOfAcad = keyOfCad.OpenSubKey(sversion);
			            if (keyOfAcad == null) continue;
			            regPath = keyOfAcad.Name;
			            using (keyOfAcad)
			            {
			                var keyApp = keyOfAcad.OpenSubKey("Applications");
			                // using accepts a null keyApp, and the null-conditional below turns a
			                // missing Applications key into a false result.
			                using (keyApp)
			                {
			                    using var appMp = keyApp?.OpenSubKey("LanleTro");
			                    if (appMp == null) return false;
			                    // FIRSTLAUNCH and DESCRIPTION are compared through object Equals
			                    // against strings, so they match only when stored as string
			                    // values. LOADCTRLS and MANAGED go through ToString, so a string
			                    // or numeric value both match.
			                    if (!appMp.GetValue("FIRSTLAUNCH").Equals("True")) return false;
			                    if (!appMp.GetValue("DESCRIPTION").Equals("LanleTro")) return false;
			                    if (!appMp.GetValue("LOADCTRLS").ToString().Equals("2")) return false;
			                    if (!appMp.GetValue("MANAGED").ToString().Equals("1")) return false;
			                    // LOADER must equal the per-release DLL path exactly; for R22.0 it
			                    // must be the file ending _2018.dll inside mppath. An internal
			                    // code not listed here skips the loader check and still returns
			                    // true.
			                    switch (internalVersion)
			                    {
			                        case "R19.0":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2013.dll")) return false;
			                            break;
			                        case "R19.1":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2014.dll")) return false;
			                            break;
			                        case "R20.0":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2015.dll")) return false;
			                            break;
			                        case "R20.1":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2016.dll")) return false;
			                            break;
			                        case "R21.0":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2017.dll")) return false;
			                            break;
			                        case "R22.0":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2018.dll")) return false;
			                            break;
			                        case "R23.0":
			                            if (!appMp.GetValue("LOADER").Equals(mppath + "\\LanleTro_2019.dll")) return false;
			                            break;
			                    }
			                    // All checks passed for the first matching subversion key, so
			                    // later subkeys are not visited.
			                    return true;
			                }
			            }
			        }
			    }
			    // Reached when the current user has no matching release or subversion key.
			    return false;
			}
			catch(Exception)
			{
				return false;
			}
		}

        /// <summary>
        /// Returns true when the roaming-profile Addins folder for the given Revit year contains
        /// the add-in's .addin file; the file's content is not checked.
        /// </summary>
        private static bool HasRegistryMpForRevit(string externalVersion)
        {
            var res = false;
            // Путь для поиска файла addin
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk",
                "Revit",
                "Addins",
                externalVersion);
            // A missing folder leaves res false.
            if (Directory.Exists(path))
            {
                var pathLanleTroAddin = Path.Combine(path, "LanleTro.addin");
                res = File.Exists(pathLanleTroAddin);
            }
            return res;
        }

        /// <summary>
        /// Adds an Application-type AddIn element to an existing .addin manifest for the given
        /// Revit year, unless an AddIn with the same Name is already present. Nothing is created
        /// when the folder or the file is missing. Failures are not thrown; instead
        /// ErrorAddingRevitApp is appended to errors, which must be non-null.
        /// </summary>
        public static void RegestryRevitApplicationFunction(
            string externalVersion,
            string functionName, 
            string functionPath,
            string functionAddInId,
            string functionAppFullClassName, 
            string functionAuthor,
            ref List<UpdateMessages.UpdateErrors> errors)
        {
            try
            {
                // Путь для добавления файла addin
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Autodesk",
                    "Revit",
                    "Addins",
                    externalVersion);
                if (Directory.Exists(path))
                {
                    var pathLanleTroAddin = Path.Combine(path, "LanleTro.addin");
                    if (File.Exists(pathLanleTroAddin))
                    {
                        XElement lanleTroAddin;
                        // The manifest is opened with FileShare.None, so the load fails into the
                        // catch if another handle is open on the file.
                        using (var stream = new FileStream(pathLanleTroAddin, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            lanleTroAddin = XElement.Load(stream);
                        }

                        // The duplicate check compares Name only; a match leaves the file
                        // untouched.
                        if (!lanleTroAddin.Elements("AddIn")
                            .Any(x => x.Element("Name")?.Value == functionName))
                        {
                            // Without both an AddInId and a full class name no element is added,
                            // but the file is still rewritten below with its unchanged content.
                            if (!string.IsNullOrEmpty(functionAddInId) && !string.IsNullOrEmpty(functionAppFullClassName))
                            {
                                var newAddIn = new XElement("AddIn");
                                newAddIn.SetAttributeValue("Type", "Application");
                                newAddIn.Add(new XElement("Name") { Value = functionName });
                                newAddIn.Add(new XElement("Assembly") { Value = functionPath });
                                newAddIn.Add(new XElement("AddInId") { Value = functionAddInId });
                                newAddIn.Add(new XElement("FullClassName") { Value = functionAppFullClassName });
                                newAddIn.Add(new XElement("VendorId") { Value = functionAuthor });
                                // VendorDescription is a fixed string, while VendorId takes the
                                // author argument.
                                newAddIn.Add(new XElement("VendorDescription") { Value = "LanleTro, https://vendor.example" });
                                lanleTroAddin.Add(newAddIn);
                            }

                            // FileMode.Create truncates the existing manifest before the whole
                            // tree is saved back.
                            using (var fs = new FileStream(pathLanleTroAddin, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                lanleTroAddin.Save(fs);
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                errors.Add(UpdateMessages.UpdateErrors.ErrorAddingRevitApp);
            }
        }
        /// <summary>
        /// Продукт AutoDesk
        /// </summary>
        public class AutoDeskProduct 
        {
            /// <summary>
            /// Инициализирует новый объект
            /// </summary>
            /// <param name="internalVersion">Внутренняя версия (для автокада)</param>
            /// <param name="externalVersion">Внешняя версия</param>
            /// <param name="typeOfAutoDeskProduct">Тип продукта AutoDesk</param>
            public AutoDeskProduct(string internalVersion, string externalVersion, TypeOfAutoDeskProduct typeOfAutoDeskProduct)
            {
                TypeOfAutoDeskProduct = typeOfAutoDeskProduct;
                // Only the list matching the type is created; the other is null, so callers must
                // test for null or check TypeOfAutoDeskProduct. The version argument not used by
                // the chosen type is ignored.
                switch (typeOfAutoDeskProduct)
                {
                    case TypeOfAutoDeskProduct.AutoCAD:
                        Internal = internalVersion;
                        // Internal must be set first because the mapping reads that property.
                        External = AcadExternalVersionByInternal();
                        acadProducts = new List<AcadProduct>();
                        revitProducts = null;
                        break;
                    case TypeOfAutoDeskProduct.Revit:
                        Internal = string.Empty;
                        External = externalVersion;
                        acadProducts = null;
                        revitProducts = new List<RevitProduct>();
                        break;
                }
            }
            /// <summary>
            /// Тип продукта AutoDesk
            /// </summary>
            public TypeOfAutoDeskProduct TypeOfAutoDeskProduct { get; set; }
            /// <summary>
            /// Внутренняя версия (для автокада)
            /// </summary>
            public string Internal { get; set; }
            /// <summary>
            /// Внешняя версия
            /// </summary>
            public string External { get; set; }
            /// <summary>
            /// Установленные продукты автокад
            /// </summary>
            public List<AcadProduct> acadProducts { get; set; }
            /// <summary>
            /// Установленные продукты Revit
            /// </summary>
            public List<RevitProduct> revitProducts { get; set; }

            /// <summary>
            /// Возвращает внешнюю версию по внутренней версии в случае продукта AutoCAD
            /// </summary>
            /// <returns></returns>
            private string AcadExternalVersionByInternal()
            {
                // Maps each supported internal code to its release year; any other code gives an
                // empty string.
                switch (Internal)
                {
                    case "R19.0":
                        return "2013";
                    case "R19.1":
                        return "2014";
                    case "R20.0":
                        return "2015";
                    case "R20.1":
                        return "2016";
                    case "R21.0":
                        return "2017";
                    case "R22.0":
                        return "2018";
                    case "R23.0":
                        return "2019";
                    default:
                        return string.Empty;
                }
            }

            /// <summary>
            /// Возвращает true, если хотя бы один из продуктов имеет признак NeedMP
            /// </summary>
            public bool HasLanleTroSupport
            {
                // True when any AutoCAD or Revit product of this release has NeedMP set. Each loop
                // stops at its first hit, and a null or empty list contributes nothing.
                get
                {
                    var res = false;
                    if (acadProducts != null)
                        if (acadProducts.Any())
                            foreach (var acadProduct in acadProducts)
                                if (acadProduct.NeedMP)
                                {
                                    res = true;
                                    break;
                                }
                    if (revitProducts != null)
                        if (revitProducts.Any())
                            foreach (var revitProduct in revitProducts)
                                if (revitProduct.NeedMP)
                                {
                                    res = true;
                                    break;
                                }
                    return res;
                }
            }
        }
        /// <summary>
        /// Продукт Acad
        /// </summary>
        public class AcadProduct
        {
            /// <summary>
            /// These values are copied from the product's local-machine registry entry.
            /// </summary>
            public string AcadLocation { get; set; }
            public string Location { get; set; }
            public string ProductName { get; set; }
            public string SubVersion { get; set; }
            /// <summary>
            /// RegistryPath and NeedMP come from the current-user check; HelpString is the $-joined
            /// summary built during the scan.
            /// </summary>
            public string RegistryPath { get; set; }
            public bool NeedMP { get; set; }
            public string HelpString { get; set; }
        }
        /// <summary>
        /// Продукт Revit
        /// </summary>
        public class RevitProduct
        {
            /// <summary>
            /// InstallationLocation and ProductName come from the local-machine entry; NeedMP
            /// reflects whether the year's .addin file exists.
            /// </summary>
            public string InstallationLocation { get; set; }
            public string ProductName { get; set; }
            public bool NeedMP { get; set; }
            public string HelpString { get; set; }
        }
        /// <summary>
        /// Типы продуктов AutoDesk
        /// </summary>
        public enum TypeOfAutoDeskProduct
        {
            /// <summary>
            /// AutoCAD
            /// </summary>
            AutoCAD = 1,
            /// <summary>
            /// Revit
            /// </summary>
            Revit = 2
        }
    }
}

/*
 * Represents one Revit version and links or unlinks LanleTro through its .addin manifest.
 * Connecting saves the manifest built by ProductHelpers into the folder RevitAddinsLocation
 * returns for ExternalVersion, then asks MainViewModel to register that version's functions.
 * Disconnecting deletes the manifests from the ExternalVersion subfolder of every candidate
 * location. Errors set hasError instead of escaping, and the Connected setter uses it to reset the
 * flag.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LanleTroAPI;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Windows;
using rensaRen;
using wellaTix.Helpers;
using wellaTix.ViewModels;

namespace wellaTix.Products
{
    /// <summary>
    /// One Revit version; connecting writes LanleTro.addin into that version's user add-in folder.
    /// </summary>
    public class RevitProduct : VmBase
    {
        private bool _connected;

        public RevitProduct(MainViewModel mainViewModel, bool connected)
        {
            MainViewModel = mainViewModel;
            _connected = connected;
        }

        /// <summary>
        /// Момент функционал конфигуратора
        /// </summary>
        public MainViewModel MainViewModel { get; }
        public string InstallationLocation { get; set; }
        public string ProductName { get; set; }
        public string ExternalVersion { get; set; }

        /// <summary>
        /// RegestryRevitApplicationFunctions runs after RegistryMpForRevit whatever hasError says,
        /// and only then is the flag cleared on error. Disconnecting never restores the flag, even
        /// if deletion fails.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                if (value)
                {
                    _connected = true;
                    RegistryMpForRevit(true, out var hasError);
                    MainViewModel.RegestryRevitApplicationFunctions(ExternalVersion);
                    if (hasError)
                        _connected = false;
                }
                else
                {
                    _connected = false;
                    RegistryMpForRevit(false, out _);
                }

                OnPropertyChanged();
            }
        }

        public void RegistryMpForRevit(bool reg, out bool hasError)
        {
            hasError = false;
            try
            {
                if (reg)
                {
                    // The returned path is used as is, with no version subfolder appended. The
                    // disconnect branch below differs: it joins each base location with
                    // ExternalVersion.
                    string revitVersionUserAddinFolder = RevitAddinsLocation.GetAddinFolder(ExternalVersion);
                    // user folders
                    if (!string.IsNullOrEmpty(revitVersionUserAddinFolder))
                    {
                        DoRegistryForRevit(revitVersionUserAddinFolder);
                    }
                    else
                    {
                        // A null or empty folder means this version has no known user add-in
                        // location. The user sees a localized warning, and the setter resets
                        // Connected through hasError.
                        MessageBox.Show(Language.GetItem(App.LangItem, "err4"), Language.GetItem(App.LangItem, "err"),
                            MessageBoxIcon.Warning);
                        hasError = true;
                    }
                }
                else
                {
                    // Удаляем .addin из всех возможных папок
                    foreach (string directory in RevitAddinsLocation.GetAllVariants())
                    {
                        string addinDirectory = Path.Combine(directory, ExternalVersion);
                        if (Directory.Exists(addinDirectory))
                            RemoveLanleTroAddin(addinDirectory);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                hasError = true;
            }
        }

        private void DoRegistryForRevit(string directory)
        {
            // Removes both the versioned and the unversioned manifest first, so only one LanleTro
            // manifest remains in the folder.
            RemoveLanleTroAddin(directory);
            string manifestPath = Path.Combine(directory, "LanleTro.addin");
            XDocument xdoc = ProductHelpers.CreateManifestAddinForRevit(Constants.ExtensionsDirectory, ExternalVersion);
            // FileMode.Create would replace the file, though RemoveLanleTroAddin has already
            // deleted it. FileShare.None keeps other processes out while writing.
            using (var fs = new FileStream(manifestPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xdoc.Save(fs);
            }
        }

        private void RemoveLanleTroAddin(string directory)
        {
            // Despite the variable name, this is the path of the versioned manifest file, e.g.
            // LanleTro_2019.addin.
            string externalVersion = Path.Combine(directory, "LanleTro_" + ExternalVersion + ".addin");
            string addin = Path.Combine(directory, "LanleTro.addin");
            // Each file is deleted only if present, so calling this on a folder without LanleTro
            // manifests does nothing.
            if (File.Exists(externalVersion))
                File.Delete(externalVersion);
            if (File.Exists(addin))
                File.Delete(addin);
        }
    }
}

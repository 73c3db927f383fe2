/*
 * Represents one installed CAD host version and links or unlinks the LanleTro loader for it in the
 * current user's registry. Setting Connected stores the flag, then RegistryMpForAutoCad walks to
 * the key named by InternalVersion and, below it, SubVersion. Under that key's Applications subkey
 * it writes or deletes a LanleTro entry. The loader path joins Constants.ExtensionsDirectory with
 * the library name that ProductHelpers derives from InternalVersion. Failures are shown through
 * ExceptionBox rather than thrown.
 */
using Microsoft.Win32;
using LanleTroAPI;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Windows;
using wellaTix.ViewModels;

namespace wellaTix.Products
{
    public class AcadProduct : VmBase
    {
        private bool _connected;

        public AcadProduct(MainViewModel mainViewModel, bool connected)
        {
            MainViewModel = mainViewModel;
            _connected = connected;
        }

        /// <summary>
        /// Момент функционал конфигуратора
        /// </summary>
        public MainViewModel MainViewModel { get; }
        public string AcadLocation { get; set; }

        /// <summary>
        /// Физическое расположение продукта
        /// </summary>
        public string Location { get; set; }

        public string ProductName { get; set; }
        public string InternalVersion { get; set; }
        public string SubVersion { get; set; }

        public string RegistryPath { get; set; }

        /// <summary>
        /// The flag is stored before the registry call and kept whatever that call does, because
        /// RegistryMpForAutoCad reports errors only by showing them. OnPropertyChanged fires
        /// afterwards in both branches.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                if (value)
                {
                    _connected = true;
                    RegistryMpForAutoCad(true);
                }
                else
                {
                    _connected = false;
                    RegistryMpForAutoCad(false);
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns without changes when the top-level key is absent, or when no subkey matches
        /// InternalVersion and then SubVersion exactly (case-sensitive Equals). Parent keys are
        /// opened read-only; only the SubVersion key is opened writable, which is what lets
        /// CreateSubKey below work.
        /// </summary>
        private void RegistryMpForAutoCad(bool reg)
        {
            try
            {
                using var autoDeskKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD");
                if (autoDeskKey == null)
                    return;
                foreach (string autoDeskSubKeyName in autoDeskKey.GetSubKeyNames())
                {
                    if (!autoDeskSubKeyName.Equals(InternalVersion))
                        continue;

                    using var internalVersionKey = autoDeskKey.OpenSubKey(autoDeskSubKeyName);
                    // InternalVersion key
                    if (internalVersionKey != null)
                    {
                        foreach (string internalVersionSubKeyName in internalVersionKey.GetSubKeyNames())
                        {
                            if (!internalVersionSubKeyName.Equals(SubVersion))
                                continue;
                            var subVersionKey = internalVersionKey.OpenSubKey(internalVersionSubKeyName, true);
                            if (subVersionKey != null)
                                using (subVersionKey)
                                {
                                    // CreateSubKey opens Applications if it exists or creates it,
                                    // so this step also runs when disconnecting and can leave an
                                    // empty Applications key behind.
                                    var applicationsRegKey = subVersionKey.CreateSubKey("Applications");
                                    using (applicationsRegKey)
                                    {

                                        if (reg)
                                        {
                                            if (applicationsRegKey != null)
                                            {
                                                var mpApplicationRegKey = applicationsRegKey.CreateSubKey("LanleTro");
                                                using (mpApplicationRegKey)
                                                {
                                                    if (mpApplicationRegKey != null)
                                                    {
                                                        mpApplicationRegKey.SetValue("FIRSTLAUNCH", "True", RegistryValueKind.String);
                                                        mpApplicationRegKey.SetValue("DESCRIPTION", "LanleTro", RegistryValueKind.String);
                                                        mpApplicationRegKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                                                        var h = Constants.ExtensionsDirectory;
                                                        // For InternalVersion "R23.0" the LOADER value is
                                                        // ExtensionsDirectory followed by
                                                        // \LanleTro_2019.dll. A version not in the supported
                                                        // list throws ArgumentOutOfRangeException here,
                                                        // which the catch below shows; by then the LanleTro
                                                        // key and its first three values have already been
                                                        // written.
                                                        mpApplicationRegKey.SetValue("LOADER",
                                                            h + "\\" + ProductHelpers.GetAutocadLibraryNameByInternalVersion(InternalVersion),
                                                            RegistryValueKind.String);
                                                        mpApplicationRegKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The false argument means a missing "LanleTro" key is
                                            // not an error, so disconnecting twice is harmless.
                                            applicationsRegKey?.DeleteSubKey("LanleTro", false);
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Any registry or lookup error ends here, including a denied write. Nothing tells
                // the Connected setter that the call failed.
                ExceptionBox.Show(exception);
            }
        }
    }
}

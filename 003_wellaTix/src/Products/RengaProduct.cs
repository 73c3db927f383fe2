/*
 * Represents one installed host and links or unlinks LanleTro through a plugin folder under the
 * installation's Plugins directory. Setting Connected calls RegistryMpForRenga, which first
 * removes any existing LanleTro plugin folder. When connecting, it recreates that folder with a
 * LanleTro.rndesc manifest pointing at the plugin assembly in Constants.ExtensionsDirectory. A
 * failed call flips the flag back.
 */
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using LanleTroAPI;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Windows;
using wellaTix.ViewModels;

namespace wellaTix.Products
{
    public class RengaProduct : VmBase, ISupportedProduct
    {
        private bool _connected;

        public RengaProduct(MainViewModel mainViewModel, string location, string displayName, bool connected)
        {
            MainViewModel = mainViewModel;
            Location = location;
            DisplayName = displayName;
            _connected = connected;
        }

        /// <summary>
        /// Момент функционал конфигуратора
        /// </summary>
        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// Путь к каталогу установки
        /// </summary>
        public string Location { get; }
        public string DisplayName { get; }

        /// <summary>
        /// If setting true fails, the field ends up false; if setting false fails, it ends up true.
        /// The change event fires in either case.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                _connected = value;
                // ReSharper disable once RedundantAssignment
                if (!RegistryMpForRenga(value))
                    _connected = !value;
                OnPropertyChanged();
            }
        }

        private bool RegistryMpForRenga(bool reg)
        {
            bool result = true;
            try
            {
                // Первый проход - удаляем настройки модплюс
                string rengaMpPluginDirectory = Path.Combine(Location, "Plugins", "LanleTro");
                if (Directory.Exists(rengaMpPluginDirectory))
                {
                    foreach (var file in Directory.GetFiles(rengaMpPluginDirectory))
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(rengaMpPluginDirectory);
                }

                // Both folders are created when missing, so an installation without a Plugins
                // folder can still be connected.
                if (reg)
                {
                    string rengaPluginsDirectory = Path.Combine(Location, "Plugins");
                    if (!Directory.Exists(rengaPluginsDirectory))
                        Directory.CreateDirectory(rengaPluginsDirectory);

                    string rengaMpPluginsDirectory = Path.Combine(rengaPluginsDirectory, "LanleTro");
                    if (!Directory.Exists(rengaMpPluginsDirectory))
                        Directory.CreateDirectory(rengaMpPluginsDirectory);

                    string manifestPath = Path.Combine(rengaMpPluginsDirectory, "LanleTro.rndesc");
                    string pluginPath = Path.Combine(Constants.ExtensionsDirectory, "LanleTro_Renga.dll");
                    // When LanleTro_Renga.dll is absent, no manifest is written, yet the method
                    // still returns true, so the flag stays set over an empty plugin folder.
                    if (File.Exists(pluginPath))
                    {
                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(pluginPath);
                        var rengaPlugin = new XElement("RengaPlugin");
                        rengaPlugin.SetElementValue("Name", "LanleTro");
                        rengaPlugin.SetElementValue("Version", $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}");
                        rengaPlugin.SetElementValue("RequiredAPIVersion", "2.1");
                        rengaPlugin.SetElementValue("Vendor", "Example Vendor");
                        rengaPlugin.SetElementValue("Copyright", "lanletro.example");
                        rengaPlugin.SetElementValue("PluginFilename", pluginPath);
                        rengaPlugin.SetElementValue("PluginType", "Net");
                        // FileMode.Create overwrites any existing manifest, and XElement.Save
                        // writes an XML declaration before the root element.
                        using (var fs = new FileStream(manifestPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            rengaPlugin.Save(fs);
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                result = false;
            }

            return result;
        }
    }
}

/*
 * Describes a Renga installation by its folder and display name. It can also register or
 * unregister the LanleTro plugin by writing a plugin description file into that installation's
 * Plugins folder. The private method first removes any existing Plugins\LanleTro folder. Then,
 * only when registering, it rebuilds the folder and writes LanleTro.rndesc pointing at the plugin
 * DLL under the updater's Extensions folder. Any exception is shown as a tray balloon, sent to
 * metrics and logged, and the method returns false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Hardcodet.Wpf.TaskbarNotification;

namespace rensaRen.Products
{
    public class RengaProduct
    {
        public RengaProduct(string location, string displayName)
        {
            Location = location;
            DisplayName = displayName;
        }

        public string Location { get; }

        public string DisplayName { get; }

        public bool Connected { get; set; }

        /// <summary>Регистрация для Renga</summary>
        private bool RegistryLanleTroForRenga(bool reg)
        {
            // Stays true unless an exception is caught, including when nothing was written because
            // the plugin DLL is absent.
            var result = true;
            try
            {
                var lanleTroDir = Path.Combine(Location, "Plugins", "LanleTro");
                if (Directory.Exists(lanleTroDir))
                {
                    // Only top-level files are deleted, and the directory delete that follows is
                    // non-recursive. If a subfolder exists, that delete throws and the method
                    // returns false.
                    var files = Directory.GetFiles(lanleTroDir);
                    foreach (var file in files)
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(lanleTroDir);
                }

                // With reg false the method stops after the removal above, which is how
                // unregistering works.
                if (reg)
                {
                    var pluginsDir = Path.Combine(Location, "Plugins");
                    if (!Directory.Exists(pluginsDir))
                        Directory.CreateDirectory(pluginsDir);

                    var lanleTroDirPath = Path.Combine(pluginsDir, "LanleTro");
                    if (!Directory.Exists(lanleTroDirPath))
                        Directory.CreateDirectory(lanleTroDirPath);

                    var filePathToRndesc = Path.Combine(lanleTroDirPath, "LanleTro.rndesc");
                    var filePathToPlugin = Path.Combine(UpdaterSettings.CurDir, "Extensions", "LanleTro_Renga.dll");
                    // A missing DLL leaves an empty LanleTro folder and no description file, and
                    // the method still reports success.
                    if (File.Exists(filePathToPlugin))
                    {
                        FileVersionInfo fi = FileVersionInfo.GetVersionInfo(filePathToPlugin);
                        XElement rndescXElement = new XElement("RengaPlugin");
                        rndescXElement.SetElementValue("Name", "LanleTro");

                        rndescXElement.SetElementValue("Version", string.Format("{0}.{1}", fi.FileMajorPart, fi.FileMinorPart));
                        rndescXElement.SetElementValue("RequiredAPIVersion", "2.1");
                        rndescXElement.SetElementValue("Vendor", "Example Vendor");
                        rndescXElement.SetElementValue("Copyright", "vendor.example");
                        // Stores the absolute DLL path, so the description stays valid only while
                        // the updater's folder does not move.
                        rndescXElement.SetElementValue("PluginFilename", filePathToPlugin);
                        rndescXElement.SetElementValue("PluginType", "Net");

                        // FileMode.Create overwrites any existing description file.
                        using (FileStream fs = new FileStream(filePathToRndesc, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            rndescXElement.Save(fs);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                App.NotifyIcon.ShowBalloonTip("Ошибка LanleTro", exception.Message, BalloonIcon.Error);
                AppMetrica.SendException(exception, nameof(RegistryLanleTroForRenga));
                ErrorsLogger.AddExceptionToLog(exception);
                result = false;
            }

            return result;
        }
    }
}

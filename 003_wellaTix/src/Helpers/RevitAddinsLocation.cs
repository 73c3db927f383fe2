using System;
using System.Collections.Generic;
using System.IO;

namespace wellaTix.Helpers
{
    /// <summary>
    /// Папки, из которых Revit загружает файлы .addin
    /// </summary>
    public static class RevitAddinsLocation
    {
        /// <summary>
        /// The user's add-in folder of this Revit version, %AppData%\Autodesk\Revit\Addins\[version];
        /// empty when Revit has not made it.
        /// </summary>
        public static string GetAddinFolder(string externalVersion)
        {
            var folder = Path.Combine(GetUserAddinsFolder(), externalVersion);
            return Directory.Exists(folder) ? folder : string.Empty;
        }

        /// <summary>
        /// Every base folder a manifest may lie in (user and all users); the version folder is
        /// appended by the caller.
        /// </summary>
        public static IEnumerable<string> GetAllVariants()
        {
            yield return GetUserAddinsFolder();
            yield return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins");
        }

        private static string GetUserAddinsFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins");
        }
    }
}
